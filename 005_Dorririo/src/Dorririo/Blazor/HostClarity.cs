using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Dorririo.UI.Hosting;

namespace DorriRio.Blazor;

/// <summary>WebView surfaces are raster hosts under a WPF window, so the WPF ClearType/EDT attached properties do
/// not reach their web text; keep them at every layer that can rasterise, and take page zoom off every ctrl+wheel.</summary>
public static class HostClarity
{
    /// <summary>The window owning the hosts; pixel-snapping keeps the EDT text crisp at Medium/Large.</summary>
    public static void PrepareWindow(Window window)
    {
        WebViewHostOptions.RemoveHostileBrowserArgumentsFromEnvironment();
        window.UseLayoutRounding = true;
        window.SnapsToDevicePixels = true;
        TextOptions.SetTextFormattingMode(window, TextFormattingMode.Display);
        TextOptions.SetTextRenderingMode(window, System.Windows.Media.TextRenderingMode.ClearType);
    }

    public static void Prepare(BlazorWebView host)
    {
        ArgumentNullException.ThrowIfNull(host);
        // A host is wired only once; without this guard each call would add duplicate handlers and
        // double every wheel step.
        if (!Prepared.TryAdd(host, new object()))
            return;

        // Runs at window, host and initializing time alike, so stray browser arguments are removed
        // from the environment whichever of these comes first.
        WebViewHostOptions.RemoveHostileBrowserArgumentsFromEnvironment();
        host.UseLayoutRounding = true;
        host.SnapsToDevicePixels = true;
        RenderOptions.SetBitmapScalingMode(host, BitmapScalingMode.HighQuality);
        host.BlazorWebViewInitializing += OnInitializing;
        host.BlazorWebViewInitialized += OnInitialized;
        host.PreviewMouseWheel += OnPreviewMouseWheel;
        WebViewRecoveryHost.Attach(host);
    }

    private static void OnInitializing(object sender, BlazorWebViewInitializingEventArgs e)
    {
        WebViewHostOptions.RemoveHostileBrowserArgumentsFromEnvironment();
        // Arguments the app supplies still go through the same normalization as the environment.
        if (e.EnvironmentOptions is not null)
            e.EnvironmentOptions.AdditionalBrowserArguments = WebViewHostOptions.NormalizeBrowserArguments(e.EnvironmentOptions.AdditionalBrowserArguments);
    }

    // WebView2 restores the user's last page zoom and offers no creation setting otherwise; an out-of-the-stack
    // zoom block that doubles the pointer wheel's coarse steps and no keyboard path to undo is exactly how
    // launches land at 200%. Ctrl+wheel is consumed at the WPF host (preview, so the page never sees it) and
    // drives the rung ladder in notch units; Reset and relaunch return to input-driven 100%.
    private static readonly ConditionalWeakTable<BlazorWebView, StrongBox<int>> WheelRemainders = new();

    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Exactly Ctrl, not Ctrl+Shift: Dorririo binds Shift+wheel month navigation in host views, and a
        // scaling gesture that needed the release of Shift could zoom the compact-browser rail by accident.
        const ModifierKeys ZoomModifiers = ModifierKeys.Control | ModifierKeys.Shift;
        // Masking with Ctrl|Shift and comparing to Ctrl alone accepts Ctrl and Ctrl+Alt but turns
        // down Ctrl+Shift.
        if ((Keyboard.Modifiers & ZoomModifiers) != ModifierKeys.Control)
            return;
        // Hosts without font settings let the wheel through unchanged.
        if (sender is not BlazorWebView web || web.Services?.GetService<IDesktopFontSettings>() is null)
            return;

        // Sub-notch deltas from precision wheels are carried per host. For example, two deltas of
        // 60 against a 120 notch add up to one step.
        var remainder = WheelRemainders.GetOrCreateValue(web);
        var accumulated = remainder.Value;
        var notches = DesktopFontScale.Notches(ref accumulated, e.Delta, 120);
        remainder.Value = accumulated;
        if (notches != 0)
            web.Services.GetRequiredService<IDesktopFontSettings>().Step(notches);
        // The wheel is handled even when no full notch has built up yet, so the page never
        // receives a partial zoom gesture.
        e.Handled = true;
    }

    private static void OnInitialized(object sender, BlazorWebViewInitializedEventArgs e)
    {
        var web = e.WebView;
        web.UseLayoutRounding = true;
        web.SnapsToDevicePixels = true;
        RenderOptions.SetBitmapScalingMode(web, BitmapScalingMode.HighQuality);
        // The zoom lock goes first so it still holds when CoreWebView2 settings are unavailable.
        LockZoom(web);
        // Double-insurance where WebView2 offers it (less reliable at certain hosting layers).
        var settings = web.CoreWebView2?.Settings;
        if (settings is null) return;
        settings.IsZoomControlEnabled = false;
        settings.IsPinchZoomEnabled = false;
    }

    // ZoomFactor can outlive the WPF settings nulled at disable; the 1.0 branch stops any echo.
    private static void LockZoom(WebView2CompositionControl web)
    {
        web.ZoomFactor = 1.0;
        web.ZoomFactorChanged += (_, _) =>
        {
            // Setting 1.0 raises the event again; this tolerance ends that loop after one round.
            if (System.Math.Abs(web.ZoomFactor - 1.0) < 0.0001) return;
            web.ZoomFactor = 1.0;
        };
    }

    private static readonly ConditionalWeakTable<BlazorWebView, object> Prepared = new();
}
