/*
 * Renders a job's bids as a toolbar above a grid of VM.JobBids, or a loading text until the
 * cascaded job arrives. All state lives in the cascaded JobInfoViewModel. The component subscribes
 * to its OnChange on init, unsubscribes on dispose, and re-renders whenever the event fires. Row
 * selection in the grid writes back into VM.SelectedBid. The toolbar reads that selection and the
 * VM's permission flags to enable its buttons, which call the VM's create and reload methods or
 * open a dialog that turns the selected bid into a job extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents
{
    public class JobBids : ComponentBase, IDisposable
    {
        /// <summary>
        /// SVG markup passed to MudIconButton's Icon parameter; the three icon constants are used
        /// only by the toolbar built in BuildRenderTree.
        /// </summary>
        private const string AddIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";

        private const string PostAddIcon =
            "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M17,19.22H5V7h7V5H5C3.9,5,3,5.9,3,7v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2v-7h-2V19.22z\"/><path d=\"M19,2h-2v3h-3c0.01,0.01,0,2,0,2h3v2.99c0.01,0.01,2,0,2,0V7h3V5h-3V2z\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"9\"/><polygon points=\"7,12 7,14 15,14 15,12 12,12\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"15\"/></g></g>";

        private const string RefreshIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

        /// <summary>
        /// Required and dereferenced without null checks in OnInitialized, Dispose and rendering,
        /// so an ancestor must cascade a JobInfoViewModel before this component initializes.
        /// </summary>
        [CascadingParameter]
        public required JobInfoViewModel VM { get; set; }

        /// <summary>
        /// Null means the job is still loading; BuildRenderTree shows only the loading text until
        /// it is set.
        /// </summary>
        [CascadingParameter]
        public job? Job { get; set; } 

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        protected override void OnInitialized()
        {
            // Paired with the unsubscribe in Dispose; without that pairing the VM would keep a
            // reference to this component and keep calling it after it leaves the page.
            VM.OnChange += OnVMChanged;
        }

        private void OnVMChanged()
        {
            // OnChange may be raised outside the renderer's synchronization context, so the
            // re-render is marshalled through InvokeAsync instead of calling StateHasChanged
            // directly.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            VM.OnChange -= OnVMChanged;
        }

        private async Task CreateBid()
        {
            // Updating the bid list is left to the VM; because the click callback's receiver is
            // this component, it also re-renders after this task completes.
            await VM.CreateBidAsync();
        }

        private async Task CreateJobExtraFromBid()
        {
            // Captures the selection once so the dialog gets the bid selected at click time; the
            // button is already disabled with no selection, and this guard covers a click that
            // races a selection change.
            var bid = VM.SelectedBid;
            if (bid is null) return;
            var parameters = new DialogParameters<MakeBidIntoJobExtraDialog>
            {
                { d => d.VM, VM },
                { d => d.Bid, bid },
            };
            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            };
            // Completes only when the dialog closes, so the click's EventCallback re-renders this
            // component after the dialog is gone.
            var dialog = await DialogService.ShowAsync<MakeBidIntoJobExtraDialog>(
                "Create Job Extra from Bid", parameters, options);
            var result = await dialog.Result;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position across both branches, so the loading
            // text (0 to 3) and the main layout (4 onward) never share numbers during diffing.
            if (Job is null)
            {
                builder.OpenComponent<MudText>(0);
                builder.AddComponentParameter(1, "Typo", Typo.body2);
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(3, "Loading...");
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudStack>(4);
            builder.AddComponentParameter(5, "Class", "pa-2");
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudToolBar>(7);
                stack.AddComponentParameter(8, "Dense", true);
                stack.AddComponentParameter(9, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudIconButton>(10);
                    toolbar.AddComponentParameter(11, "Icon", AddIcon);
                    toolbar.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateBid));
                    toolbar.AddComponentParameter(13, "Disabled", !VM.CanEditBids);
                    toolbar.AddComponentParameter(14, "Title", "Create Bid");
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudIconButton>(16);
                    toolbar.AddComponentParameter(17, "Icon", PostAddIcon);
                    toolbar.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateJobExtraFromBid));
                    // Needs both a selected bid and VM.CanCreate; for example, with a bid selected
                    // but CanCreate false, the button stays disabled.
                    toolbar.AddComponentParameter(19, "Disabled", VM.SelectedBid is null || !VM.CanCreate);
                    toolbar.AddComponentParameter(20, "Title", "Create Job Extra from Bid");
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudIconButton>(22);
                    toolbar.AddComponentParameter(23, "Icon", RefreshIcon);
                    // Bound directly to the VM's reload method; the receiver this makes the
                    // component re-render once the reload task finishes.
                    toolbar.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.LoadJobBidsAsync));
                    toolbar.AddComponentParameter(25, "Title", "Reload Bids");
                    toolbar.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<SylanexDataGrid<bid>>(27);
                stack.AddComponentParameter(28, "Items", VM.JobBids);
                stack.AddComponentParameter(29, "CurrentItem", VM.SelectedBid);
                // Storing the selection in the VM is what enables the job-extra button; the
                // callback targets this component, so it re-renders and the RowClassFunc below is
                // rebuilt with the new selection.
                stack.AddComponentParameter(30, "CurrentItemChanged", EventCallback.Factory.Create<bid>(this, b =>
                {
                    VM.SelectedBid = b;
                }));
                // Built from the selection at render time, so the row highlight follows
                // VM.SelectedBid only after a re-render.
                stack.AddComponentParameter(31, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<bid>(VM.SelectedBid));
                stack.AddComponentParameter(32, "Columns", (RenderFragment)(columns =>
                {
                    // Base sequence numbers step by 10 because AddColumn uses up to base+5 per
                    // column; for example, the Bid # column uses 40, 41, 42 and 44, leaving 43 and
                    // 45 unused.
                    AddColumn<bid, string>(columns, 40, b => b.number, "Bid #", headerClass: "dark-mud-table-header");
                    AddColumn<bid, string>(columns, 50, b => b.altnumber, "Alt #");
                    AddColumn<bid, string>(columns, 60, b => b.name, "Name");
                    AddColumn<bid, DateTime>(columns, 70, b => b.date, "Bid Date", format: "g");
                    AddColumn<bid, DateTime>(columns, 80, b => b.JobWalkDate, "Job Walk", format: "g");
                    AddColumn<bid, BidStatus>(columns, 90, b => b.Status, "Status");
                    AddColumn<bid, decimal>(columns, 100, b => b.DisplayPrice, "Price", format: "C");
                    AddColumn<bid, string>(columns, 110, b => b.StatusNote, "Notes", headerClass: "sylanex-col-wrap", cellClass: "sylanex-col-wrap");
                    AddColumn<bid, double>(columns, 120, b => b.Confidence, "Confidence");
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Gives each parameter a fixed offset from the base, so an omitted optional parameter
        /// leaves a gap instead of shifting later sequence numbers, which keeps diffing stable
        /// between renders; callers must space bases at least 6 apart.
        /// </summary>
        private static void AddColumn<TItem, TProperty>(RenderTreeBuilder builder, int sequence,
            Expression<Func<TItem, TProperty>> property, string title,
            string? format = null, string? headerClass = null, string? cellClass = null)
        {
            builder.OpenComponent<PropertyColumn<TItem, TProperty>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Property", property);
            builder.AddComponentParameter(sequence + 2, "Title", title);
            if (format is not null)
                builder.AddComponentParameter(sequence + 3, "Format", format);
            if (headerClass is not null)
                builder.AddComponentParameter(sequence + 4, "HeaderClass", headerClass);
            if (cellClass is not null)
                builder.AddComponentParameter(sequence + 5, "CellClass", cellClass);
            builder.CloseComponent();
        }
    }
}
