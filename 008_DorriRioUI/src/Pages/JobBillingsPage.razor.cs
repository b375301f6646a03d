/*
 * Renders an authorized, routed Blazor page that lays out its MudBlazor toolbar, tabs and grids by
 * hand with RenderTreeBuilder. The injected view model (VM) owns the billing rows, the AR aging
 * rows, busy state, totals, loading and saving. The page gives VM a hook, CommitOpenCellAsync,
 * that commits whichever Note cell is still being edited, and removes that hook on Dispose. One
 * SylanexOpenEdits instance is cascaded to the billings grid, and Save and Refresh commit through
 * that same instance before calling into VM. A set keyed by reference records which rows show
 * their full description, and Refresh empties it before reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    /// <summary>
    /// Billings Manager. The billings grid edits notes in place; any cell edit still open
    /// is committed before Save or Refresh touches the rows. A second tab lists AR aging.
    /// </summary>
    [Authorize]
    [Route("/jobs/billings")]
    public class JobBillingsPage : InjectedViewModelComponentBase<JobBillingsManagerViewModel>
    {
        /// <summary>
        /// Created once per page and shared three ways: cascaded to the billings grid, used by Save
        /// and Refresh, and reached by VM through CommitOpenCellAsync. All open-edit commits
        /// therefore go through one object.
        /// </summary>
        private readonly SylanexOpenEdits _openEdits = new SylanexOpenEdits();
        /// <summary>
        /// Presence in the set means the row's description is expanded. ReferenceEqualityComparer
        /// keys the set by instance, so two rows that compare equal by value still toggle
        /// independently. Refresh clears the set, so every description starts collapsed after a
        /// reload.
        /// </summary>
        private readonly HashSet<jobBilling> _expanded = new HashSet<jobBilling>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Optional. When it is null, AttachSession only registers the commit hook and skips
        /// Session.Attach.
        /// </summary>
        [Parameter]
        public IJobBillingsSession Session { get; set; }

        /// <summary>
        /// Runs after every parameter update, after base, so a Session supplied or replaced by the
        /// parent is attached to VM again.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            AttachSession();
        }

        /// <summary>
        /// Blazor calls OnInitializedAsync before the first OnParametersSet and does not call
        /// OnParametersSet until this task completes. Attaching here puts the commit hook and
        /// Session in place before LoadAsync runs, not only after it finishes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            AttachSession();
            await VM.LoadAsync();
        }

        /// <summary>
        /// Does nothing while VM is null. Otherwise it registers the commit hook, then attaches
        /// Session if one was supplied.
        /// </summary>
        private void AttachSession()
        {
            if (VM == null) return;
            VM.AttachEditCommit(CommitOpenCellAsync);
            Session?.Attach(VM);
        }

        /// <summary>
        /// Handed to VM as its way to ask the page to commit an open Note edit. The outcome
        /// defaults to Committed, so once the page is disposed VM sees success and nothing is
        /// committed. InvokeAsync runs the commit on the component's dispatcher even when VM calls
        /// from elsewhere. The lambda writes outcome before the awaited InvokeAsync returns it.
        /// </summary>
        private async Task<FocusedCommitOutcome> CommitOpenCellAsync()
        {
            var outcome = FocusedCommitOutcome.Committed;
            if (!IsDisposed)
                await InvokeAsync(async () => { outcome = await _openEdits.CommitAsync(); });
            return outcome;
        }

        /// <summary>
        /// Passing null detaches the hook so VM stops calling into this page. The IsDisposed check
        /// in CommitOpenCellAsync covers any call that reaches the page after this point.
        /// </summary>
        public override void Dispose()
        {
            VM?.AttachEditCommit(null);
            base.Dispose();
        }

        /// <summary>
        /// Save button handler. Only a Failed commit outcome stops it; any other outcome goes on to
        /// VM.SaveAsync.
        /// </summary>
        private async Task Save()
        {
            // Commit first: a Note cell still in edit mode keeps its text in the editor's own
            // field (blur alone isn't guaranteed to run before this handler reads Selected).
            if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
            await VM.SaveAsync();
        }

        private async Task Refresh()
        {
            // Same reasoning as Save — a focused Note cell must commit, or its text is lost
            // the moment LoadAsync rebuilds Billings underneath it.
            if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
            // The expanded set is cleared after the commit succeeds and before the reload, so a
            // failed commit leaves both the rows and their expanded state as they were.
            _expanded.Clear();
            await VM.LoadAsync();
        }

        /// <summary>Flips the description cell between one line and its full invoice text.</summary>
        private void ToggleDescription(jobBilling billing)
        {
            // Remove returns false when the row is absent, so one statement toggles. The first
            // click adds the row, the second removes it. The EventCallback that calls this
            // re-renders the page, which swaps the icon and text.
            if (!_expanded.Remove(billing)) _expanded.Add(billing);
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the diff can match frames between renders.
        /// RenderToolbar emits 10–28 into the same ChildContent fragment between 6 and 30, so new
        /// frames need numbers that keep that order and do not collide.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Billings Manager")));
            builder.CloseComponent();

            // IsFixed makes descendants receive this VM reference without change tracking. They
            // pick up VM state changes only when they re-render themselves.
            builder.OpenComponent<CascadingValue<JobBillingsManagerViewModel>>(3);
            builder.AddComponentParameter(4, "Value", VM);
            builder.AddComponentParameter(5, "IsFixed", true);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                RenderToolbar(content);

                content.OpenComponent<MudPaper>(30);
                content.AddComponentParameter(31, "Class", "pa-4 ma-2");
                content.AddAttribute(32, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudText>(33);
                    paper.AddComponentParameter(34, "Typo", Typo.h6);
                    paper.AddComponentParameter(35, "Class", "mb-1");
                    paper.AddAttribute(36, "ChildContent", (RenderFragment)(heading => heading.AddContent(37, "Billings Manager")));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(38);
                    paper.AddComponentParameter(39, "Typo", Typo.body2);
                    paper.AddComponentParameter(40, "Class", "mud-text-secondary mb-3");
                    paper.AddComponentParameter(41, "data-testid", "billing-search-scope");
                    // Read again on every render, so the scope line follows whatever VM reports
                    // after a load.
                    paper.AddAttribute(42, "ChildContent", (RenderFragment)(scope => scope.AddContent(43, VM.SearchScopeText)));
                    paper.CloseComponent();

                    paper.OpenComponent<MudTabs>(44);
                    paper.AddComponentParameter(45, "Rounded", true);
                    paper.AddComponentParameter(46, "Border", true);
                    paper.AddComponentParameter(47, "Class", "mb-4");
                    paper.AddAttribute(48, "ChildContent", (RenderFragment)(tabs =>
                    {
                        tabs.OpenComponent<MudTabPanel>(49);
                        tabs.AddComponentParameter(50, "Text", "Billings");
                        tabs.AddAttribute(51, "ChildContent", (RenderFragment)(panel =>
                        {
                            // Cascades the shared open-edit tracker to this grid's cells only. The
                            // AR aging grid gets no such cascade.
                            panel.OpenComponent<CascadingValue<SylanexOpenEdits>>(52);
                            panel.AddComponentParameter(53, "Value", _openEdits);
                            panel.AddComponentParameter(54, "IsFixed", true);
                            panel.AddAttribute(55, "ChildContent", (RenderFragment)(edits =>
                            {
                                edits.OpenComponent<SylanexDataGrid<jobBilling>>(56);
                                edits.AddComponentParameter(57, "Items", VM.Billings);
                                // While VM is busy (saving or loading), cells cannot enter edit
                                // mode. The same flag disables the toolbar buttons.
                                edits.AddComponentParameter(58, "CanEdit", !VM.IsBusy);
                                edits.AddComponentParameter(59, "CurrentItem", VM.SelectedBilling);
                                // Selection round-trip: the grid reports a new current row,
                                // VM.SelectedBilling stores it, and the next render passes it back
                                // as CurrentItem.
                                edits.AddComponentParameter(60, "CurrentItemChanged",
                                    EventCallback.Factory.Create<jobBilling>(this, b => VM.SelectedBilling = b));
                                // Rebuilt on each render from the current VM.SelectedBilling, so
                                // the row highlight moves with the selection.
                                edits.AddComponentParameter(61, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<jobBilling>(VM.SelectedBilling));
                                edits.AddComponentParameter(62, "Height", "calc(100vh - 270px)");
                                edits.AddAttribute(63, "Columns", (RenderFragment)RenderBillingColumns);
                                edits.CloseComponent();
                            }));
                            panel.CloseComponent();
                        }));
                        tabs.CloseComponent();

                        tabs.OpenComponent<MudTabPanel>(64);
                        tabs.AddComponentParameter(65, "Text", "AR Aging");
                        tabs.AddAttribute(66, "ChildContent", (RenderFragment)(panel =>
                        {
                            // A read-only grid. It sets no CanEdit, selection or columns with
                            // editors, only the aging rows and currency columns.
                            panel.OpenComponent<SylanexDataGrid<QuickbooksArAgingRow>>(67);
                            panel.AddComponentParameter(68, "Items", VM.ArAging);
                            panel.AddComponentParameter(69, "Height", "calc(100vh - 240px)");
                            panel.AddAttribute(70, "Columns", (RenderFragment)RenderArAgingColumns);
                            panel.CloseComponent();
                        }));
                        tabs.CloseComponent();
                    }));
                    paper.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes the toolbar into the caller's builder, using sequence numbers 10–28 reserved for
        /// it. Save and Refresh are disabled and the spinner is shown under the same VM.IsBusy
        /// condition, so the user sees why the buttons are off.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudToolBar>(10);
            builder.AddComponentParameter(11, "Dense", true);
            builder.AddComponentParameter(12, "Style", "background-color: var(--mud-palette-surface);");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(bar =>
            {
                bar.OpenComponent<MudIconButton>(14);
                bar.AddComponentParameter(15, "Icon", Icons.Material.Filled.Save);
                // EventCallback with this as receiver awaits Save and then re-renders the page.
                // Refresh below is wired the same way.
                bar.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                bar.AddComponentParameter(17, "Title", "Save");
                bar.AddComponentParameter(18, "Disabled", VM.IsBusy);
                bar.CloseComponent();

                bar.OpenComponent<MudIconButton>(19);
                bar.AddComponentParameter(20, "Icon", Icons.Material.Filled.Refresh);
                bar.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
                bar.AddComponentParameter(22, "Title", "Refresh");
                bar.AddComponentParameter(23, "Disabled", VM.IsBusy);
                bar.CloseComponent();

                bar.OpenComponent<MudSpacer>(24);
                bar.CloseComponent();

                // The spinner frame at 25 exists only while busy. Its fixed sequence number lets
                // the diff add and remove it cleanly between renders.
                if (VM.IsBusy)
                {
                    bar.OpenComponent<MudProgressCircular>(25);
                    bar.AddComponentParameter(26, "Indeterminate", true);
                    bar.AddComponentParameter(27, "Size", Size.Small);
                    bar.AddComponentParameter(28, "Class", "mr-2");
                    bar.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Every column sets Editable false. The Note column is editable anyway through its own
        /// cell component. Job, Customer, Invoice, Date Billed and Amount set Sortable explicitly.
        /// Description and Note sort through SortBy functions.
        /// </summary>
        private void RenderBillingColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<PropertyColumn<jobBilling, string>>(100);
            columns.AddComponentParameter(101, "Property", (Expression<Func<jobBilling, string>>)(x => x.jobNumber));
            columns.AddComponentParameter(102, "Title", "Job");
            columns.AddComponentParameter(103, "Sortable", (bool?)true);
            columns.AddComponentParameter(104, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, string>>(105);
            columns.AddComponentParameter(106, "Property", (Expression<Func<jobBilling, string>>)(x => x.CustomerName));
            columns.AddComponentParameter(107, "Title", "Customer");
            columns.AddComponentParameter(108, "Sortable", (bool?)true);
            columns.AddComponentParameter(109, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, string>>(110);
            columns.AddComponentParameter(111, "Property", (Expression<Func<jobBilling, string>>)(x => x.InvoiceNumber));
            columns.AddComponentParameter(112, "Title", "Invoice");
            columns.AddComponentParameter(113, "Sortable", (bool?)true);
            columns.AddComponentParameter(114, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, DateTime>>(115);
            columns.AddComponentParameter(116, "Property", (Expression<Func<jobBilling, DateTime>>)(x => x.DateBilled));
            columns.AddComponentParameter(117, "Title", "Date Billed");
            // "d" is the current culture's short date pattern, so the displayed form depends on
            // the culture the app runs under.
            columns.AddComponentParameter(118, "Format", "d");
            columns.AddComponentParameter(119, "Sortable", (bool?)true);
            columns.AddComponentParameter(120, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<jobBilling>>(121);
            columns.AddComponentParameter(122, "Title", "Description");
            // Sorting uses the summary text whether or not a row is expanded, so expanding a row
            // never changes the sort order.
            columns.AddComponentParameter(123, "SortBy", (Func<jobBilling, object>)(b => BillingDescription.Summary(b)));
            columns.AddComponentParameter(124, "Editable", false);
            columns.AddComponentParameter(125, "HeaderClass", "sylanex-col-wrap");
            columns.AddComponentParameter(126, "CellClass", "sylanex-col-wrap");
            columns.AddComponentParameter(127, "CellTemplate",
                (RenderFragment<CellContext<jobBilling>>)(context => cell => RenderDescriptionCell(cell, context.Item)));
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, decimal>>(128);
            columns.AddComponentParameter(129, "Property", (Expression<Func<jobBilling, decimal>>)(x => x.Amount));
            columns.AddComponentParameter(130, "Title", "Amount");
            columns.AddComponentParameter(131, "Format", "C");
            columns.AddComponentParameter(132, "Sortable", (bool?)true);
            columns.AddComponentParameter(133, "Editable", false);
            // The footer shows VM.TotalAmount, not a sum computed by the grid, so the bold total
            // is whatever VM calculates and does not depend on grid sorting.
            columns.AddComponentParameter(134, "FooterTemplate", (RenderFragment<FooterContext<jobBilling>>)(context => footer =>
            {
                footer.OpenElement(135, "b");
                footer.AddAttribute(136, "data-testid", "billing-total-amount");
                // "C" formats with the current culture's currency symbol and decimals. The Amount
                // Paid and Balance columns use the same format.
                footer.AddContent(137, VM.TotalAmount.ToString("C"));
                footer.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, decimal>>(138);
            columns.AddComponentParameter(139, "Property", (Expression<Func<jobBilling, decimal>>)(x => x.AmountPaid));
            columns.AddComponentParameter(140, "Title", "Amount Paid");
            columns.AddComponentParameter(141, "Format", "C");
            columns.AddComponentParameter(142, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, decimal>>(143);
            columns.AddComponentParameter(144, "Property", (Expression<Func<jobBilling, decimal>>)(x => x.Balance));
            columns.AddComponentParameter(145, "Title", "Balance");
            columns.AddComponentParameter(146, "Format", "C");
            columns.AddComponentParameter(147, "Editable", false);
            columns.CloseComponent();

            // DatePaid is nullable, so unpaid rows have no value here while the "d" format applies
            // to rows that have a date.
            columns.OpenComponent<PropertyColumn<jobBilling, DateTime?>>(148);
            columns.AddComponentParameter(149, "Property", (Expression<Func<jobBilling, DateTime?>>)(x => x.DatePaid));
            columns.AddComponentParameter(150, "Title", "Date Paid");
            columns.AddComponentParameter(151, "Format", "d");
            columns.AddComponentParameter(152, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, int>>(153);
            columns.AddComponentParameter(154, "Property", (Expression<Func<jobBilling, int>>)(x => x.DaysPastDue));
            columns.AddComponentParameter(155, "Title", "Days Past Due");
            columns.AddComponentParameter(156, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, string>>(157);
            columns.AddComponentParameter(158, "Property", (Expression<Func<jobBilling, string>>)(x => x.GLAccount));
            columns.AddComponentParameter(159, "Title", "GL Account");
            columns.AddComponentParameter(160, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobBilling, decimal>>(161);
            columns.AddComponentParameter(162, "Property", (Expression<Func<jobBilling, decimal>>)(x => x.Percent));
            columns.AddComponentParameter(163, "Title", "Percent");
            // "P2" multiplies by 100 and keeps two decimals. A Percent of 0.25 shows as 25.00 %
            // (spacing follows culture), so Percent is stored as a fraction.
            columns.AddComponentParameter(164, "Format", "P2");
            columns.AddComponentParameter(165, "Editable", false);
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<jobBilling>>(166);
            columns.AddComponentParameter(167, "Title", "Note");
            // Sorting uses the committed Note on the row. Text still in an open editor does not
            // affect order until it is committed.
            columns.AddComponentParameter(168, "SortBy", (Func<jobBilling, object>)(b => b.Note));
            // Editable is false because editing happens inside SylanexGridCell rather than through
            // the grid's own column editing.
            columns.AddComponentParameter(169, "Editable", false);
            columns.AddComponentParameter(170, "HeaderClass", "sylanex-col-wrap");
            columns.AddComponentParameter(171, "CellClass", "sylanex-col-wrap");
            columns.AddComponentParameter(172, "CellTemplate",
                (RenderFragment<CellContext<jobBilling>>)(context => cell => RenderNoteCell(cell, context.Item)));
            columns.CloseComponent();
        }

        /// <summary>
        /// Renders one of three layouts. A row that cannot expand shows only the summary, with no
        /// button. An expandable row that is collapsed shows ExpandMore plus the summary. An
        /// expanded row shows ExpandLess plus the full text. The title and aria-label describe what
        /// the next click will do, not the current state.
        /// </summary>
        private void RenderDescriptionCell(RenderTreeBuilder cell, jobBilling billing)
        {
            cell.OpenElement(200, "div");
            cell.AddAttribute(201, "class", "d-flex align-start");
            cell.AddAttribute(202, "data-testid", "billing-description");
            if (BillingDescription.CanExpand(billing))
            {
                // Looked up by reference in _expanded, so only this exact row instance counts as
                // expanded.
                var expanded = _expanded.Contains(billing);
                cell.OpenComponent<MudIconButton>(203);
                cell.AddComponentParameter(204, "Icon", expanded ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
                cell.AddComponentParameter(205, "Size", Size.Small);
                cell.AddComponentParameter(206, "Class", "pa-0 mr-1");
                cell.AddComponentParameter(207, "Title", expanded ? "Show the Due & Payable line" : "Show the full invoice text");
                cell.AddComponentParameter(208, "aria-label", expanded ? "Collapse description" : "Expand description");
                cell.AddComponentParameter(209, "data-testid", "billing-description-toggle");
                // The lambda captures this row instance, and ToggleDescription uses that same
                // reference as the set key.
                cell.AddComponentParameter(210, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDescription(billing)));
                cell.CloseComponent();

                if (expanded)
                {
                    cell.OpenElement(211, "span");
                    // pre-line keeps the line breaks in the full invoice text while still
                    // collapsing runs of spaces and wrapping long lines.
                    cell.AddAttribute(212, "style", "white-space: pre-line;");
                    cell.AddContent(213, BillingDescription.Full(billing));
                    cell.CloseElement();
                }
                else
                {
                    cell.OpenElement(214, "span");
                    cell.AddContent(215, BillingDescription.Summary(billing));
                    cell.CloseElement();
                }
            }
            else
            {
                cell.OpenElement(216, "span");
                cell.AddContent(217, BillingDescription.Summary(billing));
                cell.CloseElement();
            }
            cell.CloseElement();
        }

        /// <summary>
        /// SylanexGridCell gets two fragments: ChildContent shows the committed Note when the cell
        /// is idle, and Editor is the text input used while editing. The Field value "Note" names
        /// the edited field for the cell.
        /// </summary>
        private void RenderNoteCell(RenderTreeBuilder cell, jobBilling billing)
        {
            cell.OpenComponent<SylanexGridCell<jobBilling>>(220);
            cell.AddComponentParameter(221, "Item", billing);
            cell.AddComponentParameter(222, "Field", "Note");
            // The display reads billing.Note at render time, so a committed edit appears on the
            // next render.
            cell.AddAttribute(223, "ChildContent", (RenderFragment)(display => display.AddContent(224, billing.Note)));
            cell.AddAttribute(225, "Editor", (RenderFragment)(editor =>
            {
                editor.OpenComponent<SylanexTextCell>(226);
                // The editor starts from the row's current Note. Edits leave the editor only
                // through ValueChanged.
                editor.AddComponentParameter(227, "Value", billing.Note);
                editor.AddComponentParameter(228, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => VM.SetNote(billing, v)));
                // A two-line text input with automatic sizing, labelled to match the column title.
                editor.AddComponentParameter(229, "Lines", 2);
                editor.AddComponentParameter(230, "Sizing", InputSizing.Auto);
                editor.AddComponentParameter(231, "Label", "Note");
                editor.CloseComponent();
            }));
            cell.CloseComponent();
        }

        /// <summary>
        /// Display-only aging columns: customer and job, then the amount buckets Current, 1–30,
        /// 31–60, 61–90 and Over 90, and Total, all formatted with the current culture's currency
        /// format. None sets Editable or Sortable, so the grid's defaults apply. The sequence
        /// numbers 300–329 stay clear of the billing columns' 100–231.
        /// </summary>
        private void RenderArAgingColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, string>>(300);
            columns.AddComponentParameter(301, "Property", (Expression<Func<QuickbooksArAgingRow, string>>)(r => r.CustomerName));
            columns.AddComponentParameter(302, "Title", "Customer");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, string>>(303);
            columns.AddComponentParameter(304, "Property", (Expression<Func<QuickbooksArAgingRow, string>>)(r => r.JobNumber));
            columns.AddComponentParameter(305, "Title", "Job");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, decimal>>(306);
            columns.AddComponentParameter(307, "Property", (Expression<Func<QuickbooksArAgingRow, decimal>>)(r => r.Current));
            columns.AddComponentParameter(308, "Title", "Current");
            columns.AddComponentParameter(309, "Format", "C");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, decimal>>(310);
            columns.AddComponentParameter(311, "Property", (Expression<Func<QuickbooksArAgingRow, decimal>>)(r => r.Days1To30));
            columns.AddComponentParameter(312, "Title", "1–30");
            columns.AddComponentParameter(313, "Format", "C");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, decimal>>(314);
            columns.AddComponentParameter(315, "Property", (Expression<Func<QuickbooksArAgingRow, decimal>>)(r => r.Days31To60));
            columns.AddComponentParameter(316, "Title", "31–60");
            columns.AddComponentParameter(317, "Format", "C");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, decimal>>(318);
            columns.AddComponentParameter(319, "Property", (Expression<Func<QuickbooksArAgingRow, decimal>>)(r => r.Days61To90));
            columns.AddComponentParameter(320, "Title", "61–90");
            columns.AddComponentParameter(321, "Format", "C");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, decimal>>(322);
            columns.AddComponentParameter(323, "Property", (Expression<Func<QuickbooksArAgingRow, decimal>>)(r => r.Over90));
            columns.AddComponentParameter(324, "Title", "Over 90");
            columns.AddComponentParameter(325, "Format", "C");
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<QuickbooksArAgingRow, decimal>>(326);
            columns.AddComponentParameter(327, "Property", (Expression<Func<QuickbooksArAgingRow, decimal>>)(r => r.Total));
            columns.AddComponentParameter(328, "Title", "Total");
            columns.AddComponentParameter(329, "Format", "C");
            columns.CloseComponent();
        }
    }
}
