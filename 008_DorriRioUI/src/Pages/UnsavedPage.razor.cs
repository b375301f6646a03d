/*
 * Lists the clock operations that the clock service reports as unsaved, and lets the user post
 * them or go home. On initialization the list is fetched into UnsavedOps, and a null result is
 * replaced with an empty array. HasRows is derived from that list. It both disables the Save
 * button and chooses between a five-column grid and a "No unsaved data." message. Saving posts
 * through the service and then reloads, so the page shows whatever the service still reports as
 * unsaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;
using Calteto.Blazor;
using Dorririo.UI.Components.Grid;

namespace Dorririo.UI.Pages
{
    [Route("/unsaved")]
    public class UnsavedPage : ComponentBase
    {
        [Inject] public required IClockOperationService clockService { get; set; }
        [Inject] public required NavigationManager nav { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await LoadUnsaved();
        }

        /// <summary>
        /// Replacing null with an empty array lets HasRows and the grid's Items work without
        /// separate null handling during rendering.
        /// </summary>
        private async Task LoadUnsaved()
        {
            var loaded = await clockService.LoadUnSaved();
            UnsavedOps = loaded ?? Array.Empty<ClockOperation>();
        }

        /// <summary>
        /// The null check covers renders that happen before LoadUnsaved assigns the list, such as
        /// the one Blazor can perform while the first load is still awaited.
        /// </summary>
        private bool HasRows => UnsavedOps is not null && UnsavedOps.Any();

        public async Task TrySave()
        {
            // Returns without calling the service when nothing is loaded, for example when a null
            // load result became an empty array.
            if (!HasRows) return;

            // Reloading after posting refreshes UnsavedOps from the service rather than clearing
            // it locally, so any operations still unsaved stay listed.
            await clockService.PostOperations();
            await LoadUnsaved();
        }

        public async Task GoHome()
        {
            // With forceLoad false, navigation stays within the running app instead of requesting
            // the page from the server again.
            nav.NavigateTo("/", forceLoad: false);
        }

        /// <summary>
        /// This stays unassigned until the first load finishes. After that it is never null,
        /// because LoadUnsaved substitutes an empty array.
        /// </summary>
        public IEnumerable<ClockOperation> UnsavedOps { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudButton>(2);
                // TrySave is wrapped in an EventCallback bound to this component, so the page
                // re-renders after the save and reload complete, and the grid or empty message
                // updates.
                content.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TrySave));
                content.AddComponentParameter(4, "Class", "clockbutton");
                // Disabled is recomputed on each render, so the button turns off after a save that
                // empties the list.
                content.AddComponentParameter(5, "Disabled", !HasRows);
                content.AddAttribute(6, "ChildContent", (RenderFragment)(label => label.AddContent(7, "Save")));
                content.CloseComponent();
                content.AddMarkupContent(8, "\r\n    ");
                content.OpenComponent<MudButton>(9);
                content.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
                content.AddComponentParameter(11, "Class", "clockbutton");
                content.AddAttribute(12, "ChildContent", (RenderFragment)(label => label.AddContent(13, "Home")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\r\n");
            builder.OpenComponent<MudContainer>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
            {
                if (HasRows)
                {
                    // Items receives the same enumerable that HasRows just checked. The columns
                    // are declared in display order: Name, Date, Action, Code, Job.
                    content.OpenComponent<SylanexDataGrid<ClockOperation>>(17);
                    content.AddComponentParameter(18, "Items", UnsavedOps);
                    content.AddAttribute(19, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<PropertyColumn<ClockOperation, string>>(20);
                        columns.AddComponentParameter(21, "Property", (Expression<Func<ClockOperation, string>>)(o => o.Name));
                        columns.AddComponentParameter(22, "Title", "Name");
                        columns.CloseComponent();
                        columns.AddMarkupContent(23, "\r\n            ");
                        columns.OpenComponent<PropertyColumn<ClockOperation, DateTime>>(24);
                        columns.AddComponentParameter(25, "Property", (Expression<Func<ClockOperation, DateTime>>)(o => o.TimeStamp));
                        columns.AddComponentParameter(26, "Title", "Date");
                        columns.CloseComponent();
                        columns.AddMarkupContent(27, "\r\n            ");
                        columns.OpenComponent<PropertyColumn<ClockOperation, ClockAction>>(28);
                        columns.AddComponentParameter(29, "Property", (Expression<Func<ClockOperation, ClockAction>>)(o => o.Action));
                        columns.AddComponentParameter(30, "Title", "Action");
                        columns.CloseComponent();
                        columns.AddMarkupContent(31, "\r\n            ");
                        columns.OpenComponent<PropertyColumn<ClockOperation, string>>(32);
                        columns.AddComponentParameter(33, "Property", (Expression<Func<ClockOperation, string>>)(o => o.Code));
                        columns.AddComponentParameter(34, "Title", "Code");
                        columns.CloseComponent();
                        columns.AddMarkupContent(35, "\r\n            ");
                        columns.OpenComponent<PropertyColumn<ClockOperation, string>>(36);
                        columns.AddComponentParameter(37, "Property", (Expression<Func<ClockOperation, string>>)(o => o.Job));
                        columns.AddComponentParameter(38, "Title", "Job");
                        columns.CloseComponent();
                    }));
                    content.CloseComponent();
                    // Returning here keeps the empty-state text out of the fragment when the grid
                    // is shown.
                    return;
                }

                content.OpenComponent<MudText>(39);
                content.AddComponentParameter(40, "Class", "pa-4");
                content.AddComponentParameter(41, "Typo", Typo.body2);
                content.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, "No unsaved data.")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
