/*
 * Maps the view-model notifier port onto MudBlazor snackbar messages, one severity per method,
 * passing each message text unchanged to the snackbar.
 */
using MudBlazor;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Services;

public sealed class BlazorUiNotifier : IUiNotifier
{
    private readonly ISnackbar _snackbar;

    public BlazorUiNotifier(ISnackbar snackbar)
    {
        this._snackbar = snackbar;
    }


    public void Success(string message) => this._snackbar.Add(message, Severity.Success);

    public void Error(string message) => this._snackbar.Add(message, Severity.Error);
    public void Info(string message) => this._snackbar.Add(message, Severity.Info);

    public void Warning(string message) => this._snackbar.Add(message, Severity.Warning);


}
