/*
 * Hosts a DocumentTasksHost for the view model's current bid and its repository. It re-renders
 * whenever the cascaded BidsViewModel raises OnChange, so a newly selected bid reaches the host.
 * The subscription made in OnInitialized is removed in Dispose.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Components.BidComponents
{
    public class BidTasks : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required BidsViewModel VM { get; set; }

        protected override void OnInitialized()
        {
            VM.OnChange += OnChanged;
        }

        private void OnChanged() => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            VM.OnChange -= OnChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DocumentTasksHost>(0);
            builder.AddAttribute(1, "Document", VM.CurrentBid);
            builder.AddAttribute(2, "Repository", VM.Repository);
            builder.CloseComponent();
        }
    }
}
