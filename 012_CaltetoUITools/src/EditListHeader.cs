using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calteto.UI.Tools;

/// <summary>
/// The row above or below a list's items: one cell per column, in a grid whose column widths are shared by
/// WidthName with the rows.
/// </summary>
public abstract class EditListBand : ContentControl
{
    readonly Grid cells = new();

    protected EditListBand()
    {
        Focusable = false;
        IsTabStop = false;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        Content = cells;
    }

    /// <summary>The view the band belongs to (an EditView or a ReadView).</summary>
    public IEditView EditListView { get; set; }

    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns),
        typeof(EditColumnCollection), typeof(EditListBand), new PropertyMetadata(null, (d, e) => ((EditListBand)d).Build()));

    public EditColumnCollection Columns
    {
        get => (EditColumnCollection)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    protected abstract FrameworkElement CreateCell(EditColumn column);

    void Build()
    {
        cells.Children.Clear();
        cells.ColumnDefinitions.Clear();
        var columns = Columns;
        if (columns == null)
            return;
        int i = 0;
        foreach (var col in columns)
        {
            cells.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = col.WidthName });
            var cell = CreateCell(col) ?? new TextBlock();
            cell.Margin = col.Margin;
            cell.SetBinding(VisibilityProperty, new Binding(nameof(Visibility)) { Source = col });
            Grid.SetColumn(cell, i++);
            cells.Children.Add(cell);
        }
    }
}

/// <summary>
/// Column headers as sort buttons.
/// </summary>
public class EditListHeader : EditListBand
{
    protected override FrameworkElement CreateCell(EditColumn column) => new SortButton
    {
        Header = column.GetHeader(),
        HeaderLabel = column.HeaderLabel,
        SortProperty = column.SortProperty,
        SortType = column.SortType,
        ShowFilter = column.AllowFilter,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
    };
}

/// <summary>
/// Column footers: the column's Footer template, else the count or the sum of the column over the view's items
/// when the column asks for one.
/// </summary>
public class EditListFooter : EditListBand
{
    protected override FrameworkElement CreateCell(EditColumn column)
    {
        if (column.Footer?.LoadContent() is FrameworkElement fe)
            return fe;
        var itemsSource = new Binding(nameof(EditView.ItemsSource)) { Source = EditListView };
        if (column.ShowSumInFooter)
        {
            var sum = new SumTextBlock
            {
                PropertyName = column.FooterPropertyName ?? column.PropertyName,
                StringFormat = column.FooterFormat,
                TextAlignment = column.TextAlignment
            };
            sum.SetBinding(AggregateTextBlock.ItemsSourceProperty, itemsSource);
            return sum;
        }
        if (column.ShowCountInFooter)
        {
            var count = new CountTextBlock { TextAlignment = column.TextAlignment };
            count.SetBinding(AggregateTextBlock.ItemsSourceProperty, itemsSource);
            return count;
        }
        return new TextBlock();
    }
}
