using System.Collections;
using System.Windows;
using Calteto.Tools;
using DevExpress.Data.Filtering;

namespace Calteto.UI.Tools;

/// <summary>
/// An EditControl that picks from a list. The list is ItemsSource, or, when ItemsSourceMethod names one, what
/// that method of the DataContext returns.
/// </summary>
public class ItemsEditControl : EditControl
{
    /// <summary>
    /// The items last loaded (never null).
    /// </summary>
    protected IEnumerable loadedItemsSource = Enumerable.Empty<object>();

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource),
        typeof(IEnumerable), typeof(ItemsEditControl),
        new PropertyMetadata(null, (d, e) => ((ItemsEditControl)d).OnItemsSourceChanged((IEnumerable)e.NewValue)));

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem),
        typeof(object), typeof(ItemsEditControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((ItemsEditControl)d).OnSelectedItemChanged(e.NewValue)));

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public string ItemsSourceMethod { get; set; }

    public TextSearchMode SearchMode { get; set; } = TextSearchMode.Contains;

    public ComboBoxBinding ComboBoxBinding { get; set; } = ComboBoxBinding.SelectedItem;

    /// <summary>
    /// Calls ItemsSourceMethod on the DataContext when it is set, else takes ItemsSource; the result becomes
    /// loadedItemsSource.
    /// </summary>
    public IEnumerable GetItemsSource()
    {
        if (ItemsSourceMethod.NotEmpty())
        {
            if (DataContext?.TryInvoke(ItemsSourceMethod) is IEnumerable items)
                loadedItemsSource = items;
            return loadedItemsSource;
        }
        loadedItemsSource = ItemsSource ?? Enumerable.Empty<object>();
        return loadedItemsSource;
    }

    protected virtual void OnSelectedItemChanged(object newValue)
    {
    }

    protected virtual void OnItemsSourceChanged(IEnumerable newValue)
    {
        loadedItemsSource = newValue ?? Enumerable.Empty<object>();
    }
}

/// <summary>
/// A ComboEditControl whose drop-down filters by SuggestionMode; CharacterCasing is inherited from EditControl.
/// </summary>
public class EditControlAdv : ComboEditControl
{
    public FilterCondition SuggestionMode { get; set; } = FilterCondition.Contains;

    protected override FrameworkElement GetEditElement()
    {
        var editor = base.GetEditElement();
        if (editor is DevExpress.Xpf.Editors.ComboBoxEdit combo)
            combo.FilterCondition = SuggestionMode;
        return editor;
    }

    protected override void OnEditEnded()
    {
        // With ComboBoxBinding.Text the typed text is written back even when it matches no item.
        if (!IsEditCanceled && ComboBoxBinding == ComboBoxBinding.Text && Content is DevExpress.Xpf.Editors.ComboBoxEdit combo)
            Value = combo.Text;
        base.OnEditEnded();
    }
}
