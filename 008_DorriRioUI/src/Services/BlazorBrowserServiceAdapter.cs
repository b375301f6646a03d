using Cards.Services;

namespace Dorririo.UI.Services;

// Adapter: implements the Cards contract by delegating to BlazorBrowserService.
public sealed class BlazorBrowserServiceAdapter : IBrowserService
{
    private readonly BlazorBrowserService browser;

    public BlazorBrowserServiceAdapter(BlazorBrowserService browser) => this.browser = browser;

    /// <summary>
    /// Fire-and-forget: the task is discarded, so a failure never reaches the caller.
    /// </summary>
    public void OpenUrl(string url) => _ = browser.OpenUrlAsync(url);
}
