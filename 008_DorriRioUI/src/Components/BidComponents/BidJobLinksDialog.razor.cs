/*
 * Holds the logic for linking a bid to job prices. RunSearch passes the query to the
 * caller-supplied Search delegate and stores the rows it returns. Add and Remove change the bid's
 * links through BidJobLink, and OpenLink opens a job page in a new tab.
 */
using System.Threading;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Components.BidComponents;

public partial class BidJobLinksDialog
{
    private bool _busy;
    private string _query = string.Empty;
    private IReadOnlyList<JobPriceChoice> _results = Array.Empty<JobPriceChoice>();

    [Parameter, EditorRequired]
    public IBid? Bid { get; set; }

    [Parameter]
    public Func<string, CancellationToken, Task<IReadOnlyList<JobPriceChoice>>>? Search { get; set; }

    [Parameter]
    public EventCallback<BidJobGlue> OpenFolder { get; set; }

    [Inject]
    private INavigationService? Nav { get; set; }

    private void ClearQuery()
    {
        _query = string.Empty;
        _results = Array.Empty<JobPriceChoice>();
    }

    private async Task RunSearch()
    {
        if (Search == null)
            return;
        _busy = true;
        try
        {
            // A null result from Search becomes an empty list, so rendering never sees null.
            _results = await Search(_query, CancellationToken.None) ?? Array.Empty<JobPriceChoice>();
        }
        finally
        {
            // Running this in finally clears the busy flag even when Search throws.
            _busy = false;
        }
    }

    private void Add(JobPriceChoice row)
    {
        if (Bid == null)
            return;
        BidJobLink.Add(Bid, row.JobId, row.JobNumber, row.JobPriceId, row.JobPriceNumber, false);
    }

    private void Remove(BidJobGlue link)
    {
        if (Bid == null)
            return;
        BidJobLink.Remove(Bid, link);
    }

    private void OpenLink(BidJobGlue link)
    {
        // A link with a blank job number is ignored, and so is every link when no navigation
        // service is injected. The job number is escaped, so "A/1" becomes "/job/A%2F1".
        if (string.IsNullOrWhiteSpace(link.jobNumber) || Nav == null)
            return;
        Nav.OpenInNewTab("/job/" + Uri.EscapeDataString(link.jobNumber!));
    }
}
