/*
 * Connects the app to a page-level PWA script: InitializeAsync creates a reference to this object,
 * which the script uses to call OnAppUpdateAvailable and OnInstallAvailable, and then reads the
 * current install availability. An update notice sets IsUpdateAvailable, raises its event and
 * shows a snackbar with a Reload action. Install availability changes through script callbacks,
 * install prompts and explicit refreshes, all routed through one setter. DisposeAsync releases the
 * reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace Calteto.Blazor;

public sealed class PwaUpdateService : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly ISnackbar _snackbar;
    private DotNetObjectReference<PwaUpdateService>? _dotNetRef;
    /// <summary>
    /// Set after the first update notice, so repeated notifications add no further snackbars for
    /// this instance.
    /// </summary>
    private bool _updateShown;

    public PwaUpdateService(IJSRuntime js, ISnackbar snackbar)
    {
        _js = js;
        _snackbar = snackbar;
    }

    public bool IsInstallAvailable { get; private set; }
    public bool IsUpdateAvailable { get; private set; }
    public event Action? InstallAvailabilityChanged;
    public event Action? UpdateAvailabilityChanged;

    public async Task InitializeAsync()
    {
        _dotNetRef = DotNetObjectReference.Create(this);
        await _js.InvokeVoidAsync("dorririoPwa.registerUpdateNotifier", _dotNetRef);
        await RefreshInstallAvailabilityAsync();
    }

    [JSInvokable]
    public void OnAppUpdateAvailable()
    {
        if (_updateShown)
        {
            return;
        }

        IsUpdateAvailable = true;
        UpdateAvailabilityChanged?.Invoke();
        _updateShown = true;
        _snackbar.Add(
            "A new version is available.",
            Severity.Info,
            config =>
            {
                config.ShowCloseIcon = true;
                config.Action = "Reload";
                config.ActionColor = Color.Primary;
                // The Reload action only calls the script's applyUpdate.
                config.OnClick = async _ =>
                {
                    await _js.InvokeVoidAsync("dorririoPwa.applyUpdate");
                };
            });
    }

    [JSInvokable]
    public void OnInstallAvailable()
    {
        SetInstallAvailable(true);
    }

    /// <summary>
    /// Any outcome other than "accepted" re-queries the script, so availability follows whatever it
    /// reports next.
    /// </summary>
    public async Task PromptInstallAsync()
    {
        var outcome = await _js.InvokeAsync<string>("dorririoPwa.promptInstall");
        if (outcome == "accepted")
        {
            SetInstallAvailable(false);
        }
        else
        {
            await RefreshInstallAvailabilityAsync();
        }
    }

    public async Task RefreshInstallAvailabilityAsync()
    {
        var available = await _js.InvokeAsync<bool>("dorririoPwa.canInstall");
        SetInstallAvailable(available);
    }

    public ValueTask DisposeAsync()
    {
        _dotNetRef?.Dispose();
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Raises InstallAvailabilityChanged only on a real change; repeated OnInstallAvailable calls
    /// notify once.
    /// </summary>
    private void SetInstallAvailable(bool available)
    {
        if (IsInstallAvailable == available)
        {
            return;
        }

        IsInstallAvailable = available;
        InstallAvailabilityChanged?.Invoke();
    }
}
