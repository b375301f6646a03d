using MudBlazor;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Services;
/// <summary>
/// Dialog port for the Blazor host, backed by MudBlazor's dialog service.
/// </summary>
public sealed class BlazorHostDialogService : IHostDialogService
{
    private readonly IDialogService _dialogs;

    public BlazorHostDialogService(IDialogService dialogs)
    {
        this._dialogs = dialogs;
    }


    // Modal confirmation: returns true when the user answers OK.
    public async Task<bool> ConfirmAsync(string title, string message) =>
        await _dialogs.ShowMessageBoxAsync(title, message, yesText: "OK", cancelText: "Cancel") ?? false;

    // No dialog is shown through this port; it always yields the default.
    public Task<T?> ShowAsync<T>(object? parameters = null) where T : class
        => Task.FromResult<T?>(default);
}
