/*
 * Provides a grid column whose cell editor is a drop-down button that shows the cell value, with a
 * popup built from the column's DropDownContentTemplate and bound to the edited row. The column's
 * constructor builds the edit template in code, binding the editor's Value two-way to the cell and
 * its Column to the owning column. The editor rebuilds or rebinds its popup whenever its
 * DataContext or Column changes, and does nothing until both a template and a row are available.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorriRio.Controls;

public class GridViewDropDownColumn : GridColumn
{
    public static readonly DependencyProperty DropDownContentTemplateProperty
        = DependencyProperty.Register(nameof(DropDownContentTemplate), typeof(DataTemplate), typeof(GridViewDropDownColumn));

    public static readonly DependencyProperty AutoDropdownProperty
        = DependencyProperty.Register(nameof(AutoDropdown), typeof(bool), typeof(GridViewDropDownColumn),
            new PropertyMetadata(false));

    public GridViewDropDownColumn()
    {
        var factory = new FrameworkElementFactory(typeof(GridViewDropDownEditor));
        factory.SetBinding(GridViewDropDownEditor.ValueProperty,
            new Binding("Value") { Mode = BindingMode.TwoWay });
        // cell data exposes the column as "Column"
        factory.SetBinding(GridViewDropDownEditor.ColumnProperty, new Binding("Column"));

        // Assigning CellEditTemplate here makes every cell editor of this column a
        // GridViewDropDownEditor.
        CellEditTemplate = new DataTemplate { VisualTree = factory };
    }

    public DataTemplate DropDownContentTemplate
    {
        get => (DataTemplate)GetValue(DropDownContentTemplateProperty);
        set => SetValue(DropDownContentTemplateProperty, value);
    }

    public bool AutoDropdown
    {
        get => (bool)GetValue(AutoDropdownProperty);
        set => SetValue(AutoDropdownProperty, value);
    }
}

public class GridViewDropDownEditor : DropDownButton
{
    public static readonly DependencyProperty ValueProperty
        = DependencyProperty.Register(nameof(Value), typeof(object), typeof(GridViewDropDownEditor));

    /// <summary>
    /// OnColumnChanged covers a Column that is set after the DataContext, when the
    /// DataContextChanged handler would have found no template.
    /// </summary>
    public static readonly DependencyProperty ColumnProperty
        = DependencyProperty.Register(nameof(Column), typeof(GridViewDropDownColumn),
            typeof(GridViewDropDownEditor), new PropertyMetadata(null, OnColumnChanged));

    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public GridViewDropDownColumn Column
    {
        get => (GridViewDropDownColumn)GetValue(ColumnProperty);
        set => SetValue(ColumnProperty, value);
    }

    public GridViewDropDownEditor()
    {
        // the editor mirrors the cell value; editing happens in the popup
        SetBinding(ContentProperty, new Binding("Value") { Source = this });
        DataContextChanged += (_, _) => BindPopupToRow();
    }

    private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is GridViewDropDownEditor editor)
            editor.BindPopupToRow();
    }

    /// <summary>
    /// Called from both change paths; it returns early while the Column, its template or the row is
    /// missing, so whichever arrives last completes the binding.
    /// </summary>
    private void BindPopupToRow()
    {
        var template = Column?.DropDownContentTemplate;
        if (template == null)
            return;

        var row = EditedRow(DataContext);
        if (row == null)
            return;

        // keep the loaded child while the template is unchanged
        if (PopupContent is not FrameworkElement popup || popup.Tag != template)
        {
            if (template.LoadContent() is not FrameworkElement content)
                return;

            // The template is stored in Tag so the check above can tell whether the loaded content
            // came from the current template.
            content.Tag = template;

            // once loaded, put the edited row back as the content's DataContext
            content.Loaded += (_, _) => content.DataContext = EditedRow(DataContext) ?? content.DataContext;

            popup = content;
            PopupContent = popup;
        }

        // Runs for reused content too, so switching rows rebinds the popup without reloading the
        // template.
        popup.DataContext = row;

        // Column is non-null here because the template came from it. With AutoDropdown, the popup
        // opens each time binding completes, including on a row change.
        if (Column.AutoDropdown)
            IsPopupOpen = true;
    }

    /// <summary>
    /// Only the two cell-data types yield a row; any other DataContext gives null, and
    /// BindPopupToRow then stops.
    /// </summary>
    private static object EditedRow(object dataContext) =>
        dataContext switch
        {
            EditGridCellData edit => edit.RowData?.Row,
            GridCellData cell => cell.RowData?.Row,
            _ => null
        };
}
