/*
 * Binds the customer editor view model to an optional session passed in as a parameter, then loads
 * the view model when the page first initializes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class CustomersPage : InjectedViewModelComponentBase<CustomerEditorViewModel>
{
    [Parameter] public IProspectEditorSession? Session { get; set; }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        AttachSession();
    }

    protected override async Task OnInitializedAsync()
    {
        // Blazor runs initialization before the first parameter pass, so attaching here links the
        // session before loading starts. OnParametersSet attaches again after each later parameter
        // update.
        AttachSession();
        await VM.LoadAsync();
    }

    private void AttachSession()
    {
        // The view model can still be null here.
        if (VM is null) return;
        Session?.Attach(VM);
    }
}
