using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Calteto.UI.Tools.Controls;

/// <summary>
/// A list of EditableListBoxItems over the values of ItemsSource (read and written through a DynamicItemsSource,
/// optionally by DataMember and Converter), with multi-selection and one shared in-place editor.
/// </summary>
public class BaseListControl : Control
{
    EditableListBoxItem current;
    EditableListBoxItem editing;
    TextBox editItem;

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
        typeof(object), typeof(BaseListControl), new PropertyMetadata(null, (d, e) => ((BaseListControl)d).OnItemsSourceChanged()));

    public object ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly DependencyProperty SelectedItemBackgroundProperty = DependencyProperty.Register(nameof(SelectedItemBackground),
        typeof(Brush), typeof(BaseListControl), new PropertyMetadata(SystemColors.HighlightBrush));

    public Brush SelectedItemBackground
    {
        get => (Brush)GetValue(SelectedItemBackgroundProperty);
        set => SetValue(SelectedItemBackgroundProperty, value);
    }

    public static readonly DependencyProperty ItemBackgroundProperty = DependencyProperty.Register(nameof(ItemBackground),
        typeof(Brush), typeof(BaseListControl), new PropertyMetadata(Brushes.Transparent));

    public Brush ItemBackground
    {
        get => (Brush)GetValue(ItemBackgroundProperty);
        set => SetValue(ItemBackgroundProperty, value);
    }

    public static readonly DependencyProperty ConverterProperty = DependencyProperty.Register(nameof(Converter),
        typeof(IValueConverter), typeof(BaseListControl), new PropertyMetadata(null));

    public IValueConverter Converter
    {
        get => (IValueConverter)GetValue(ConverterProperty);
        set => SetValue(ConverterProperty, value);
    }

    public static readonly DependencyProperty DataMemberProperty = DependencyProperty.Register(nameof(DataMember),
        typeof(string), typeof(BaseListControl), new PropertyMetadata(null));

    public string DataMember
    {
        get => (string)GetValue(DataMemberProperty);
        set => SetValue(DataMemberProperty, value);
    }

    /// <summary>The panel the items are placed in (a template part).</summary>
    public Panel ItemsPanel { get; set; }

    protected internal DynamicItemsSource dSource { get; private set; }

    /// <summary>The list values of the selected items.</summary>
    public ObservableCollection<object> SelectedItems { get; } = new();

    public List<EditableListBoxItem> SelectedContainerItems { get; } = new();

    /// <summary>
    /// The editor shared by all items: a text box over the CellValue it is given as DataContext.
    /// </summary>
    public FrameworkElement EditItem
    {
        get
        {
            if (editItem == null)
            {
                editItem = new TextBox();
                editItem.SetBinding(TextBox.TextProperty, new Binding(nameof(CellValue.Value))
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            return editItem;
        }
    }

    public event EventHandler ItemEditBegin;
    public event EventHandler ItemEditEnded;

    void OnItemsSourceChanged()
    {
        dSource = ItemsSource == null ? null : new DynamicItemsSource(ItemsSource);
        current = null;
        editing = null;
        SelectedItems.Clear();
        SelectedContainerItems.Clear();
        ItemsPanel?.Children.Clear();
        if (ItemsPanel != null)
            CreateItems();
    }

    /// <summary>
    /// Places an item for the list entry at index and shifts the indexes of the items after it.
    /// </summary>
    public EditableListBoxItem AddItem(int index)
    {
        var item = new EditableListBoxItem(this) { Source = ItemsSource, Background = ItemBackground };
        if (ItemsPanel == null)
            return item;
        var position = Math.Min(Math.Max(index, 0), ItemsPanel.Children.Count);
        ItemsPanel.Children.Insert(position, item);
        Reindex();
        return item;
    }

    void Reindex()
    {
        int i = 0;
        foreach (var item in ItemsPanel.Children.OfType<EditableListBoxItem>())
            item.Index = i++;
    }

    protected virtual void RemoveItem(EditableListBoxItem item)
    {
        if (item == current)
            current = null;
        if (item == editing)
            editing = null;
        ItemsPanel?.Children.Remove(item);
        if (ItemsPanel != null)
            Reindex();
    }

    protected virtual void CreateItems()
    {
        if (dSource == null || ItemsPanel == null)
            return;
        for (int i = 0; i < dSource.Count(); i++)
            AddItem(i);
    }

    /// <summary>
    /// Makes item the current one. Without add, it becomes the only selected item; with range, every item
    /// between the previous current one and it is selected too.
    /// </summary>
    public void SetCurrent(EditableListBoxItem item, bool add, bool range)
    {
        var items = ItemsPanel?.Children.OfType<EditableListBoxItem>().ToList() ?? new List<EditableListBoxItem>();
        if (!add)
        {
            foreach (var other in items.Where(i => i != item))
                other.IsSelected = false;
        }
        else if (range && current != null && items.Contains(current))
        {
            int from = Math.Min(items.IndexOf(current), items.IndexOf(item));
            int to = Math.Max(items.IndexOf(current), items.IndexOf(item));
            for (int i = from; i <= to; i++)
                items[i].IsSelected = true;
        }
        if (current != null)
            current.IsCurrent = false;
        current = item;
        item.IsCurrent = true;

        SelectedContainerItems.Clear();
        SelectedContainerItems.AddRange(items.Where(i => i.IsSelected));
        SelectedItems.Clear();
        foreach (var selected in SelectedContainerItems)
            SelectedItems.Add(selected.ListItem());
    }

    /// <summary>
    /// The item now holding the editor; the one that held it before shows its value again.
    /// </summary>
    public void SetEditor(EditableListBoxItem item)
    {
        if (editing != null && editing != item)
            editing.DisplayValue();
        editing = item;
    }

    public void RaiseItemEditBegin(EditableListBoxItem item) => ItemEditBegin?.Invoke(item, EventArgs.Empty);

    public void RaiseItemEditEnded(EditableListBoxItem item)
    {
        if (editing == item)
            editing = null;
        ItemEditEnded?.Invoke(item, EventArgs.Empty);
    }
}
