/*
 * ContentControl with no behavior of its own; the static constructor points its default style at a
 * theme style keyed to TabManager.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace Calteto.UI.Tools
{
    public class TabManager : ContentControl
    {
        static TabManager()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabManager), new FrameworkPropertyMetadata(typeof(TabManager)));
        }
    }
}
