/*
 * Shows an admin-only database maintenance screen whose state and work all live in the supplied
 * DatabaseMaintenanceViewModel. On first initialization the page loads the view model only when
 * AdminAccess allows the user held in Active. Rendering passes the view model down as a fixed
 * cascading value and places a toolbar (refresh, clear log, busy spinner) and a content panel
 * inside an AdminOnly component. The content panel groups the view model's actions by category
 * into rows of buttons, then shows a progress bar and a read-only console. Every button calls the
 * matching view model method, and each is disabled while IsBusy is true.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    [Authorize]
    [Route("/admin/database")]
    public class DatabaseMaintenancePage : InjectedViewModelComponentBase<DatabaseMaintenanceViewModel>
    {
        [Inject]
        public Cards.Services.ActiveData Active { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // A user who is not allowed gets no load call at all, so the view model keeps its
            // initial state; the page still renders, with everything below nested inside
            // AdminOnly.
            if (!AdminAccess.IsAllowed(Active.AuthenticatedUser))
                return;
            await VM.LoadAsync();
        }

        private Task Refresh() => VM.LoadAsync();
        private Task ClearLog() => VM.ClearLogAsync();
        private Task RunAction(DatabaseMaintenanceViewModel.MaintenanceAction action) => VM.RunActionAsync(action);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per source position so the renderer can match
            // elements between renders; nested fragments keep counting upward within this method.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Database Maintenance")));
            builder.CloseComponent();

            // IsFixed means descendants get the view model once and are not re-notified through
            // the cascade; this holds because the VM reference itself is not replaced here.
            builder.OpenComponent<CascadingValue<DatabaseMaintenanceViewModel>>(3);
            builder.AddAttribute(4, "Value", VM);
            builder.AddAttribute(5, "IsFixed", true);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(cascade =>
            {
                cascade.OpenComponent<AdminOnly>(7);
                cascade.AddAttribute(8, "ChildContent", (RenderFragment)(admin =>
                {
                    admin.OpenComponent<MudToolBar>(9);
                    admin.AddAttribute(10, "Dense", true);
                    admin.AddAttribute(11, "Style", "background-color: var(--mud-palette-surface);");
                    admin.AddAttribute(12, "ChildContent", (RenderFragment)BuildToolBar);
                    admin.CloseComponent();

                    admin.OpenComponent<MudPaper>(13);
                    admin.AddAttribute(14, "Class", "pa-4 ma-2");
                    admin.AddAttribute(15, "ChildContent", (RenderFragment)BuildContent);
                    admin.CloseComponent();
                }));
                cascade.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder toolbar)
        {
            toolbar.OpenComponent<MudIconButton>(0);
            toolbar.AddAttribute(1, "Icon", Icons.Material.Filled.Refresh);
            // Passing this as the receiver makes Blazor re-render the page when the returned task
            // completes, which is how the new IsBusy, log and progress values reach the screen.
            toolbar.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
            toolbar.AddAttribute(3, "Title", "Refresh");
            toolbar.AddAttribute(4, "Disabled", VM.IsBusy);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudIconButton>(5);
            toolbar.AddAttribute(6, "Icon", Icons.Material.Filled.ClearAll);
            toolbar.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearLog));
            toolbar.AddAttribute(8, "Title", "Clear log");
            toolbar.AddAttribute(9, "Disabled", VM.IsBusy);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(10);
            toolbar.CloseComponent();

            // The spinner exists only in renders made while IsBusy is true; it disappears on the
            // re-render that follows the finished call.
            if (VM.IsBusy)
            {
                toolbar.OpenComponent<MudProgressCircular>(11);
                toolbar.AddAttribute(12, "Indeterminate", true);
                toolbar.AddAttribute(13, "Size", Size.Small);
                toolbar.AddAttribute(14, "Class", "mr-2");
                toolbar.CloseComponent();
            }
        }

        private void BuildContent(RenderTreeBuilder paper)
        {
            paper.OpenComponent<MudText>(0);
            paper.AddAttribute(1, "Typo", Typo.h6);
            paper.AddAttribute(2, "Class", "mb-3");
            paper.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, VM.Title)));
            paper.CloseComponent();

            paper.OpenComponent<MudText>(5);
            paper.AddAttribute(6, "Typo", Typo.subtitle2);
            paper.AddAttribute(7, "Class", "mb-2");
            paper.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Actions")));
            paper.CloseComponent();

            // GroupBy keeps keys in order of first appearance and items in their original order,
            // e.g. actions in categories Backup, Index, Backup give a Backup heading with the
            // first and third actions, then an Index heading.
            foreach (var group in VM.Actions.GroupBy(a => a.Category))
            {
                paper.OpenComponent<MudText>(10);
                paper.AddAttribute(11, "Typo", Typo.caption);
                paper.AddAttribute(12, "Class", "mud-text-secondary mt-2 mb-1");
                paper.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, group.Key)));
                paper.CloseComponent();

                // The same sequence numbers are reused on each loop pass; this is allowed because
                // every pass comes from the same source position.
                paper.OpenComponent<MudStack>(15);
                paper.AddAttribute(16, "Row", true);
                paper.AddAttribute(17, "Wrap", (Wrap?)Wrap.Wrap);
                paper.AddAttribute(18, "Spacing", 1);
                paper.AddAttribute(19, "Class", "mb-2");
                paper.AddAttribute(20, "ChildContent", (RenderFragment)(stack =>
                {
                    foreach (var action in group)
                    {
                        stack.OpenComponent<MudButton>(21);
                        stack.AddAttribute(22, "Variant", Variant.Outlined);
                        stack.AddAttribute(23, "Size", Size.Small);
                        stack.AddAttribute(24, "Disabled", VM.IsBusy);
                        // The lambda captures the foreach variable, which C# creates anew on each
                        // iteration, so each button runs its own action rather than the last one.
                        stack.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAction(action)));
                        stack.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, action.Title)));
                        stack.CloseComponent();
                    }
                }));
                paper.CloseComponent();
            }

            paper.OpenComponent<MudProgressLinear>(28);
            paper.AddAttribute(29, "Class", "mt-4 mb-2");
            paper.AddAttribute(30, "Value", (double)VM.TaskProgress);
            paper.AddAttribute(31, "Min", (double)VM.TaskMinimum);
            // A non-positive maximum is replaced by 100 so the bar keeps a usable range, e.g.
            // TaskMaximum 0 with progress 0 and minimum 0 draws an empty bar on a 0..100 scale.
            paper.AddAttribute(32, "Max", (double)(VM.TaskMaximum <= 0 ? 100 : VM.TaskMaximum));
            paper.AddAttribute(33, "Color", Color.Primary);
            paper.CloseComponent();

            paper.OpenComponent<MudText>(34);
            paper.AddAttribute(35, "Typo", Typo.subtitle2);
            paper.AddAttribute(36, "Class", "mb-1");
            paper.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, "Console")));
            paper.CloseComponent();

            paper.OpenComponent<MudTextField<string>>(39);
            // No ValueChanged handler is bound, so the field only mirrors ConsoleLog and is
            // refreshed from it on every render.
            paper.AddAttribute(40, "Value", VM.ConsoleLog);
            paper.AddAttribute(41, "ReadOnly", true);
            paper.AddAttribute(42, "Lines", 16);
            paper.AddAttribute(43, "Variant", Variant.Outlined);
            paper.AddAttribute(44, "Class", "mud-width-full");
            paper.AddAttribute(45, "Style", "font-family: ui-monospace, monospace;");
            paper.CloseComponent();
        }
    }
}
