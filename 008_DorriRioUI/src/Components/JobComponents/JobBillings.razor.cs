/*
 * Renders a job's billings area as two tabs: one holding the billing panel, which is given the
 * VM's BillingsScreen, and one holding an AR aging grid built from VM.Billings. Like the bids
 * view, it reads everything from the cascaded JobInfoViewModel, re-renders on its OnChange event
 * and unsubscribes on dispose. The selected tab index is kept in VM.TabState rather than in the
 * component. Each panel builds its content only while its index is active, so the aging rows are
 * computed only while the AR Aging tab is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Dorririo.UI.Jobs;

namespace Dorririo.UI.Components.JobComponents
{
    public class JobBillings : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public required JobInfoViewModel VM { get; set; }

        [CascadingParameter]
        public job? Job { get; set; }

        /// <summary>
        /// Recomputed on every read, which means on each render of the AR Aging tab, so it reflects
        /// the current VM.Billings; the job's customer name and number are passed as overrides, and
        /// the null coalescing keeps Build from ever receiving null.
        /// </summary>
        private IReadOnlyList<QuickbooksArAgingRow> AgingRows =>
            QuickbooksArAging.Build(VM.Billings ?? Enumerable.Empty<jobBilling>(),
                customerOverride: Job?.customer?.Name, jobNumberOverride: Job?.number,
                today: QuickbooksArAging.UtcDate);

        protected override void OnInitialized()
        {
            // Same subscribe and unsubscribe pairing as Dispose; OnChange is what refreshes the
            // tabs once billings load into the VM.
            VM.OnChange += OnVMChanged;
        }

        private void OnVMChanged()
        {
            // Marshals the re-render onto the renderer's context, because OnChange may be raised
            // from elsewhere.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            VM.OnChange -= OnVMChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both the job and the billings list must be present; if either is null, the loading
            // text is shown instead of empty tabs.
            if (Job is null || VM.Billings is null)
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

            builder.OpenComponent<MudTabs>(4);
            builder.AddComponentParameter(5, "Outlined", false);
            builder.AddComponentParameter(6, "Rounded", true);
            builder.AddComponentParameter(7, "Border", true);
            // Binds the tab index both ways to VM.TabState, so the chosen sub-tab survives this
            // component being recreated as long as the same VM instance is cascaded.
            builder.AddComponentParameter(8, "ActivePanelIndex", VM.TabState.BillingsActiveSubTabIndex);
            builder.AddComponentParameter(9, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, index =>
            {
                VM.TabState.BillingsActiveSubTabIndex = index;
            }));
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(11);
                tabs.AddComponentParameter(12, "Text", "Billings");
                tabs.AddComponentParameter(13, "ChildContent", (RenderFragment)(panel =>
                {
                    // Panel 0 builds JobBillingsPanel only while active, so switching tabs removes
                    // it from the tree and it is created again on return.
                    if (VM.TabState.BillingsActiveSubTabIndex == 0)
                    {
                        panel.OpenElement(14, "div");
                        panel.AddAttribute(15, "class", "je-root");
                        panel.OpenComponent<JobBillingsPanel>(16);
                        panel.AddComponentParameter(17, "VM", VM.BillingsScreen);
                        panel.CloseComponent();
                        panel.CloseElement();
                    }
                }));
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(19);
                tabs.AddComponentParameter(20, "Text", "AR Aging");
                tabs.AddComponentParameter(21, "ChildContent", (RenderFragment)(panel =>
                {
                    // Panel 1 is likewise rendered only while active, which also keeps AgingRows
                    // from being computed while the tab is hidden.
                    if (VM.TabState.BillingsActiveSubTabIndex == 1)
                    {
                        panel.OpenComponent<MudStack>(22);
                        panel.AddComponentParameter(23, "Class", "pa-2");
                        panel.AddComponentParameter(24, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenComponent<MudText>(25);
                            stack.AddComponentParameter(26, "Typo", Typo.body2);
                            stack.AddComponentParameter(27, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(28, "Open balances for this job, grouped by customer.");
                            }));
                            stack.CloseComponent();

                            stack.OpenComponent<SylanexDataGrid<QuickbooksArAgingRow>>(30);
                            stack.AddComponentParameter(31, "Items", AgingRows);
                            stack.AddComponentParameter(32, "Columns", (RenderFragment)(columns =>
                            {
                                // Column bases step by 10, and this AddColumn uses at most base+3,
                                // so neighbouring columns never collide.
                                AddColumn<QuickbooksArAgingRow, string>(columns, 40, r => r.CustomerName, "Customer");
                                AddColumn<QuickbooksArAgingRow, string>(columns, 50, r => r.JobNumber, "Job");
                                AddColumn<QuickbooksArAgingRow, decimal>(columns, 60, r => r.Current, "Current", format: "C");
                                AddColumn<QuickbooksArAgingRow, decimal>(columns, 70, r => r.Days1To30, "1–30", format: "C");
                                AddColumn<QuickbooksArAgingRow, decimal>(columns, 80, r => r.Days31To60, "31–60", format: "C");
                                AddColumn<QuickbooksArAgingRow, decimal>(columns, 90, r => r.Days61To90, "61–90", format: "C");
                                AddColumn<QuickbooksArAgingRow, decimal>(columns, 100, r => r.Over90, "Over 90", format: "C");
                                AddColumn<QuickbooksArAgingRow, decimal>(columns, 110, r => r.Total, "Total", format: "C");
                            }));
                            stack.CloseComponent();
                        }));
                        panel.CloseComponent();
                    }
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fixed offsets keep sequence numbers stable whether or not format is given; for example,
        /// the Current column uses 60, 61, 62 and 63, while the Customer column uses only 40 to 42.
        /// </summary>
        private static void AddColumn<TItem, TProperty>(RenderTreeBuilder builder, int sequence,
            Expression<Func<TItem, TProperty>> property, string title, string? format = null)
        {
            builder.OpenComponent<PropertyColumn<TItem, TProperty>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Property", property);
            builder.AddComponentParameter(sequence + 2, "Title", title);
            if (format is not null)
                builder.AddComponentParameter(sequence + 3, "Format", format);
            builder.CloseComponent();
        }
    }
}
