/*
 * Extension methods that attach a view model's handler to a document's PropertyChanged or
 * PropertyChanging event and detach it again; each Add is undone by the matching Remove given the
 * same handler.
 */
using System.ComponentModel;

namespace Cards.Documents;

/// <summary>
/// Hooks a view model's handlers onto a document's change events and off again.
/// </summary>
public static class PropertyChangedHandlerEX
{
    /// <summary>
    /// Attaching one handler twice makes it run twice for each change until it is removed twice.
    /// </summary>
    public static void AddGlobalPropertyChanged(this INotifyPropertyChanged doc, PropertyChangedEventHandler handler) => doc.PropertyChanged += handler;

    public static void RemoveGlobalPropertyChanged(this INotifyPropertyChanged doc, PropertyChangedEventHandler handler) => doc.PropertyChanged -= handler;

    public static void AddGlobalPropertyChanging(this INotifyPropertyChanging doc, PropertyChangingEventHandler handler) => doc.PropertyChanging += handler;

    public static void RemoveGlobalPropertyChanging(this INotifyPropertyChanging doc, PropertyChangingEventHandler handler) => doc.PropertyChanging -= handler;
}
