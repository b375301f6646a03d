/*
 * Lists computer versions through ComputerVersionViewModel once AdminAccess allows the active
 * user. Selection changes go straight to the view model. Deletion runs in the view model, which
 * asks the page to confirm through a MudBlazor message box, and the page then reports the outcome
 * it returns.
 */
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;
using IDialogService = MudBlazor.IDialogService;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class ComputerVersionsPage : InjectedViewModelComponentBase<ComputerVersionViewModel>
{
    [Inject] public ActiveData? Active { get; set; }
    [Inject] public IDialogService? Dialogs { get; set; }

    protected override async Task OnInitializedAsync()
    {
        if (!AdminAccess.IsAllowed(Active?.AuthenticatedUser))
        {
            return;
        }

        await VM.LoadAsync();
    }

    private void OnSelectedChanged(ComputerVersion version)
    {
        VM.Select(version);
    }

    private async Task DeleteSelectedAsync()
    {
        if (!VM.CanDelete)
        {
            return;
        }

        // The callback turns the dialog's nullable result into a bool, so closing or cancelling
        // counts as no, and only the "Delete" button confirms.
        var result = await VM.DeleteSelectedAsync(async message =>
            await Dialogs!.ShowMessageBoxAsync("Delete", message, "Delete", null, "Cancel") == true);

        // With nothing selected no confirmation appears and a hint is shown instead. Any failures
        // choose their message by whether anything was deleted: zero deleted means the single-item
        // text, otherwise the partial text.
        if (result.NoneSelected)
        {
            await Dialogs!.ShowMessageBoxAsync("Delete", "Select a computer to delete.", "OK");
        }
        else if (result.Failed > 0)
        {
            await Dialogs!.ShowMessageBoxAsync("Delete",
                result.Deleted == 0 ? "Could not delete the selected computer." : "Some computers could not be deleted.",
                "OK");
        }
    }
}
