/*
 * Extension methods that grow a Grid by one row per element; AddLine uses AddRow to add a thin
 * black rule as a row of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Shell;

public static class GridEX
{
    public static void AddRow(this Grid grid, FrameworkElement fe)
    {
        // The new row's index is the count before adding, so in a grid with 2 rows the element
        // goes to row 2.
        int row = grid.RowDefinitions.Count;
        grid.RowDefinitions.Add(new RowDefinition());
        grid.Children.Add(fe);

        Grid.SetRow(fe, row);
    }

    public static void AddLine(this Grid grid, double thickness = 0.5)
    {
        Border border = new Border();
        border.BorderThickness = new System.Windows.Thickness(0, thickness, 0, 0);
        border.BorderBrush = System.Windows.Media.Brushes.Black;
        AddRow(grid, border);
    }
}
