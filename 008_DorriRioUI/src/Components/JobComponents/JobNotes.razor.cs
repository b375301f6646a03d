/*
 * Notes view that re-renders through the renderer's context whenever the cascaded job view model
 * raises its change event, and unsubscribes when disposed.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents;

public partial class JobNotes : ComponentBase, IDisposable
{
    [CascadingParameter]
    public required JobInfoViewModel VM { get; set; }

    protected override void OnInitialized()
    {
        VM.OnChange += OnVMChanged;
    }

    private void OnVMChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        VM.OnChange -= OnVMChanged;
    }
}
