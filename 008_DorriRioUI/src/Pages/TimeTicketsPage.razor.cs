/*
 * Renders the authorized /payroll/tickets page as a TimeTicketWeekEditor and passes it the
 * injected TimeTicketsViewModel and an optional session. The session is attached to the view model
 * when the page initializes and again on every parameter update. The model is loaded once if it
 * reports that it has not loaded yet.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Components;
using Dorririo.UI.Components.PayrollComponents;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    [Authorize]
    [Route("/payroll/tickets")]
    public class TimeTicketsPage
    : InjectedViewModelComponentBase<TimeTicketsViewModel>
    {
        /// <summary>
        /// Optional session the view model is attached to.
        /// </summary>
        [Parameter] public ITimeTicketsSession? Session { get; set; }

        // ------------------------------
        // Lifecycle
        // ------------------------------
        
        protected override void OnParametersSet()
        {
            // Blazor calls this after initialization finishes on the first parameter set, so on
            // the first render Attach is reached both here and in OnInitializedAsync.
            base.OnParametersSet();

            // If a session instance is provided after initialization, push it into VM.
            if (VM is not null)
            {
                Session?.Attach(VM);
          }
        }

        protected override async Task OnInitializedAsync()
        {
            if (VM is not null)
            {
                Session?.Attach(VM);
            }

            // Load once VM is available.
            if (!VM.HasLoaded)
            {
                await VM.LoadAsync();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so the renderer can diff the editor from one
            // render to the next.
            builder.OpenComponent<TimeTicketWeekEditor>(0);
            builder.AddComponentParameter(1, "Model", VM);
            builder.AddComponentParameter(2, "Session", Session);
            builder.CloseComponent();
        }
    }
}
