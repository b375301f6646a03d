/*
 * Shows a job's price records in a grid, with a toolbar button that creates a price and a popover
 * that edits the selected one. Which price is selected and whether the popover is open are both
 * kept in VM.TabState, not in the component. SelectedPrice re-finds the record in VM.Prices on
 * every read, so it stays consistent however the id was set. OpenItem sets the id and opens the
 * popover, and ClosePopover, run by the overlay when it auto-closes, clears both. While Job is
 * null only a loading text renders, but the style block is emitted in both cases.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Dorririo.ViewModels.Abstractions;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.Components.JobComponents
{
    public class JobPrices : ComponentBase
    {
        /// <summary>
        /// Icon strings are raw SVG inner markup handed to MudIconButton's Icon parameter, so each
        /// carries its own paths, and here a group with transform and fill.
        /// </summary>
        private const string NewPriceIcon =
            "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";

        private const string OpenItemIcon =
            "<path d=\"M11 21h-1l1-7H7.5c-.58 0-.57-.32-.38-.66.19-.34.05-.08.07-.12C8.48 10.94 10.42 7.54 13 3h1l-1 7h3.5c.49 0 .56.33.47.51l-.07.15C12.96 17.55 11 21 11 21z\"/>";

        private const string EditBidIcon =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

        /// <summary>
        /// Emitted as raw markup on every render; the popover rule overrides MudBlazor's own
        /// positioning so the editor is centered horizontally and pinned 12rem from the top.
        /// </summary>
        private const string Styles =
            "<style>\r\n    .job-prices-popover {\r\n        left: 0 !important;\r\n        right: 0 !important;\r\n        top: 12rem !important;\r\n        width: fit-content;\r\n        margin-left: auto !important;\r\n        margin-right: auto !important;\r\n        transform: none !important;\r\n    }\r\n\r\n    /* Bid # column: keep the bid number text visible, but only reveal the\r\n           edit-icon button when the user hovers over the row. */\r\n    .bid-number-column .mud-icon-button {\r\n        opacity: 0;\r\n        transition: opacity 0.2s ease;\r\n    }\r\n\r\n    .mud-table-row:hover .bid-number-column .mud-icon-button {\r\n        opacity: 1;\r\n    }\r\n</style>";

        /// <summary>
        /// Only checked for null to choose between the loading text and the full view; its contents
        /// are not read here.
        /// </summary>
        [CascadingParameter]
        public job? Job { get; set; }

        /// <summary>
        /// Not used by this component beyond being passed through to JobPriceEditor.
        /// </summary>
        [CascadingParameter]
        public required IRepository Repository { get; set; }

        [CascadingParameter]
        public required JobInfoViewModel VM { get; set; }

        /// <summary>
        /// Used only by OpenBid; the null-conditional call there makes a missing service a no-op.
        /// </summary>
        [Inject]
        private INavigationService? Nav { get; set; }

        [Inject]
        private IDialogService? DialogService { get; set; }

        /// <summary>
        /// Resolved by id on each read rather than cached, so it yields null when no id is set,
        /// when VM.Prices is null, or when no record has that id, e.g. after the list is replaced
        /// by one without it.
        /// </summary>
        private jobExtra? SelectedPrice
        {
            get
            {
                var id = VM.TabState.SelectedPriceId;
                if (id == null) return null;
                return VM.Prices?.FirstOrDefault(p => p.Id == id);
            }
        }

        /// <summary>
        /// The id is set before the open flag so the popover content can find the record when it
        /// next renders.
        /// </summary>
        private void OpenItem(jobExtra item)
        {
            VM.TabState.SelectedPriceId = item.Id;
            VM.TabState.IsPricePopoverOpen = true;
        }

        /// <summary>
        /// Opens the create dialog with the shared view model and waits for it to close; on success
        /// the new record becomes the selected price, but the popover stays as it was.
        /// </summary>
        private async Task NewJobExtra()
        {
            var parameters = new DialogParameters<CreateJobExtraDialog>
            {
                { d => d.VM, VM }
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };

            var dialog = await DialogService!.ShowAsync<CreateJobExtraDialog>(
                "New Job Price", parameters, options);

            var result = await dialog.Result;
            // A null result, a cancel, or data that is not a jobExtra leaves the selection
            // unchanged.
            if (result != null && !result.Canceled && result.Data is jobExtra created)
            {
                VM.TabState.SelectedPriceId = created.Id;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Returns a completed task so it fits the async EventCallback shape; blank bid numbers do
        /// nothing, matching the button's Disabled state.
        /// </summary>
        private Task OpenBid(jobExtra item)
        {
            if (item.BidNo.IsEmpty()) return Task.CompletedTask;
            // Escaping keeps the bid number as one path segment, e.g. "B/12" becomes "/bid/B%2F12"
            // instead of adding a segment.
            Nav?.OpenInNewTab($"/bid/{Uri.EscapeDataString(item.BidNo!)}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing the id too means a later open must go through OpenItem to choose a record
        /// again.
        /// </summary>
        private void ClosePopover()
        {
            VM.TabState.IsPricePopoverOpen = false;
            VM.TabState.SelectedPriceId = null;
        }

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor uses to diff renders, so each must stay
        /// unique and unchanged for its position within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Job == null)
            {
                builder.OpenComponent<MudText>(0);
                builder.AddComponentParameter(1, "Typo", Typo.body2);
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Loading job...")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudContainer>(3);
                builder.AddComponentParameter(4, "Class", "cwidth100");
                builder.AddComponentParameter(5, "MaxWidth", MaxWidth.Large);
                builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildContainerContent);
                builder.CloseComponent();

                // Popover and overlay both follow IsPricePopoverOpen, so they open and close
                // together from the same state.
                builder.OpenComponent<MudPopover>(7);
                builder.AddComponentParameter(8, "Open", VM.TabState.IsPricePopoverOpen);
                builder.AddComponentParameter(9, "Fixed", true);
                builder.AddComponentParameter(10, "Class", "job-prices-popover");
                builder.AddComponentParameter(11, "AnchorOrigin", Origin.TopCenter);
                builder.AddComponentParameter(12, "TransformOrigin", Origin.TopCenter);
                builder.AddComponentParameter(13, "ChildContent", (RenderFragment)BuildPopoverContent);
                builder.CloseComponent();

                builder.OpenComponent<MudOverlay>(14);
                builder.AddComponentParameter(15, "DarkBackground", true);
                builder.AddComponentParameter(16, "Class", "mud-skip-overlay-section");
                // AutoClose closes the overlay when it is clicked, and OnClosed then runs
                // ClosePopover, so clicking outside the editor closes it and drops the selection.
                builder.AddComponentParameter(17, "AutoClose", true);
                builder.AddComponentParameter(18, "OnClosed", EventCallback.Factory.Create(this, ClosePopover));
                builder.AddComponentParameter(19, "Visible", VM.TabState.IsPricePopoverOpen);
                builder.CloseComponent();
            }

            // Placed after the if/else so the styles render in both the loading and the loaded
            // state.
            builder.AddMarkupContent(20, Styles);
        }

        /// <summary>
        /// Renders a toolbar above the grid; the grid's Items come straight from VM.Prices on each
        /// render.
        /// </summary>
        private void BuildContainerContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudToolBar>(0);
            builder.AddComponentParameter(1, "Style", "background-color: dimgray; color: white;");
            builder.AddComponentParameter(2, "Dense", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudIconButton>(0);
                toolbar.AddComponentParameter(1, "Icon", NewPriceIcon);
                toolbar.AddComponentParameter(2, "Color", Color.Dark);
                // The MouseEventArgs overload wraps the parameterless NewJobExtra; the click data
                // is ignored.
                toolbar.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewJobExtra));
                toolbar.AddComponentParameter(4, "Title", "New Job Price");
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<SylanexDataGrid<jobExtra>>(4);
            builder.AddComponentParameter(5, "Items", VM.Prices);
            builder.AddComponentParameter(6, "Columns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

        /// <summary>
        /// Declares the grid columns in display order; template columns build their cells per row
        /// from the CellContext.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TemplateColumn<jobExtra>>(0);
            builder.AddComponentParameter(1, "Title", "");
            builder.AddComponentParameter(2, "CellClass", "actions-column");
            // The outer lambda gets each row's context, so the click closure captures that row's
            // item and opens it.
            builder.AddComponentParameter(3, "CellTemplate", (RenderFragment<CellContext<jobExtra>>)(context => cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", OpenItemIcon);
                cell.AddComponentParameter(2, "Color", Color.Primary);
                cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenItem(context.Item)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<jobExtra, string>>(4);
            builder.AddComponentParameter(5, "Property", (Expression<Func<jobExtra, string>>)(ex => ex.Number));
            builder.AddComponentParameter(6, "Title", "Number");
            builder.AddComponentParameter(7, "CellTemplate", (RenderFragment<CellContext<jobExtra>>)(context => cell =>
            {
                cell.OpenComponent<MudText>(0);
                cell.AddComponentParameter(1, "Typo", Typo.h6);
                cell.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, context.Item.Number)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<jobExtra, string>>(8);
            builder.AddComponentParameter(9, "Property", (Expression<Func<jobExtra, string>>)(ex => ex.Scope));
            builder.AddComponentParameter(10, "Title", "Scope");
            builder.AddComponentParameter(11, "HeaderClass", "sylanex-col-wrap");
            builder.AddComponentParameter(12, "CellClass", "sylanex-col-wrap");
            builder.CloseComponent();

            // "C" formats as currency in the current culture.
            builder.OpenComponent<PropertyColumn<jobExtra, decimal>>(13);
            builder.AddComponentParameter(14, "Property", (Expression<Func<jobExtra, decimal>>)(ex => ex.Price));
            builder.AddComponentParameter(15, "Format", "C");
            builder.AddComponentParameter(16, "Title", "Price");
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<jobExtra, decimal>>(17);
            builder.AddComponentParameter(18, "Property", (Expression<Func<jobExtra, decimal>>)(ex => ex.FobPrice));
            builder.AddComponentParameter(19, "Format", "C");
            builder.AddComponentParameter(20, "Title", "FOB Price");
            builder.CloseComponent();

            // "d" shows the short date pattern, dropping the time.
            builder.OpenComponent<PropertyColumn<jobExtra, DateTime>>(21);
            builder.AddComponentParameter(22, "Property", (Expression<Func<jobExtra, DateTime>>)(ex => ex.DateCreated));
            builder.AddComponentParameter(23, "Format", "d");
            builder.AddComponentParameter(24, "Title", "Date");
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<jobExtra, string>>(25);
            builder.AddComponentParameter(26, "Property", (Expression<Func<jobExtra, string>>)(ex => ex.JobType));
            builder.AddComponentParameter(27, "Title", "Job Type");
            builder.AddComponentParameter(28, "Filterable", false);
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<jobExtra>>(29);
            builder.AddComponentParameter(30, "Title", "Bid #");
            builder.AddComponentParameter(31, "CellClass", "bid-number-column");
            builder.AddComponentParameter(32, "CellTemplate", (RenderFragment<CellContext<jobExtra>>)(context => cell =>
            {
                cell.OpenComponent<MudStack>(0);
                cell.AddComponentParameter(1, "Row", true);
                cell.AddComponentParameter(2, "Spacing", 0);
                cell.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudText>(0);
                    stack.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, context.Item.BidNo)));
                    stack.CloseComponent();

                    stack.OpenComponent<MudIconButton>(2);
                    stack.AddComponentParameter(3, "Icon", EditBidIcon);
                    stack.AddComponentParameter(4, "Size", Size.Small);
                    // Disabled for blank bid numbers, the same test OpenBid uses, so the button
                    // and the handler agree.
                    stack.AddComponentParameter(5, "Disabled", context.Item.BidNo.IsEmpty());
                    stack.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBid(context.Item)));
                    stack.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<jobExtra>>(33);
            builder.AddComponentParameter(34, "Title", "Accepted");
            // A TemplateColumn has no Property to sort by, so SortBy supplies the boxed Accepted
            // value.
            builder.AddComponentParameter(35, "SortBy", (Func<jobExtra, object>)(ex => ex.Accepted));
            builder.AddComponentParameter(36, "Filterable", false);
            builder.AddComponentParameter(37, "CellTemplate", (RenderFragment<CellContext<jobExtra>>)(context => cell =>
            {
                cell.OpenComponent<SylanexCheckCell>(0);
                cell.AddComponentParameter(1, "Value", context.Item.Accepted);
                cell.AddComponentParameter(2, "Label", "Accepted");
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<jobExtra, decimal>>(38);
            builder.AddComponentParameter(39, "Property", (Expression<Func<jobExtra, decimal>>)(p => p.SOVDifference));
            builder.AddComponentParameter(40, "Title", "SOV Diff");
            // "C2" fixes currency at two decimal places.
            builder.AddComponentParameter(41, "Format", "C2");
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders nothing when SelectedPrice is null, so an open popover whose id no longer
        /// matches a record is empty.
        /// </summary>
        private void BuildPopoverContent(RenderTreeBuilder builder)
        {
            if (SelectedPrice != null)
            {
                builder.OpenComponent<JobPriceEditor>(0);
                builder.AddComponentParameter(1, "Price", SelectedPrice);
                builder.AddComponentParameter(2, "Repository", Repository);
                builder.AddComponentParameter(3, "VM", VM);
                builder.CloseComponent();
            }
        }
    }
}
