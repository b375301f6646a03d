/*
 * Routed event data that passes the event and source to RoutedEventArgs and keeps the Item and
 * Target given to it, both read-only.
 */
using System.Windows;

namespace Calteto.UI.Tools;

public class RowDropEventArgs : RoutedEventArgs
    {
    public RowDropEventArgs(RoutedEvent routedEvent, object source, object item,object target)
        : base(routedEvent, source)
        {
        Item = item;
        Target = target;
        }
    public object Item { get; }

    public object Target { get; }

    }
