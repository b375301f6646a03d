using Cards.Services.Files;

using Microsoft.JSInterop;

using Calteto.Blazor;

namespace Dorririo.UI.Services;

// Browser implementation of the file-open port. A web client cannot open a
// local path, so only a web address is opened, in a new tab; anything without
// one is reported as not found.
public sealed class BrowserFileOpenService : IFileOpenService
{
    private readonly IJSRuntime _js;

    public BrowserFileOpenService(IJSRuntime js)
        => _js = js;

    // No path the Blazor client holds is reachable from the browser's sandbox.
    public bool CanOpenLocal => false;

    public Task<FileOpenResult> OpenAsync(string path, CancellationToken ct = default)
        => OpenAsync(FileOpenRequest.ForPath(path), ct);

    // A folder is opened the same way as a file, through its web address.
    public Task<FileOpenResult> OpenFolderAsync(string path, CancellationToken ct = default)
        => OpenAsync(FileOpenRequest.ForFolder(path), ct);

    // Opened in a new tab so the client keeps its place.
    public async Task<FileOpenResult> OpenAsync(FileOpenRequest request, CancellationToken ct = default)
    {
        // Cancellation is checked once, before the JS call; once the tab is opening the token is
        // not consulted.
        ArgumentNullException.ThrowIfNull(request);
        ct.ThrowIfCancellationRequested();

        var url = WebAddress(request);
        if (url is null)
            return FileOpenResult.NotFound(request.LocalPath);

        try
        {
            await _js.OpenExternalAsync(url);
            // Any web address that opens is reported as a SharePoint result, whatever its source.
            return FileOpenResult.SharePoint(url);
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or TaskCanceledException)
        {
            // Only these JS and interop failures become a Failed result; any other exception
            // propagates.
            return FileOpenResult.Failed(url, ex);
        }
    }

    // A folder found on the server arrives after the browser has let the click's right to open a
    // tab lapse: a blank tab is opened first and sent to the folder once it is known, or closed
    // when there is none.
    public async Task<FileOpenResult> OpenWhenFoundAsync(Func<Task<string?>> find, CancellationToken ct = default)
    {
        IJSObjectReference? tab = null;
        try { tab = await _js.InvokeAsync<IJSObjectReference?>("open", ct, "about:blank", "_blank"); }
        catch (Exception ex) when (ex is JSException or InvalidOperationException) { }
        try
        {
            var folder = await find();
            var url = folder is null ? null : WebAddress(FileOpenRequest.ForSharePoint(folder));
            if (url is null)
            {
                if (tab is not null) await CloseQuietly(tab);
                return FileOpenResult.NotFound(folder);
            }
            if (tab is null)
                return FileOpenResult.Blocked(url);
            await tab.InvokeVoidAsync("location.replace", ct, url);
            return FileOpenResult.SharePoint(url);
        }
        finally
        {
            if (tab is not null) await DisposeQuietly(tab);
        }
    }

    private static async Task CloseQuietly(IJSObjectReference tab)
    {
        try { await tab.InvokeVoidAsync("close"); }
        catch (Exception ex) when (ex is JSException or InvalidOperationException
            or OperationCanceledException) { }
    }

    private static async Task DisposeQuietly(IJSObjectReference tab)
    {
        try { await tab.DisposeAsync(); }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException
            or InvalidOperationException) { }
    }

    // Internal so the preference rule needs no circuit or browser to check.
    internal static string? WebAddress(FileOpenRequest request)
    {
        // Order of preference: a local path that is already a web URL, then the request's
        // SharePoint URL, then a URL mapped from the local path. Null when none applies.
        var path = request.LocalPath?.Trim();

        if (SharePointLinks.IsWebUrl(path))
            return path;

        // The SharePoint URL is trimmed only after it passes the check, so surrounding whitespace
        // doesn't decide the choice.
        if (SharePointLinks.IsWebUrl(request.SharePointUrl))
            return request.SharePointUrl.Trim();

        return SharePointLinks.TryFromLocalPath(path);
    }
}
