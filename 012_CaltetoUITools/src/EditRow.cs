using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Calteto.UI.Tools;

/// <summary>
/// One row of an EditView or ReadView: a cell per column, laid out in a grid whose column widths are shared by
/// WidthName with the header, the footer and the other rows. The columns are Columns when set, else what the
/// enclosing view gives for the row's item. The children template opens inline under the cells, or in a popup.
/// </summary>
public class EditRow : ContentControl
{
    readonly Grid cells = new();
    readonly ContentPresenter children = new() { Visibility = Visibility.Collapsed };
    RigidPopup childrenPopup;
    EditColumnCollection shownColumns;
    readonly List<FrameworkElement> hoverCells = new();

    static EditRow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(EditRow), new FrameworkPropertyMetadata(typeof(EditRow)));
    }

    public EditRow()
    {
        Focusable = false;
        var panel = new DockPanel();
        DockPanel.SetDock(children, Dock.Bottom);
        panel.Children.Add(children);
        panel.Children.Add(cells);
        Content = panel;
        DataContextChanged += (_, _) => BuildCells();
        Loaded += (_, _) => OnLoaded();
        MouseEnter += (_, _) => hoverCells.ForEach(c => c.Opacity = 1);
        MouseLeave += (_, _) => hoverCells.ForEach(c => c.Opacity = 0);
    }

    public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns),
        typeof(EditColumnCollection), typeof(EditRow), new PropertyMetadata(null, (d, e) => ((EditRow)d).BuildCells()));

    public EditColumnCollection Columns
    {
        get => (EditColumnCollection)GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    /// <summary>Editors in a read-only row never open.</summary>
    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly),
        typeof(bool), typeof(EditRow), new PropertyMetadata(false, (d, e) => ((EditRow)d).RebuildCells()));

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public static readonly RoutedEvent EditCommitedEvent = EditControl.EditCommitedEvent.AddOwner(typeof(EditRow));

    public event EditComittedEventHandler EditCommited
    {
        add => AddHandler(EditCommitedEvent, value);
        remove => RemoveHandler(EditCommitedEvent, value);
    }

    EditView EditView => this.FindVisualParent<EditView>();

    EditColumnCollection ItemColumns()
    {
        if (Columns != null)
            return Columns;
        if (!IsLoaded)
            return null;
        var edit = EditView;
        if (edit != null)
            return edit.GetItemColumns(DataContext);
        return this.FindVisualParent<ReadView>()?.GetItemColumns(DataContext);
    }

    void OnLoaded()
    {
        var edit = EditView;
        if (edit != null)
        {
            AllowDrop = edit.AllowRowDrops;
            if (edit.RowStyle != null && Style == null)
                Style = edit.RowStyle;
            if (edit.ShouldTransferRowForeground && edit.EditRowForegroundBinding != null)
                SetBinding(ForegroundProperty, edit.EditRowForegroundBinding.CloneBinding());
            ContextMenu ??= edit.ContextMenuTemplate?.LoadContent() as ContextMenu;
        }
        ContextMenu ??= TryFindResource("ItemContextMenu") as ContextMenu;
        BuildCells();
    }

    void RebuildCells()
    {
        shownColumns = null;
        BuildCells();
    }

    /// <summary>
    /// Cells are built again when the row's columns change, or for a new item when a column picks its cell by
    /// item; otherwise a new item reaches the cells through their bindings.
    /// </summary>
    void BuildCells()
    {
        var columns = ItemColumns();
        if (ReferenceEquals(columns, shownColumns) && columns?.Any(c => c.Selector != null) != true)
            return;
        shownColumns = columns;
        cells.Children.Clear();
        cells.ColumnDefinitions.Clear();
        hoverCells.Clear();
        if (columns == null)
            return;
        if (columns.Background != null)
            cells.Background = columns.Background;
        int i = 0;
        foreach (var col in columns)
        {
            cells.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = col.WidthName });
            var cell = col.Selector?.SelectCell(DataContext) ?? col.GetDefaultCell();
            col.ApplyProperties(cell);
            cell.Margin = col.Margin;
            cell.VerticalAlignment = col.VerticalAlignment;
            if (col.Tag != null && cell.Tag == null)
                cell.Tag = col.Tag;
            if (IsReadOnly && cell is EditControl ec)
                ec.IsReadOnly = true;
            if (col.ShowOnlyWhenMouseOverRow)
            {
                cell.Opacity = IsMouseOver ? 1 : 0;
                hoverCells.Add(cell);
            }
            Grid.SetColumn(cell, i++);
            cells.Children.Add(cell);
        }
    }

    IEnumerable<EditControl> Editors() =>
        cells.ChildrenOfType<EditControl>().Where(e => !e.IsReadOnly && e.IsVisible);

    /// <summary>Opens the first editor of the row.</summary>
    public void Activate()
    {
        var editor = Editors().FirstOrDefault();
        if (editor != null)
            FocusEX.SetFocus(editor);
    }

    /// <summary>
    /// Opens the editor of the given column: the one whose Tag is the name, else the one bound to that property.
    /// Without a match the first editor opens.
    /// </summary>
    public void Activate(string property)
    {
        var editors = Editors().ToList();
        var editor = editors.FirstOrDefault(e => e.Tag as string == property && property != null)
                     ?? editors.FirstOrDefault(e => e.ValuePath == property && property != null)
                     ?? editors.FirstOrDefault();
        if (editor != null)
            FocusEX.SetFocus(editor);
    }

    DataTemplate ChildrenTemplate() => EditView?.ChildrenTemplate ?? shownColumns?.ChildrenTemplate;

    /// <summary>
    /// Shows the children template for the row's item: in a popup, which is returned, when the view asks for
    /// popups or the content wants one; else under the cells, and null is returned.
    /// </summary>
    public Popup ShowChildren()
    {
        var template = ChildrenTemplate();
        if (template == null)
            return null;
        EditView?.RowChildrenExpanded(DataContext);
        var content = template.LoadContent() as FrameworkElement;
        if (content == null)
            return null;
        content.DataContext = DataContext;
        bool asPopup = EditView?.PopupChildren == true || content is EditListView.IEditRowChildContent { ShowAsPopup: true };
        if (!asPopup)
        {
            children.Content = content;
            children.Visibility = Visibility.Visible;
            return null;
        }
        childrenPopup ??= new RigidPopup { PlacementTarget = this, Placement = PlacementMode.Bottom };
        childrenPopup.Child = new PopupContent { InternalContent = content };
        childrenPopup.IsOpen = true;
        return childrenPopup;
    }

    public void HideChildren()
    {
        children.Content = null;
        children.Visibility = Visibility.Collapsed;
        if (childrenPopup != null)
            childrenPopup.IsOpen = false;
    }
}
