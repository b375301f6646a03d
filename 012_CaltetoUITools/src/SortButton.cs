/*
 * Builds a WPF column-header button by hand in its constructor: a DockPanel holds the header
 * content, a sort arrow, a filter glyph and a popup. A click cycles SortDirection and raises a
 * bubbling SortEvent, and the glyph raises FilterPopupEvent. ShowFilterOptions fills and opens the
 * popup when called. Pressing and then moving past the system drag distance starts a drag-and-drop
 * carrying SortProperty and HeaderLabel. The sort state lives in the SortDirection dependency
 * property, whose change callback redraws the arrow.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Calteto.Repository;

namespace Calteto.UI.Tools;

/// <summary>
/// A column header. A click steps the sort Ascending, Descending, off and raises SortEvent (Shift adds to the
/// sorts in effect); the filter glyph raises FilterPopupEvent; dragging the header offers the column for
/// grouping.
/// </summary>
public class SortButton : Button, ISortButton
{
    /// <summary>
    /// Bubbles, so one ancestor element can handle SortEvent for every SortButton beneath it.
    /// </summary>
    public static readonly RoutedEvent SortEvent = EventManager.RegisterRoutedEvent("Sort", RoutingStrategy.Bubble,
        typeof(SortEventHandler), typeof(SortButton));

    public static readonly RoutedEvent FilterPopupEvent = EventManager.RegisterRoutedEvent("FilterPopup",
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SortButton));

    readonly TextBlock arrow = new() { Margin = new Thickness(3, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Stays hidden until ShowFilter is set to true; it is not focusable, so clicking it does not
    /// take keyboard focus.
    /// </summary>
    readonly Button filterButton = new() { Content = "▾", Padding = new Thickness(2, 0, 2, 0), Visibility = Visibility.Collapsed, Focusable = false };
    readonly ContentPresenter header = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// With StaysOpen false the popup closes on a click outside it; it opens below this button once
    /// the constructor sets PlacementTarget.
    /// </summary>
    readonly Popup filterPopup = new() { StaysOpen = false, Placement = PlacementMode.Bottom };
    /// <summary>
    /// The point where the left button went down, relative to this button. It is null when no press
    /// is pending or when a drag has already started from that press.
    /// </summary>
    Point? dragStart;

    public SortButton()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        // A transparent background, unlike a null one, makes the whole header area hit-testable,
        // so clicks and drags anywhere on it reach the button.
        Background = System.Windows.Media.Brushes.Transparent;
        BorderThickness = new Thickness(0);
        Padding = new Thickness(0);
        Focusable = false;
        filterButton.Click += (_, e) =>
        {
            // Marking the inner Click handled stops it from bubbling on to Click handlers above.
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(FilterPopupEvent, this));
        };
        filterPopup.PlacementTarget = this;
        var dock = new DockPanel();
        // DockPanel docks children in the order they are added: the filter glyph takes the right
        // edge, the arrow sits to its left, and the header takes the default Left dock.
        DockPanel.SetDock(filterButton, Dock.Right);
        DockPanel.SetDock(arrow, Dock.Right);
        dock.Children.Add(filterButton);
        dock.Children.Add(arrow);
        dock.Children.Add(header);
        // The popup is added to the panel so that it sits in this header's tree; it takes no room
        // in the layout.
        dock.Children.Add(filterPopup);
        Content = dock;
    }

    /// <summary>What the header shows (the column's header element).</summary>
    public object Header
    {
        get => header.Content;
        set => header.Content = value;
    }

    /// <summary>The text used for the group chip when the header is dragged.</summary>
    public string HeaderLabel { get; set; }

    public string SortProperty { get; set; }

    public SortType SortType { get; set; }

    /// <summary>
    /// The change callback redraws the arrow on every change, including changes set from outside a
    /// click.
    /// </summary>
    public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(nameof(SortDirection),
        typeof(ListSortDirection?), typeof(SortButton), new PropertyMetadata(null, (d, e) => ((SortButton)d).ShowDirection()));

    public ListSortDirection? SortDirection
    {
        get => (ListSortDirection?)GetValue(SortDirectionProperty);
        set => SetValue(SortDirectionProperty, value);
    }

    public static readonly DependencyProperty ShowFilterProperty = DependencyProperty.Register(nameof(ShowFilter),
        typeof(bool), typeof(SortButton), new PropertyMetadata(false,
            (d, e) => ((SortButton)d).filterButton.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

    public bool ShowFilter
    {
        get => (bool)GetValue(ShowFilterProperty);
        set => SetValue(ShowFilterProperty, value);
    }

    /// <summary>
    /// Null, or any value other than the two directions, clears the arrow.
    /// </summary>
    void ShowDirection() => arrow.Text = SortDirection switch
    {
        ListSortDirection.Ascending => "▲",
        ListSortDirection.Descending => "▼",
        _ => ""
    };

    protected override void OnClick()
    {
        // base.OnClick raises Click and runs any Command before the sort step.
        base.OnClick();
        // Without a SortProperty the button does not sort: there is no step and no SortEvent.
        if (string.IsNullOrWhiteSpace(SortProperty))
            return;
        // For example, unsorted becomes Ascending, Ascending becomes Descending, and Descending
        // becomes unsorted, so three clicks return to the starting state.
        SortDirection = SortDirection switch
        {
            null => ListSortDirection.Ascending,
            ListSortDirection.Ascending => ListSortDirection.Descending,
            _ => null
        };
        // The event carries the Shift state and this column's SortType, with Source set to this
        // button.
        RaiseEvent(new SortEventArgs(SortEvent, KeyboardModifiersEX.IsShiftDown(Keyboard.Modifiers), SortType) { Source = this });
    }

    /// <summary>
    /// Lists the choices with a check box each (checked when included is null or holds its key). OK hands the
    /// checked keys to apply, with true when every choice is checked.
    /// </summary>
    public void ShowFilterOptions(IReadOnlyList<ColumnFilterChoice> choices, IReadOnlyCollection<string>? included,
        Action<IEnumerable<string>?, bool> apply)
    {
        // The boxes are rebuilt on every call, so the popup shows the choices it was last given.
        // An empty label shows as (blank), and Tag keeps the key that OK reads back.
        var boxes = choices.Select(c => new CheckBox
        {
            Content = c.Label.Length == 0 ? "(blank)" : c.Label,
            Tag = c.Key,
            IsChecked = included == null || included.Contains(c.Key)
        }).ToList();
        // (all) starts checked only when every box is checked; clicking it copies its own state to
        // every box.
        var all = new CheckBox { Content = "(all)", IsChecked = boxes.All(b => b.IsChecked == true) };
        all.Click += (_, _) => boxes.ForEach(b => b.IsChecked = all.IsChecked == true);
        var ok = new Button { Content = "OK", Margin = new Thickness(0, 4, 0, 0), IsDefault = true };
        ok.Click += (_, _) =>
        {
            // The popup closes before apply runs.
            filterPopup.IsOpen = false;
            var keys = boxes.Where(b => b.IsChecked == true).Select(b => (string)b.Tag).ToList();
            // For example, three choices with two checked give those two keys and false, while all
            // three checked give true. With no choices the list is empty and the flag is true.
            apply(keys, keys.Count == boxes.Count);
        };
        var panel = new StackPanel { Margin = new Thickness(4) };
        panel.Children.Add(all);
        panel.Children.Add(new ScrollViewer { Content = new ItemsControl { ItemsSource = boxes }, MaxHeight = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        panel.Children.Add(ok);
        filterPopup.Child = new Border
        {
            Child = panel,
            Background = System.Windows.SystemColors.WindowBrush,
            BorderBrush = System.Windows.SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1)
        };
        filterPopup.IsOpen = true;
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Recorded before base handling. As a preview event it arrives before the button's own
        // press handling, so a press the button marks handled is still seen.
        dragStart = e.GetPosition(this);
        base.OnPreviewMouseLeftButtonDown(e);
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);
        // A move counts only after a recorded press, while the left button is still down, and only
        // for a column with a SortProperty.
        if (dragStart is not Point start || e.LeftButton != MouseButtonState.Pressed || string.IsNullOrWhiteSpace(SortProperty))
            return;
        var delta = e.GetPosition(this) - start;
        // For example, if both system distances are 4, a move of (3, 3) is ignored, while (4, 0)
        // starts the drag.
        if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;
        // Cleared first, so one press starts at most one drag, even when grouping turns out to be
        // off.
        dragStart = null;
        if (!EditListPresentation.DragGroupingEnabled(this))
            return;
        // The payload comes from EditListGroupState.PackDrag of SortProperty and HeaderLabel,
        // stored under the named format, and only Copy is offered.
        var data = new DataObject("Calteto.UI.Tools.EditColumnGroup", EditListGroupState.PackDrag(SortProperty, HeaderLabel));
        // DoDragDrop blocks until the drop ends.
        DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        // Clearing on release means a later move cannot start a drag from an old press.
        dragStart = null;
        base.OnPreviewMouseLeftButtonUp(e);
    }
}
