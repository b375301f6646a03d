/*
 * Holds the report a viewer shows, with its title, return path and a stamp; replacing or clearing
 * the report disposes the old one.
 */
using Cards.Reports.Core;
using Calteto.Tools;

namespace Dorririo.UI.Services;

public sealed class BidReportViewerState : IDisposable
{
    private static long _stamps;
    private int _disposed;

    public CardsReport Report { get; private set; }

    public string Title { get; private set; } = "Report";

    public string ReturnUrl { get; private set; } = "/bids";

    public long Stamp { get; private set; }

    public void Set(
        CardsReport report, string title, string returnUrl = null)
    {
        Report?.Dispose();
        Report = report;
        Title = title;
        // The counter is static and shared by every instance, so successive Set calls on any
        // viewers get 1, 2, 3 and so on.
        Stamp = Interlocked.Increment(ref _stamps);
        // An empty returnUrl keeps the previous path instead of going back to "/bids".
        if (returnUrl.NotEmpty())
            ReturnUrl = returnUrl;
    }

    public void Clear()
    {
        var report = Report;
        Report = null;
        Title = "Report";

        report?.Dispose();
    }

    public void Dispose()
    {
        // Only the first Dispose call gets past the exchange and clears; later calls return at
        // once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
            return;

        Clear();
    }
}
