/*
 * Grid whose column definitions come from one comma-separated string property, so columns can be
 * set from a style or a binding. For example, Columns = "Auto,*,2*" gives three columns sized
 * Auto, one star and two stars.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calteto.UI.Tools
{
    public class StyledGrid : Grid
    {
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(string), typeof(StyledGrid), new PropertyMetadata(null, ColumnsChanged));

        public string Columns
        {
            get
            {
                return (string)GetValue(ColumnsProperty);
            }

            set
            {
                SetValue(ColumnsProperty, value);
            }
        }

        private static void ColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StyledGrid sgrid = d as StyledGrid;
            if (sgrid != null)
            {
                // Existing columns are cleared first, so each new value replaces the layout; null
                // leaves the grid with no column definitions.
                sgrid.ColumnDefinitions.Clear();
                string columns = sgrid.Columns;
                if (columns != null)
                {
                    GridLengthConverter lengthConverter = new GridLengthConverter();
                    foreach (string col in columns.Split(','))
                    {
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        // Each piece goes through GridLengthConverter, which reads pixel numbers,
                        // Auto and star sizes.
                        columnDefinition.Width = (GridLength)lengthConverter.ConvertFromString(col);
                        sgrid.ColumnDefinitions.Add(columnDefinition);
                    }
                }
            }
        }
    }
}
