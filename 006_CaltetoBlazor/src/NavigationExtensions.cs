/*
 * Opens URLs in a new browser tab via window.open; app-relative paths are first made absolute
 * against the app's base URI.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Calteto.Blazor;

public static class NavigationExtensions
{
    public static Task OpenInNewTabAsync(this NavigationManager navigation, IJSRuntime js, string relativeUri)
    {
        var absoluteUri = navigation.ToAbsoluteUri(relativeUri).AbsoluteUri;
        return js.OpenExternalAsync(absoluteUri);
    }

    public static Task OpenExternalAsync(this IJSRuntime js, string url)
    {
        return js.InvokeVoidAsync("open", url, "_blank", "noopener,noreferrer").AsTask();
    }
}
