/*
 * Native tab that hosts the WebView-based Options page. The BlazorWebView is created lazily on the
 * first Loaded event and receives the locator's service provider. The HomeBlazorRoot component is
 * registered on it only once per view.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Calteto.Repository;
using Calteto.UI.Tools.BaseControls;

namespace DorriRio.Blazor;

/// <summary>Permanent native primary-tab host for the WebView-hosted global Options surface.</summary>
public partial class HomeBlazorHostView : UserControl, ILocatorConstructor
{
    private readonly ILocator _locator;
    private BlazorWebView _blazorHost;
    private bool _rooted;

    public HomeBlazorHostView(ILocator loc)
    {
        _locator = loc;
        InitializeComponent();
        // Loaded can fire again when the control re-enters the visual tree, so EnsureBlazor guards
        // against repeats with _rooted.
        Loaded += (_, _) => EnsureBlazor();
    }

    private void EnsureBlazor()
    {
        if (_rooted) return;
        _blazorHost ??= CreateBlazorHost();
        // The root is registered on whatever view WebViewRecoveryHost.Current returns for
        // _blazorHost, not necessarily on _blazorHost itself.
        BlazorAppRoot.Ensure(WebViewRecoveryHost.Current(_blazorHost).RootComponents, typeof(HomeBlazorRoot));
        _rooted = true;
    }

    private BlazorWebView CreateBlazorHost()
    {
        var web = new BlazorWebView {
            HostPage = "wwwroot\\index.html",
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
        };
        // Prepare runs before Services is set and before the view joins the tree, so its handlers
        // are attached ahead of initialization.
        HostClarity.Prepare(web);
        web.Services = _locator.Current;
        RootGrid.Children.Add(web);
        return web;
    }
}
