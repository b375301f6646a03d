/*
 * Detects a failure caused by the server being busy and turns it into a 30-second error status
 * message. Guard wraps a lookup. Busy errors are logged as a trace warning and a Raygun
 * breadcrumb, then reported through notify. Any other exception passes through unchanged.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using Cards.Documents;
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.Breadcrumbs;

namespace Cards.Services;

public static class ServerBusyNotice
{
    public const string Message = "The server is busy. Try again.";

    public static bool IsServerBusy(Exception ex)
    {
        // Walks the InnerException chain, so a busy HttpRequestException wrapped inside another
        // exception is still found. An HttpRequestException without a StatusCode is skipped.
        for (var current = ex; current != null; current = current.InnerException)
            if (current is HttpRequestException http
                && http.StatusCode is { } status
                && HttpGatewayRetry.IsTransientStatus(status))
                return true;

        return false;
    }

    public static StatusUpdateMessage CreateMessage() => new()
    {
        Description = Message,
        Duration = TimeSpan.FromSeconds(30),
        Error = true
    };

    public static async System.Threading.Tasks.Task Guard(Func<System.Threading.Tasks.Task> find, Action<StatusUpdateMessage> notify)
    {
        try
        {
            await find();
        }
        catch (System.Exception ex) when (IsServerBusy(ex))
        {
            // The server stayed busy through HttpGatewayRetry; leave a breadcrumb for the crash report.
            WriteBreadcrumb(ex);
            // WriteBreadcrumb catches failures inside its own try, so a lost breadcrumb does not
            // stop this notification.
            notify(CreateMessage());
        }
    }

    static void WriteBreadcrumb(System.Exception ex)
    {
        var message = "Server busy after retries: " + ex.Message;
        try
        {
            Trace.TraceWarning(message);
            // Category http groups the entry with other HTTP breadcrumbs in the crash report.
            RaygunBreadcrumbs.Record(new RaygunBreadcrumb { Message = message, Category = "http" });
        }
        catch (System.Exception breadcrumbError)
        {
            Trace.TraceWarning("Server busy breadcrumb was not recorded: " + breadcrumbError.Message);
        }
    }
}
