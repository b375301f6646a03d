// Stand-in for DevExpress.Xpf.Grid.GridColumn and the grid's cell data and event args (DevExpress WPF grid).
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A column of a GridControl: the row field it shows (FieldName), how it shows it (CellTemplate, or the text
    /// EditSettings gives) and how it edits it (CellEditTemplate, or the editor EditSettings builds).
    /// </summary>
    public class GridColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName),
            typeof(string), typeof(GridColumn), new PropertyMetadata(null, Changed));

        public string FieldName
        {
            get => (string)GetValue(FieldNameProperty);
            set => SetValue(FieldNameProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header),
            typeof(object), typeof(GridColumn), new PropertyMetadata(null, Changed));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible),
            typeof(bool), typeof(GridColumn), new PropertyMetadata(true, Changed));

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }

        /// <summary>
        /// A VisibleIndex set from outside does not move the column. Any change runs
        /// RebuildColumns, which orders columns by their place in Columns and writes each position
        /// back over the set value. DevExpress, by contrast, uses VisibleIndex to place the column
        /// among the visible ones.
        /// </summary>
        public static readonly DependencyProperty VisibleIndexProperty = DependencyProperty.Register(nameof(VisibleIndex),
            typeof(int), typeof(GridColumn), new PropertyMetadata(-1, Changed));

        /// <summary>The position among the visible columns (-1 until the grid places it).</summary>
        public int VisibleIndex
        {
            get => (int)GetValue(VisibleIndexProperty);
            set => SetValue(VisibleIndexProperty, value);
        }

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(nameof(ReadOnly),
            typeof(bool), typeof(GridColumn), new PropertyMetadata(false, Changed));

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width),
            typeof(double), typeof(GridColumn), new PropertyMetadata(double.NaN, Changed));

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public static readonly DependencyProperty EditSettingsProperty = DependencyProperty.Register(nameof(EditSettings),
            typeof(BaseEditSettings), typeof(GridColumn), new PropertyMetadata(null, Changed));

        public BaseEditSettings EditSettings
        {
            get => (BaseEditSettings)GetValue(EditSettingsProperty);
            set => SetValue(EditSettingsProperty, value);
        }

        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(nameof(CellTemplate),
            typeof(DataTemplate), typeof(GridColumn), new PropertyMetadata(null, Changed));

        /// <summary>Shows a cell; its DataContext is the GridCellData.</summary>
        public DataTemplate CellTemplate
        {
            get => (DataTemplate)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        public static readonly DependencyProperty CellEditTemplateProperty = DependencyProperty.Register(nameof(CellEditTemplate),
            typeof(DataTemplate), typeof(GridColumn), new PropertyMetadata(null, Changed));

        /// <summary>Edits a cell; its DataContext is the EditGridCellData, and an editor named PART_Editor is bound to the value.</summary>
        public DataTemplate CellEditTemplate
        {
            get => (DataTemplate)GetValue(CellEditTemplateProperty);
            set => SetValue(CellEditTemplateProperty, value);
        }

        /// <summary>The view of the grid the column belongs to.</summary>
        public GridViewBase View => Owner?.View;

        internal GridControl Owner { get; set; }

        static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((GridColumn)d).Owner?.ColumnChanged((GridColumn)d);
    }

    public class RowData
    {
        public RowData(object row, int rowHandle)
        {
            Row = row;
            RowHandle = rowHandle;
        }

        public object Row { get; }
        public int RowHandle { get; }
    }

    /// <summary>
    /// One cell: its row and column, and the value of the column's field in the row (read and written through).
    /// </summary>
    public class GridCellData : INotifyPropertyChanged
    {
        public GridCellData(object row, int rowHandle, GridColumn column)
        {
            RowData = new RowData(row, rowHandle);
            Column = column;
        }

        public RowData RowData { get; }
        public GridColumn Column { get; }

        public object Value
        {
            get => string.IsNullOrEmpty(Column?.FieldName) ? RowData.Row : GridControl.ReadField(RowData.Row, Column.FieldName);
            set
            {
                if (string.IsNullOrEmpty(Column?.FieldName) || Equals(Value, value))
                    return;
                GridControl.WriteField(RowData.Row, Column.FieldName, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class EditGridCellData : GridCellData
    {
        public EditGridCellData(object row, int rowHandle, GridColumn column) : base(row, rowHandle, column)
        {
        }
    }

    public delegate void RowEventHandler(object sender, RowEventArgs e);

    public class RowEventArgs : RoutedEventArgs
    {
        public RowEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }
        public object Row { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : RowEventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, object row, GridColumn column, object value, object oldValue) : base(rowHandle, row)
        {
            Column = column;
            Value = value;
            OldValue = oldValue;
        }

        public GridColumn Column { get; }
        public object Value { get; }
        public object OldValue { get; }
    }

    public delegate void EditorEventHandler(object sender, EditorEventArgs e);

    public class EditorEventArgs : RoutedEventArgs
    {
        public EditorEventArgs(GridColumn column, BaseEdit editor, int rowHandle)
        {
            Column = column;
            Editor = editor;
            RowHandle = rowHandle;
        }

        public GridColumn Column { get; }
        public BaseEdit Editor { get; }
        public int RowHandle { get; }
    }

    public enum AutoGenerateColumnsMode
    {
        None,
        AddNew,
        KeepOld,
        RemoveOld
    }

    public enum MultiSelectMode
    {
        None,
        Row,
        MultipleRow,
        Cell
    }
}
