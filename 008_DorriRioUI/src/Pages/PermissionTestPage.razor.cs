/*
 * Code-behind for a page at /admin/permission-test that requires authorization and passes its
 * apply action to the injected view model, awaiting the result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;


namespace Dorririo.UI.Pages;

[Authorize]
[Route("/admin/permission-test")]
public partial class PermissionTestPage : InjectedViewModelComponentBase<PermissionTestViewModel>
{
    PermissionTestViewModel ViewModel => VM;

    async Task ApplyAsync()
    {
        await ViewModel.ApplyAsync();
    }
}
