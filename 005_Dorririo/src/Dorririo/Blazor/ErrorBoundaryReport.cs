using System;
using System.Threading.Tasks;

namespace DorriRio.Blazor;

/// <summary>
/// Forwards a captured view-frame error to the error reporter. Reporting must
/// never let one failure become another, so a failing sender is swallowed.
/// </summary>
public static class ErrorBoundaryReport
{
    public static async ValueTask ForwardAsync(
        Func<Exception, Task>? send,
        Exception? exception)
    {
        // A missing sender or exception is a silent no-op rather than an error, keeping the
        // boundary path free of throws.
        if (send is null || exception is null)
            return;

        try
        {
            // ConfigureAwait(false) avoids resuming on the UI context, since nothing after the
            // send touches the view.
            await send(exception).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The report is best-effort: the boundary still shows its own
            // message and Retry, even when forwarding itself fails.
        }
    }
}
