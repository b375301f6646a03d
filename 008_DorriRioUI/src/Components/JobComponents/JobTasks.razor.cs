/*
 * Hosts the shared document task view for the job held by the cascading JobInfoViewModel, with
 * saving hidden, and re-renders whenever the view model raises OnChange.
 */
using Calteto.Repository;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Cards.Documents;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents;

public class JobTasks : ComponentBase, IDisposable {
    [CascadingParameter]
    public required JobInfoViewModel VM { get; set; }

    protected override void OnInitialized() {
        VM.OnChange += OnChanged;
    }
    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's synchronization context, whichever
    /// thread raised OnChange.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);
    /// <summary>
    /// Removes the handler added in OnInitialized.
    /// </summary>
    public void Dispose() => VM.OnChange -= OnChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DocumentTasksHost>(0);
        builder.AddComponentParameter(1, "Document", VM.Job);
        builder.AddComponentParameter(2, "Repository", VM.Repository);
        builder.AddComponentParameter(3, "ShowSave", false);
        builder.CloseComponent();
    }
}
