/*
 * Page code that loads the view model's date when the page initializes and hands save and refresh
 * actions to the view model.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class SystemDatePage : InjectedViewModelComponentBase<SystemDateViewModel>
{
    private DateTime? SystemDate
    {
        get => VM.Date;
        set
        {
            // A null value is ignored, which leaves the stored date unchanged; otherwise any time
            // of day is stripped before storing.
            if (value != null)
            {
                VM.Date = value.Value.Date;
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    private Task Save()
    {
        return VM.SaveAsync();
    }

    private Task Refresh()
    {
        return VM.LoadAsync();
    }
}
