/*
 * Code-behind for a clock operation grid: each committed cell edit stamps the current user's
 * display name on the edited row, and grid deletes are refused.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Calteto.UI.Tools;

namespace DorriRio;

public partial class ClockOperationView
{
    /// <summary>
    /// Null when DataContext does not implement IHaveLocator, and GetUser is then given null.
    /// </summary>
    private Calteto.Repository.ILocator Locator => (DataContext as Calteto.Repository.IHaveLocator)?.Locator;

    public ClockOperationView()
    {
        InitializeComponent();
    }
    private void GridParts_OnCellEditEnded(object? sender, GridViewCellEditEndedEventArgs e)
    {
        // Cancelled edits are skipped, and so are commits whose old and new values are the same
        // object, so EditedBy changes only on real commits.
        if (ReferenceEquals(e.OldData, e.NewData) || e.EditAction != GridViewEditAction.Commit)
        {
            return;
        }

        if (((e.Cell as FrameworkElement)?.DataContext) is IClockOperation part)
        {
            part.EditedBy = IDocumentAutoLocatorEX.GetUser(Locator).DisplayName;
        }
    }
    private void GridParts_OnDeleting(object? sender, GridViewDeletingEventArgs e)
    {
        // Every delete request raised by the grid is cancelled.
        e.Cancel = true;
    }
}
