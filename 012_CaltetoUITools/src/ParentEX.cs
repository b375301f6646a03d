using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Calteto.UI.Tools;

/// <summary>
/// Walks up and down the element tree.
/// </summary>
public static class ParentEX
{
    /// <summary>
    /// The visual parent, or the logical parent where there is none (content elements, popup roots).
    /// </summary>
    public static DependencyObject GetParent(this DependencyObject d)
    {
        if (d == null)
            return null;
        var parent = d is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : null;
        return parent ?? LogicalTreeHelper.GetParent(d);
    }

    /// <summary>
    /// The topmost ancestor (the element itself when it has no parent).
    /// </summary>
    public static DependencyObject GetHighestParent(this DependencyObject d)
    {
        var current = d;
        for (var parent = current.GetParent(); parent != null; parent = parent.GetParent())
            current = parent;
        return current;
    }

    /// <summary>
    /// The first descendant of type T, breadth first through the visual tree; the element itself is not tested.
    /// </summary>
    public static T GetChild<T>(this DependencyObject d) where T : DependencyObject
    {
        if (d == null)
            return null;
        var queue = new Queue<DependencyObject>();
        queue.Enqueue(d);
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            if (node is Visual or System.Windows.Media.Media3D.Visual3D)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
                {
                    var child = VisualTreeHelper.GetChild(node, i);
                    if (child is T t)
                        return t;
                    queue.Enqueue(child);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True when child is parent or lies below it.
    /// </summary>
    public static bool IsChildOf(DependencyObject child, DependencyObject parent)
    {
        for (var node = child; node != null; node = node.GetParent())
        {
            if (ReferenceEquals(node, parent))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Width plus the horizontal margin.
    /// </summary>
    public static double OverallWidth(this FrameworkElement fe) => fe.ActualWidth + fe.Margin.Left + fe.Margin.Right;

    /// <summary>
    /// The path extended by one more segment: "SelectedItem" plus "Name" gives "SelectedItem.Name".
    /// </summary>
    public static PropertyPath AddTo(this PropertyPath path, string segment)
    {
        if (string.IsNullOrEmpty(segment))
            return path;
        if (path == null || string.IsNullOrEmpty(path.Path))
            return new PropertyPath(segment);
        return new PropertyPath(path.Path + "." + segment, path.PathParameters.ToArray());
    }
}

public static class FocusEX
{
    /// <summary>
    /// Gives the element logical and keyboard focus once it can take it: at once when loaded, else when it loads.
    /// </summary>
    public static void SetFocus(this UIElement element)
    {
        if (element == null)
            return;
        if (element is FrameworkElement { IsLoaded: false } fe)
        {
            RoutedEventHandler loaded = null;
            loaded = (_, _) =>
            {
                fe.Loaded -= loaded;
                fe.Focus();
                System.Windows.Input.Keyboard.Focus(fe);
            };
            fe.Loaded += loaded;
            return;
        }
        element.Focus();
        System.Windows.Input.Keyboard.Focus(element);
    }

    /// <summary>
    /// Moves keyboard focus to the element, after pending layout work.
    /// </summary>
    public static void SetKeyboardFocus(UIElement element)
    {
        if (element == null)
            return;
        element.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
        {
            if (element is FrameworkElement fe && !fe.Focusable)
                fe.Focusable = true;
            System.Windows.Input.Keyboard.Focus(element);
        }));
    }
}

public static class KeyboardModifiersEX
{
    public static bool IsShiftDown(System.Windows.Input.ModifierKeys modifiers) => (modifiers & System.Windows.Input.ModifierKeys.Shift) != 0;
    public static bool IsControlDown(System.Windows.Input.ModifierKeys modifiers) => (modifiers & System.Windows.Input.ModifierKeys.Control) != 0;
    public static bool IsAltDown(System.Windows.Input.ModifierKeys modifiers) => (modifiers & System.Windows.Input.ModifierKeys.Alt) != 0;
}
