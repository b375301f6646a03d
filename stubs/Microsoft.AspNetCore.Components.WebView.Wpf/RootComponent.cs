// Stand-in for Microsoft.AspNetCore.Components.WebView.Wpf RootComponent and RootComponentsCollection:
// the Blazor components a BlazorWebView renders, each at a CSS selector of the host page.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.Web;

namespace Microsoft.AspNetCore.Components.WebView.Wpf;

public class RootComponent
{
    public string Selector { get; set; } = string.Empty;
    public Type ComponentType { get; set; } = null!;
    public IDictionary<string, object?>? Parameters { get; set; }

    internal Task AddToWebViewManagerAsync(WebViewManager manager)
    {
        var parameters = Parameters is null
            ? ParameterView.Empty
            : ParameterView.FromDictionary(Parameters);
        return manager.AddRootComponentAsync(ComponentType, Selector, parameters);
    }

    internal Task RemoveFromWebViewManagerAsync(WebViewManager manager) => manager.RemoveRootComponentAsync(Selector);
}

public class RootComponentsCollection : ObservableCollection<RootComponent>, IJSComponentConfiguration
{
    public JSComponentConfigurationStore JSComponents { get; } = new();
}
