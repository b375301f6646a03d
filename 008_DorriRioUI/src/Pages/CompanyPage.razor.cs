/*
 * Loads company data into the injected CompanyViewModel only when AdminAccess allows the active
 * user, and passes the page's save and refresh actions straight to the view model.
 */
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class CompanyPage : InjectedViewModelComponentBase<CompanyViewModel>
{
    [Inject] public ActiveData? Active { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // A missing Active service passes a null user to the check, and a refused user leaves the
        // view model unloaded.
        if (!AdminAccess.IsAllowed(Active?.AuthenticatedUser))
        {
            return;
        }

        await VM.LoadAsync();
    }

    private Task Save() => VM.SaveAsync();
    private Task Refresh() => VM.LoadAsync();
}
