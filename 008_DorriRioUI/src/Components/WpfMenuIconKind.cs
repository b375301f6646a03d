/*
 * Names the eight icon kinds that a WPF menu item can show.
 */
namespace Dorririo.UI.Components;

public enum WpfMenuIconKind
{
    New,
    Trash,
    Save,
    Copy,
    Paste,
    Merge,
    Up,
    Down,
}
