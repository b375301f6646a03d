using System.ComponentModel;
using System.Windows;

namespace Calteto.UI.Tools;

public delegate void EditComittedEventHandler(object sender, EditCommittedEventArgs e);

public delegate void RowDoubleClickHandler(object sender, RowDoubleClickEventArgs e);

public delegate void RowDropEventHandler(object sender, RowDropEventArgs e);

public delegate void SortEventHandler(object sender, SortEventArgs e);

/// <summary>
/// Carries the edited item, the property (last path segment), whether the edit applies to every selected row,
/// and the editor that first raised it.
/// </summary>
public class EditCommittedEventArgs : RoutedEventArgs
{
    public EditCommittedEventArgs(RoutedEvent routedEvent, object item) : base(routedEvent)
    {
        Item = item;
    }

    public object Item { get; }
    public string Property { get; set; }
    public bool IsMultiEdit { get; set; }
    public object FirstSource { get; set; }
}

/// <summary>
/// A sort request from a header button: Shift adds the column to the sorts already in effect.
/// </summary>
public class SortEventArgs : RoutedEventArgs
{
    public SortEventArgs(RoutedEvent routedEvent, bool shift, SortType sortType) : base(routedEvent)
    {
        Shift = shift;
        SortType = sortType;
    }

    public bool Shift { get; }
    public SortType SortType { get; }
}

/// <summary>
/// The sorting, filtering and ordering an EditView asks of its items source.
/// </summary>
public interface IEditItemsSource
{
    void Sort(string prop, ListSortDirection? direction, bool add, SortType sortType);
    void SetPrimarySort(object sort);
    void SetDefaultSort(string property);
    void SetDefaultSortDirection(ListSortDirection direction);
    void Resort();
    void SetRowFilter(Func<object, bool> predicate);
}

/// <summary>
/// A list view that can open an item for editing.
/// </summary>
public interface IEditView
{
    void EditItem(object item);
}

public interface IHideShow
{
    void Hide();
    void Show();
}
