using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Hosting;
using Dorririo.ViewModels.Abstractions;

namespace DorriRio.Blazor;

/// <summary>
/// Hosts a desktop Blazor view under the user's font-size setting. MudBlazor
/// sizes itself off the MudTheme, not the CSS cascade, so the theme's component
/// sizes follow the setting as well as the font size.
/// </summary>
public partial class DesktopHostFrame : IDisposable
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Inject] private IDesktopFontSettings FontSettings { get; set; } = default!;

    /// <summary>
    /// The desktop's web views have no router: a page's NavigationManager.NavigateTo("/po/…") is
    /// handed to the program's navigation service (WpfNavigationService), which opens the tab.
    /// </summary>
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private INavigationService Navigator { get; set; } = default!;

    /// <remarks>
    /// A ComponentBase cannot recover from its own rendering exception, so the
    /// boundary lives here, between the application shell and every view.
    /// Retry asks the boundary to recover and render the view again.
    /// </remarks>
    ErrorBoundary? _errors;

    /// <summary>
    /// Field defaults render a usable theme and style before OnInitialized applies the real
    /// setting.
    /// </summary>
    MudTheme _theme = DesktopMudTheme.Create();

    /// <summary>
    /// CSS style for the host element, derived from the font-size setting.
    /// </summary>
    string _hostStyle = DesktopFontScale.HostStyle(12.0);

    protected override void OnInitialized()
    {
        FontSettings.FontSizeChanged += OnFontSizeChanged;
        Navigation.LocationChanged += OnLocationChanged;
        Apply();
    }

    /// <summary>
    /// The event may be raised off the renderer's thread, so state changes are marshalled through
    /// InvokeAsync.
    /// </summary>
    void OnFontSizeChanged() => InvokeAsync(() =>
    {
        Apply();
        StateHasChanged();
    });

    void OnLocationChanged(object? sender, LocationChangedEventArgs e) => Navigator.NavigateTo(e.Location);

    /// <summary>Re-renders the current view after an error.</summary>
    void Retry() => _errors?.Recover();

    void Apply()
    {
        var size = FontSettings.FontSize;
        // A new theme object is built each time so MudThemeProvider sees a changed parameter; its
        // @key on the style also forces it to rebuild.
        _theme = DesktopMudTheme.Create(size);
        _hostStyle = DesktopFontScale.HostStyle(size);
    }

    /// <summary>
    /// Unsubscribing stops the settings service from keeping this frame alive and calling into a
    /// disposed component.
    /// </summary>
    public void Dispose()
    {
        FontSettings.FontSizeChanged -= OnFontSizeChanged;
        Navigation.LocationChanged -= OnLocationChanged;
    }
}
