// Stand-in for AddWpfBlazorWebView of Microsoft.AspNetCore.Components.WebView.Wpf: the services a BlazorWebView needs.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services)
    {
        services.AddBlazorWebView();
        return services;
    }
}
