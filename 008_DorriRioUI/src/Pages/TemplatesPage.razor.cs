/*
 * Page code that loads the templates view model when the page initializes and hands save and
 * refresh actions to it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class TemplatesPage : InjectedViewModelComponentBase<TemplatesViewModel>
{
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    private Task Save()
    {
        return VM.SaveAsync();
    }

    /// <summary>
    /// Refresh uses the same load call as initialization.
    /// </summary>
    private Task Refresh()
    {
        return VM.LoadAsync();
    }
}
