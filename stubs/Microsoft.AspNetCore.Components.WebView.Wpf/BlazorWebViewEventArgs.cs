// Stand-in for the initializing/initialized event args of Microsoft.AspNetCore.Components.WebView.Wpf.
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Microsoft.AspNetCore.Components.WebView;

public class BlazorWebViewInitializingEventArgs : EventArgs
{
    public string? BrowserExecutableFolder { get; set; }
    public string? UserDataFolder { get; set; }
    public CoreWebView2EnvironmentOptions? EnvironmentOptions { get; set; }
}

public class BlazorWebViewInitializedEventArgs : EventArgs
{
    /// <summary>
    /// This stub gives a WebView2CompositionControl, where the library gives the WPF WebView2
    /// control.
    /// </summary>
    public WebView2CompositionControl WebView { get; internal set; } = null!;
}
