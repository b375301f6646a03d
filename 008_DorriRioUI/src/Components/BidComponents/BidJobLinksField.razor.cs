/*
 * Shows a bid's job links as one comma-separated caption and opens a dialog to edit them, passing
 * the bid, search function and folder callback through unchanged.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.BidComponents;

public partial class BidJobLinksField : ComponentBase
{
    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Parameter]
    public IBid? Bid { get; set; }

    [Parameter]
    public Func<string, CancellationToken, Task<IReadOnlyList<JobPriceChoice>>>? Search { get; set; }

    [Parameter]
    public EventCallback<BidJobGlue> OpenFolder { get; set; }

    /// <summary>
    /// Recomputed on each render, so it reflects the bid's current links; with no bid the caption
    /// is empty.
    /// </summary>
    private string Caption =>
        Bid is null ? string.Empty : string.Join(", ", BidJobLink.CaptionLines(Bid));

    private async Task Open()
    {
        // Without a bid there is nothing to edit, so no dialog opens.
        if (Bid is null) return;

        var parameters = new DialogParameters<BidJobLinksDialog>
        {
            { dialog => dialog.Bid, Bid },
            { dialog => dialog.Search, Search },
            { dialog => dialog.OpenFolder, OpenFolder }
        };
        var dialog = await DialogService.ShowAsync<BidJobLinksDialog>("Job Links", parameters, TaskEditorDialog.Options());
        // Open finishes only once the dialog closes; its result is ignored.
        await dialog.Result;
    }
}
