using System.Windows;
using System.Windows.Controls;

namespace Calteto.UI.Tools;

/// <summary>
/// Holds a list's header, rows and footer, whose cells share column widths by the columns' WidthName
/// (shared size groups scoped to this panel).
/// </summary>
public class WidthPanel : Border
{
    public WidthPanel()
    {
        Grid.SetIsSharedSizeScope(this, true);
        Focusable = true;
        FocusVisualStyle = null;
    }

    /// <summary>
    /// Shared widths only grow; restarting the scope lets them fit the current cells again.
    /// </summary>
    public void ResetWidths()
    {
        Grid.SetIsSharedSizeScope(this, false);
        Grid.SetIsSharedSizeScope(this, true);
        InvalidateMeasure();
    }

    /// <summary>
    /// The panel is at least as wide as the visible columns' minimum widths and margins together.
    /// </summary>
    public void SetMinWidth(EditColumnCollection columns)
    {
        MinWidth = columns == null
            ? 0
            : columns.Where(c => c.Visibility != Visibility.Collapsed)
                .Sum(c => (double.IsNaN(c.MinWidth) ? 0 : c.MinWidth) + c.Margin.Left + c.Margin.Right);
    }
}
