/*
 * Renders the billings of one job as an editable, multi-select grid, with a toolbar to add, delete
 * and import billings above it and a strip of billing totals below it, all read from the screen
 * view model in VM. Cell edits go through the Set helpers, which drop changes that do not alter
 * the value and otherwise write the billing field and call VM.CommitBillingEdit. The grid's
 * DeleteRequested callback goes to DeleteRows, which removes rows one at a time by making each the
 * VM's current billing. The checked rows and the expanded descriptions live in this panel, so they
 * are pruned or cleared when the view model or its billings list changes. The markup is built by
 * hand with RenderTreeBuilder, so each sequence number must stay fixed for its place in the code
 * for Blazor's diffing to work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Jobs;

namespace Dorririo.UI.Components.JobComponents
{
    /// <summary>
    /// Hand-written render component whose state splits in two: billing data, the current billing
    /// and all totals belong to the view model, while the grid reference, the checked-row set and
    /// the expanded-description set belong to the panel and must be kept consistent with
    /// VM.Billings.
    /// </summary>
    public class JobBillingsPanel : ViewModelComponentBase<IJobBillingsScreen>
    {
        // Columns shrink to their content via width:1% + nowrap; money and
        // number columns right-align.
        private const string TextCol = "width:1%;white-space:nowrap;min-width:6rem";
        /// <summary>
        /// Descriptions get a wider floor than plain text columns because their cell shows a
        /// summary that can expand in place.
        /// </summary>
        private const string DescriptionCol = "width:1%;white-space:nowrap;min-width:16rem";
        private const string MoneyCol = "width:1%;white-space:nowrap;min-width:6.75rem;text-align:right";
        private const string NumberCol = "width:1%;white-space:nowrap;min-width:4.5rem;text-align:right";

        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree, so it stays null until the
        /// grid has rendered once; DeleteSelected falls back to a completed task in that window.
        /// </summary>
        private SylanexDataGrid<jobBilling> _grid;
        /// <summary>
        /// Checked rows for multi-selection, kept apart from VM.SelectedBilling, which is the
        /// single current row. The grid replaces the whole set through SelectedItemsChanged, and
        /// DeleteRows and ClearStaleSelection rebuild it, so never keep a reference to an old
        /// instance.
        /// </summary>
        private HashSet<jobBilling> _selected = new();

        // Billings whose description is expanded, tracked by reference.
        private readonly HashSet<jobBilling> _expanded = new(ReferenceEqualityComparer.Instance);

        // --- Delete --------------------------------------------------------

        private Task DeleteSelected() => _grid?.DeleteSelectedAsync() ?? Task.CompletedTask;

        /// <summary>
        /// Recomputed on every render to drive the Delete button's disabled attribute. It hands the
        /// checked rows, the current row and the visible rows to the selection helper, and enables
        /// deletion only when that yields at least one row; with no view model it is false.
        /// </summary>
        private bool CanDelete => VM is not null
            && MudDataGridSelection.ForDelete(_selected, VM.SelectedBilling, Rows).Count > 0;

        /// <summary>
        /// Handler for the grid's DeleteRequested callback. It receives the rows to remove and
        /// finishes synchronously, which is why it returns a completed task.
        /// </summary>
        private Task DeleteRows(IReadOnlyList<jobBilling> rows)
        {
            // Without a view model there is nothing to remove from, and the checked set is left
            // untouched.
            if (VM is null) return Task.CompletedTask;

            // RemoveJobBilling takes no argument and acts on the current billing, so each row is
            // made current just before it is removed. Reordering these two calls would delete the
            // wrong billing.
            foreach (var billing in rows)
            {
                VM.SelectedBilling = billing;
                VM.RemoveJobBilling();
            }

            // The selection is rebuilt only after every removal, so the helper compares the
            // deleted rows against the final billings list. For example, if A, B and C are checked
            // and A and B are deleted, only C can remain.
            _selected = MudDataGridSelection.KeepRemaining(rows, VM.Billings);
            // The current row becomes whichever billing the new set yields first, or null when
            // nothing stayed checked, so VM.SelectedBilling never points at a removed row.
            VM.SelectedBilling = _selected.FirstOrDefault();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Single source of rows for the grid's Items, for CanDelete and for the Amount footer
        /// total. A missing view model gives an empty sequence instead of null.
        /// </summary>
        private IEnumerable<jobBilling> Rows => VM?.Billings ?? Enumerable.Empty<jobBilling>();

        // --- Setup ---------------------------------------------------------

        protected override void OnViewModelChanged()
        {
            // Expansion lives outside the view model, so drop it with the panel.
            _expanded.Clear();

            // Observers are only registered against a live view model; with none, the panel
            // renders its "not loaded" message.
            if (VM is null) return;

            // ClearStaleSelection is registered as the handler for the Billings path, so it
            // receives the billings sequence and prunes panel state that refers to rows no longer
            // present.
            ObservePath(() => VM.Billings, ClearStaleSelection);

            // Job is observed with a null callback, unlike Billings, so no panel state is adjusted
            // when it changes.
            ObservePath<INotifyPropertyChanged>(() => VM.Job, null);
        }

        /// <summary>
        /// Pruning works by reference identity: the rows are collected into an object-typed set so
        /// that ReferenceEqualityComparer applies. A null billings sequence becomes an empty set,
        /// which drops every checked row and clears the current billing.
        /// </summary>
        private void ClearStaleSelection(IEnumerable<jobBilling> billings)
        {
            var rows = billings?.ToHashSet<object>(ReferenceEqualityComparer.Instance)
                ?? new HashSet<object>();

            // Skipping this when nothing is checked avoids rebuilding an empty set. Example: if A
            // and B are checked and the billings list is now B and C, only B stays checked.
            if (_selected.Count > 0)
                _selected = _selected.Where(rows.Contains).ToHashSet();

            // A current billing that is no longer in the list is cleared, so the grid is never
            // handed a stale CurrentItem.
            if (VM?.SelectedBilling is { } b && !rows.Contains(b))
                VM.SelectedBilling = null;
        }

        // --- Cell presentation ---------------------------------------------

        private static RenderFragment Text(string value, string placeholder) =>
            builder =>
            {
                // Whitespace-only values count as empty and show the placeholder in the
                // je-placeholder style rather than a blank span.
                if (string.IsNullOrWhiteSpace(value))
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "je-placeholder");
                    builder.AddContent(2, placeholder);
                    builder.CloseElement();
                }
                else
                {
                    // The two branches use different sequence numbers, so the diff treats the
                    // placeholder span and the value span as different elements instead of
                    // patching one into the other.
                    builder.OpenElement(3, "span");
                    builder.AddContent(4, value);
                    builder.CloseElement();
                }
            };

        /// <summary>
        /// Shared inline editor for the plain text fields (InvoiceNumber, GLAccount, Note). The
        /// getter is read at render time to seed the editor, and the same getter and setter are
        /// passed on to SetText, so the change check and the write use the same field.
        /// </summary>
        private RenderFragment TextEditor(jobBilling billing, Func<string> current, Action<string> assign, string label, string placeholder) =>
            editor =>
            {
                editor.OpenComponent<SylanexTextCell>(0);
                editor.AddComponentParameter(1, "Value", current());
                // Creating the callback with this as receiver makes Blazor re-render the panel
                // after the edit, so the display fragment picks up the new value.
                editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetText(billing, v, current, assign)));
                editor.AddComponentParameter(3, "Label", label);
                editor.AddComponentParameter(4, "Placeholder", placeholder);
                editor.CloseComponent();
            };

        /// <summary>
        /// Generic read-only span used for money, counts and percentages. A null class leaves out
        /// the class attribute, and the value goes through AddContent(object), which renders its
        /// string form.
        /// </summary>
        private static RenderFragment Span(string cssClass, object value) =>
            content =>
            {
                content.OpenElement(0, "span");
                if (cssClass is not null)
                    content.AddAttribute(1, "class", cssClass);
                content.AddContent(2, value);
                content.CloseElement();
            };

        private void ToggleDescription(jobBilling billing)
        {
            // HashSet.Remove returns false when the billing was not expanded, so a single call
            // both collapses an expanded row and, on the fallback path, expands a collapsed one.
            if (!_expanded.Remove(billing))
                _expanded.Add(billing);
        }

        private void OnSelected(jobBilling item)
        {
            // Re-selecting the row that is already current is ignored, so the view model does not
            // see a redundant assignment.
            if (VM is null || ReferenceEquals(VM.SelectedBilling, item)) return;

            VM.SelectedBilling = item;
        }

        // --- Editing (screen owns "unchanged -> no dirty") ------------------
        //
        // String editors commit through a null-coalescing guard so a
        // nullable property toggling null <-> "" never registers as an
        // edit; numeric and date editors guard on value equality instead.

        private void SetText(jobBilling billing, string value, Func<string> current, Action<string> assign)
        {
            // Null coming from the editor is stored as an empty string. Example: the field is null
            // and the editor reports "", so both sides compare as "" and nothing is committed.
            var next = value ?? string.Empty;
            // The comparison is ordinal, so a change only in letter case, such as "abc" to "ABC",
            // still counts as an edit.
            if (string.Equals(current() ?? string.Empty, next, StringComparison.Ordinal))
                return;

            // The field is written before the commit, so CommitBillingEdit sees the new value on
            // the billing.
            assign(next);
            VM?.CommitBillingEdit(billing);
        }

        private void SetAmount(jobBilling billing, decimal value)
        {
            // Decimal equality ignores scale, so changing 1.0 to 1.00 is treated as no edit and is
            // not committed.
            if (billing.Amount == value) return;

            billing.Amount = value;
            VM?.CommitBillingEdit(billing);
        }

        private void SetDateBilled(jobBilling billing, DateTime? value)
        {
            // DateBilled holds a plain DateTime, so a cleared editor (null) is stored as
            // default(DateTime), which the cell then shows as the "Date Billed" placeholder.
            var next = value ?? default;
            if (billing.DateBilled == next) return;

            // Assigned only after the equality check, so reopening and closing the editor on an
            // unchanged date never commits.
            billing.DateBilled = next;
            VM?.CommitBillingEdit(billing);
        }

        private void SetDatePaid(jobBilling billing, DateTime? value)
        {
            // DatePaid is nullable, so clearing the editor stores null. Lifted equality makes null
            // against null count as unchanged.
            if (billing.DatePaid == value) return;

            billing.DatePaid = value;
            VM?.CommitBillingEdit(billing);
        }

        // --- Layout --------------------------------------------------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With no view model only a short message is rendered; the early return skips the
            // toolbar, grid and totals entirely.
            if (VM is null)
            {
                builder.OpenComponent<MudText>(0);
                builder.AddComponentParameter(1, "Class", "pa-4");
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Job billings are not loaded.")));
                builder.CloseComponent();
                return;
            }

            // The outer page div stays open until the very last CloseElement of this method, and
            // the toolbar and the summary strip are nested inside it.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "je-page jc-page jb-page");

            // The toolbar div holds the add and delete buttons and, when allowed, the import
            // button, and is closed before the grid opens.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "po-topbar sc-menu-bar je-topbar");

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "po-tool po-tool-primary");
            builder.AddAttribute(10, "title", "Add billing");
            builder.AddAttribute(11, "aria-label", "Add billing");
            // Adding a billing calls the view model directly; the new row reaches the grid through
            // Rows on the next render.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.NewJobBilling));
            // The icon markup is passed as a MarkupString so Blazor inserts it as raw markup
            // instead of escaping it as text.
            builder.AddContent(13, (MarkupString)@"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""-1.28 -1.28 34.56 34.56""><path fill=""currentColor"" d=""M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z"" /></svg>");
            builder.CloseElement();

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "po-tool");
            builder.AddAttribute(17, "title", "Delete billing");
            builder.AddAttribute(18, "aria-label", "Delete billing");
            // Blazor leaves a boolean attribute out when its value is false, so the button is
            // enabled exactly when CanDelete is true.
            builder.AddAttribute(19, "disabled", !CanDelete);
            // Deletion is started through the grid instance rather than the view model, so the
            // grid decides which rows to delete.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelected));
            builder.AddContent(21, (MarkupString)@"<svg xmlns=""http://www.w3.org/2000/svg"" viewBox=""-1.28 -1.28 34.56 34.56""><path fill=""currentColor"" d=""M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z"" /></svg>");
            builder.CloseElement();

            // Rendered only when the view model allows PDF import. The button keeps its own fixed
            // sequence numbers, so showing or hiding it does not disturb the diff of the elements
            // around it.
            if (VM.CanImportBillingPdf)
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "class", "po-tool");
                builder.AddAttribute(25, "title", "Import billing PDF");
                builder.AddAttribute(26, "aria-label", "Import billing PDF");
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VM.ImportBillingPdf));
                builder.OpenComponent<MudIcon>(28);
                // MudIcon's Icon parameter takes SVG path markup as a string, not an icon name.
                builder.AddComponentParameter(29, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 7.5c0 .83-.67 1.5-1.5 1.5H9v2H7.5V7H10c.83 0 1.5.67 1.5 1.5v1zm5 2c0 .83-.67 1.5-1.5 1.5h-2.5V7H15c.83 0 1.5.67 1.5 1.5v3zm4-3H19v1h1.5V11H19v2h-1.5V7h3v1.5zM9 9.5h1v-1H9v1zM4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm10 5.5h1v-3h-1v3z\"/>");
                builder.AddComponentParameter(30, "Size", Size.Small);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Editing is enabled for the whole grid here, but each cell template decides per row
            // whether its editor can open.
            builder.OpenComponent<SylanexDataGrid<jobBilling>>(31);
            builder.AddComponentParameter(32, "Class", "je-grid jc-grid jb-grid");
            builder.AddComponentParameter(33, "Items", Rows);
            builder.AddComponentParameter(34, "CanEdit", true);
            // Multi-selection drives the checked-row set in _selected, separate from the single
            // current row bound through CurrentItem.
            builder.AddComponentParameter(35, "MultiSelection", true);
            builder.AddComponentParameter(36, "DeleteRequested", EventCallback.Factory.Create<IReadOnlyList<jobBilling>>(this, DeleteRows));
            builder.AddComponentParameter(37, "Filterable", false);
            builder.AddComponentParameter(38, "Virtualize", false);
            builder.AddComponentParameter(39, "RowsPerPage", 10000);
            builder.AddComponentParameter(40, "PagerContent", null);
            // Bound both ways: the grid shows VM.SelectedBilling as current and reports clicks
            // through OnSelected.
            builder.AddComponentParameter(41, "CurrentItem", VM.SelectedBilling);
            builder.AddComponentParameter(42, "CurrentItemChanged", EventCallback.Factory.Create<jobBilling>(this, OnSelected));
            builder.AddComponentParameter(43, "SortMode", SortMode.Single);
            builder.AddComponentParameter(44, "SelectedItems", _selected);
            // The grid's new set replaces _selected outright, and this re-renders the panel so
            // CanDelete is recomputed.
            builder.AddComponentParameter(45, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<jobBilling>>(this, selected => _selected = selected));
            // The column definitions are supplied as a method group, so BuildColumns runs each
            // time the grid renders its columns.
            builder.AddComponentParameter(46, "Columns", (RenderFragment)BuildColumns);
            // The captured component is cast back to the grid type so DeleteSelected can call
            // DeleteSelectedAsync on it.
            builder.AddComponentReferenceCapture(47, grid => _grid = (SylanexDataGrid<jobBilling>)grid);
            builder.CloseComponent();

            // Totals strip of three-part groups. The Billed and Unbilled groups are percent, label
            // and value, and the Discount and Billable groups each start with an empty span in
            // place of a percent, so every group has three children.
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "jc-summary jb-summary");
            builder.AddAttribute(50, "aria-label", "Billing totals");

            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "jc-sum-percent");
            // Percentages go through JobExtrasFormat.Percent, while the amounts in this strip go
            // through JobContractsFormat.Summary.
            builder.AddContent(53, JobExtrasFormat.Percent(VM.BillingsPercentBilled));
            builder.CloseElement();
            builder.AddMarkupContent(54, "<span class=\"jc-sum-label\">Billed</span>");
            builder.OpenElement(55, "span");
            builder.AddAttribute(56, "class", "jc-sum-value");
            builder.AddContent(57, JobContractsFormat.Summary(VM.BillingsBilled));
            builder.CloseElement();
            // This empty span stands in for the percent the Discount group does not have.
            builder.AddMarkupContent(58, "<span></span>");
            builder.AddMarkupContent(59, "<span class=\"jc-sum-label\">Discount</span>");
            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "jc-sum-value");
            builder.AddContent(62, JobContractsFormat.Summary(VM.BillingsDiscount));
            builder.CloseElement();

            builder.OpenElement(63, "span");
            builder.AddAttribute(64, "class", "jc-sum-percent");
            builder.AddContent(65, JobExtrasFormat.Percent(VM.BillingsUnbilledPercent));
            builder.CloseElement();
            builder.AddMarkupContent(66, "<span class=\"jc-sum-label\">Unbilled</span>");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "jc-sum-value");
            builder.AddContent(69, JobContractsFormat.Summary(VM.BillingsUnbilled));
            builder.CloseElement();
            // This empty span stands in for the percent the Billable group does not have.
            builder.AddMarkupContent(70, "<span></span>");
            builder.AddMarkupContent(71, "<span class=\"jc-sum-label\">Billable</span>");
            builder.OpenElement(72, "span");
            // Billable alone gets jc-sum-strong on top of the usual value class.
            builder.AddAttribute(73, "class", "jc-sum-value jc-sum-strong");
            builder.AddContent(74, JobContractsFormat.Summary(VM.BillingsBillable));
            builder.CloseElement();

            // Closes the summary div; the following CloseElement closes the outer page div opened
            // at the top.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Defines the eleven columns in display order. Every column turns the grid's own editing
        /// off and sorts through a SortBy projection; editable columns wrap their content in
        /// SylanexGridCell, which switches between a display fragment and an Editor fragment.
        /// Amount Paid, Balance, Days Past Due and Percent only render a span and have no editor.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            // Invoice #
            builder.OpenComponent<TemplateColumn<jobBilling>>(0);
            builder.AddComponentParameter(1, "Title", "Invoice #");
            builder.AddComponentParameter(2, "Sortable", true);
            builder.AddComponentParameter(3, "SortBy", (Func<jobBilling, object>)(b => b.InvoiceNumber));
            builder.AddComponentParameter(4, "Editable", false);
            builder.AddComponentParameter(5, "Style", TextCol);
            builder.AddComponentParameter(6, "HeaderStyle", TextCol);
            builder.AddComponentParameter(7, "FooterStyle", TextCol);
            // The row is copied into a local so that the display, getter and setter lambdas all
            // bind to this row's billing.
            builder.AddComponentParameter(8, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "InvoiceNumber");
                // Invoice numbers can be edited only on billings marked IsManualEntry.
                cell.AddComponentParameter(3, "CanEdit", item.IsManualEntry);
                cell.AddComponentParameter(4, "ChildContent", Text(item.InvoiceNumber, "Invoice Number"));
                cell.AddComponentParameter(5, "Editor", TextEditor(item, () => item.InvoiceNumber, value => item.InvoiceNumber = value, "Invoice #", "Invoice Number"));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Description
            builder.OpenComponent<TemplateColumn<jobBilling>>(9);
            builder.AddComponentParameter(10, "Title", "Description");
            builder.AddComponentParameter(11, "Sortable", true);
            builder.AddComponentParameter(12, "SortBy", (Func<jobBilling, object>)(b => b.DescriptionSummary));
            builder.AddComponentParameter(13, "Editable", false);
            builder.AddComponentParameter(14, "Style", DescriptionCol);
            builder.AddComponentParameter(15, "HeaderStyle", DescriptionCol);
            builder.AddComponentParameter(16, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "DescriptionSummary");
                cell.AddComponentParameter(3, "CanEdit", item.IsManualEntry);
                cell.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
                {
                    // Whitespace-only summaries show the placeholder instead of an empty
                    // description cell.
                    if (string.IsNullOrWhiteSpace(item.DescriptionSummary))
                    {
                        content.AddMarkupContent(0, "<span class=\"je-placeholder\">Description</span>");
                        return;
                    }

                    content.OpenComponent<BillingDescriptionCell>(1);
                    content.AddComponentParameter(2, "Text", item.DescriptionSummary);
                    // Expansion is read from the panel's reference-keyed set, so it survives
                    // re-renders and grid sorting but is cleared when the view model changes.
                    content.AddComponentParameter(3, "Expanded", _expanded.Contains(item));
                    // ToggleDescription flips the row in _expanded, and because the callback's
                    // receiver is this, the panel re-renders and passes the new Expanded value
                    // down.
                    content.AddComponentParameter(4, "OnToggle", EventCallback.Factory.Create(this, () => ToggleDescription(item)));
                    content.CloseComponent();
                }));
                cell.AddComponentParameter(5, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexTextCell>(0);
                    editor.AddComponentParameter(1, "Value", item.DescriptionSummary);
                    // The description editor is built inline rather than with TextEditor because
                    // it needs a three-line fixed-size input, but it commits through the same
                    // SetText check.
                    editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetText(item, v, () => item.DescriptionSummary, value => item.DescriptionSummary = value)));
                    editor.AddComponentParameter(3, "Lines", 3);
                    editor.AddComponentParameter(4, "Sizing", InputSizing.Fixed);
                    editor.AddComponentParameter(5, "Label", "Description");
                    editor.AddComponentParameter(6, "Placeholder", "Description");
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Amount
            builder.OpenComponent<TemplateColumn<jobBilling>>(17);
            builder.AddComponentParameter(18, "Title", "Amount");
            builder.AddComponentParameter(19, "Sortable", true);
            builder.AddComponentParameter(20, "SortBy", (Func<jobBilling, object>)(b => b.Amount));
            builder.AddComponentParameter(21, "Editable", false);
            builder.AddComponentParameter(22, "Style", MoneyCol);
            builder.AddComponentParameter(23, "HeaderStyle", MoneyCol);
            builder.AddComponentParameter(24, "FooterStyle", MoneyCol);
            builder.AddComponentParameter(25, "HeaderClass", "je-col-money");
            builder.AddComponentParameter(26, "FooterClass", "je-col-money");
            builder.AddComponentParameter(27, "CellClass", "je-col-money");
            builder.AddComponentParameter(28, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "Amount");
                // Amounts can be edited only on manual-entry billings, like the other editable
                // fields.
                cell.AddComponentParameter(3, "CanEdit", item.IsManualEntry);
                cell.AddComponentParameter(4, "ChildContent", Span("je-money", JobExtrasFormat.Money(item.Amount)));
                cell.AddComponentParameter(5, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexNumberCell>(0);
                    editor.AddComponentParameter(1, "Value", item.Amount);
                    editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => SetAmount(item, v)));
                    // C2 is the .NET currency format with two decimals, used for display inside
                    // the editor.
                    editor.AddComponentParameter(3, "Format", "C2");
                    editor.AddComponentParameter(4, "Label", "Amount");
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            // The footer sums Rows on every render through JobBillingsTotals.Amount, so it
            // reflects edits and deletions without extra state.
            builder.AddComponentParameter(29, "FooterTemplate", (RenderFragment<FooterContext<jobBilling>>)(_ =>
                Span("je-money jb-amount-total", JobExtrasFormat.Footer(JobBillingsTotals.Amount(Rows)))));
            builder.CloseComponent();

            // Amount Paid
            builder.OpenComponent<TemplateColumn<jobBilling>>(30);
            builder.AddComponentParameter(31, "Title", "Amount Paid");
            builder.AddComponentParameter(32, "Sortable", true);
            builder.AddComponentParameter(33, "SortBy", (Func<jobBilling, object>)(b => b.AmountPaid));
            builder.AddComponentParameter(34, "Editable", false);
            builder.AddComponentParameter(35, "Style", MoneyCol);
            builder.AddComponentParameter(36, "HeaderStyle", MoneyCol);
            builder.AddComponentParameter(37, "HeaderClass", "je-col-money");
            builder.AddComponentParameter(38, "CellClass", "je-col-money");
            // Amount Paid is display-only: its value is formatted as money and there is no
            // SylanexGridCell or editor around it.
            builder.AddComponentParameter(39, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context =>
                Span("je-money", JobExtrasFormat.Money(context.Item.AmountPaid))));
            builder.CloseComponent();

            // Balance
            builder.OpenComponent<TemplateColumn<jobBilling>>(40);
            builder.AddComponentParameter(41, "Title", "Balance");
            builder.AddComponentParameter(42, "Sortable", true);
            builder.AddComponentParameter(43, "SortBy", (Func<jobBilling, object>)(b => b.Balance));
            builder.AddComponentParameter(44, "Editable", false);
            builder.AddComponentParameter(45, "Style", MoneyCol);
            builder.AddComponentParameter(46, "HeaderStyle", MoneyCol);
            builder.AddComponentParameter(47, "HeaderClass", "je-col-money");
            builder.AddComponentParameter(48, "CellClass", "je-col-money");
            // Balance is display-only in the same way, and sorts by the raw Balance value rather
            // than by the formatted text.
            builder.AddComponentParameter(49, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context =>
                Span("je-money", JobExtrasFormat.Money(context.Item.Balance))));
            builder.CloseComponent();

            // Days Past Due
            builder.OpenComponent<TemplateColumn<jobBilling>>(50);
            builder.AddComponentParameter(51, "Title", "Days Past Due");
            builder.AddComponentParameter(52, "Sortable", true);
            builder.AddComponentParameter(53, "SortBy", (Func<jobBilling, object>)(b => b.DaysPastDue));
            builder.AddComponentParameter(54, "Editable", false);
            builder.AddComponentParameter(55, "Style", NumberCol);
            builder.AddComponentParameter(56, "HeaderStyle", NumberCol);
            builder.AddComponentParameter(57, "HeaderClass", "je-col-money");
            builder.AddComponentParameter(58, "CellClass", "je-col-money");
            // Days past due is shown as the raw value without a class, while the column still
            // reuses the money classes for its header and cells.
            builder.AddComponentParameter(59, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context =>
                Span(null, context.Item.DaysPastDue)));
            builder.CloseComponent();

            // Date billed
            builder.OpenComponent<TemplateColumn<jobBilling>>(60);
            builder.AddComponentParameter(61, "Title", "Date");
            builder.AddComponentParameter(62, "Sortable", true);
            builder.AddComponentParameter(63, "SortBy", (Func<jobBilling, object>)(b => b.DateBilled));
            builder.AddComponentParameter(64, "Editable", false);
            builder.AddComponentParameter(65, "HeaderClass", "sylanex-col-date");
            builder.AddComponentParameter(66, "CellClass", "je-date-cell sylanex-col-date");
            builder.AddComponentParameter(67, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "DateBilled");
                cell.AddComponentParameter(3, "CanEdit", item.IsManualEntry);
                cell.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
                {
                    // A default DateBilled means no date was set, and the cell shows the "Date
                    // Billed" placeholder.
                    if (item.DateBilled == default)
                    {
                        content.AddMarkupContent(0, "<span class=\"je-placeholder\">Date Billed</span>");
                        return;
                    }

                    content.OpenElement(1, "span");
                    content.AddAttribute(2, "class", "je-date-text");
                    content.AddContent(3, JobExtrasFormat.Date(item.DateBilled));
                    content.CloseElement();
                }));
                cell.AddComponentParameter(5, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexDateCell>(0);
                    // The editor receives null for a default date so it opens empty; SetDateBilled
                    // maps a null back to default, which keeps the two sides in step.
                    editor.AddComponentParameter(1, "Value", item.DateBilled == default ? (DateTime?)null : item.DateBilled);
                    editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, d => SetDateBilled(item, d)));
                    editor.AddComponentParameter(3, "Label", "Date");
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // GL Account
            builder.OpenComponent<TemplateColumn<jobBilling>>(68);
            builder.AddComponentParameter(69, "Title", "GL Account");
            builder.AddComponentParameter(70, "Sortable", true);
            builder.AddComponentParameter(71, "SortBy", (Func<jobBilling, object>)(b => b.GLAccount));
            builder.AddComponentParameter(72, "Editable", false);
            builder.AddComponentParameter(73, "Style", TextCol);
            builder.AddComponentParameter(74, "HeaderStyle", TextCol);
            builder.AddComponentParameter(75, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "GLAccount");
                cell.AddComponentParameter(3, "CanEdit", item.IsManualEntry);
                cell.AddComponentParameter(4, "ChildContent", Text(item.GLAccount, "GL Account"));
                cell.AddComponentParameter(5, "Editor", TextEditor(item, () => item.GLAccount, value => item.GLAccount = value, "GL Account", "GL Account"));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Percent
            builder.OpenComponent<TemplateColumn<jobBilling>>(76);
            builder.AddComponentParameter(77, "Title", "Percent");
            builder.AddComponentParameter(78, "Sortable", true);
            builder.AddComponentParameter(79, "SortBy", (Func<jobBilling, object>)(b => b.Percent));
            builder.AddComponentParameter(80, "Editable", false);
            builder.AddComponentParameter(81, "Style", NumberCol);
            builder.AddComponentParameter(82, "HeaderStyle", NumberCol);
            builder.AddComponentParameter(83, "HeaderClass", "je-col-money");
            builder.AddComponentParameter(84, "CellClass", "je-col-money");
            // Percent is display-only and goes through the same formatter as the percentages in
            // the totals strip.
            builder.AddComponentParameter(85, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context =>
                Span(null, JobExtrasFormat.Percent(context.Item.Percent))));
            builder.CloseComponent();

            // Status Note
            builder.OpenComponent<TemplateColumn<jobBilling>>(86);
            builder.AddComponentParameter(87, "Title", "Status Note");
            builder.AddComponentParameter(88, "Sortable", true);
            builder.AddComponentParameter(89, "SortBy", (Func<jobBilling, object>)(b => b.Note));
            builder.AddComponentParameter(90, "Editable", false);
            builder.AddComponentParameter(91, "Style", TextCol);
            builder.AddComponentParameter(92, "HeaderStyle", TextCol);
            builder.AddComponentParameter(93, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                // Unlike the other editable columns, no CanEdit is passed here, so the cell's own
                // default decides whether Status Note can be edited.
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "Note");
                cell.AddComponentParameter(3, "ChildContent", Text(item.Note, "Note"));
                // The Status Note label differs from the "Note" placeholder; both strings are
                // passed through TextEditor unchanged.
                cell.AddComponentParameter(4, "Editor", TextEditor(item, () => item.Note, value => item.Note = value, "Status Note", "Note"));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Date Paid
            builder.OpenComponent<TemplateColumn<jobBilling>>(94);
            builder.AddComponentParameter(95, "Title", "Date Paid");
            builder.AddComponentParameter(96, "Sortable", true);
            builder.AddComponentParameter(97, "SortBy", (Func<jobBilling, object>)(b => b.DatePaid));
            builder.AddComponentParameter(98, "Editable", false);
            builder.AddComponentParameter(99, "HeaderClass", "sylanex-col-date");
            builder.AddComponentParameter(100, "CellClass", "je-date-cell sylanex-col-date");
            builder.AddComponentParameter(101, "CellTemplate", (RenderFragment<CellContext<jobBilling>>)(context => cell =>
            {
                var item = context.Item;
                cell.OpenComponent<SylanexGridCell<jobBilling>>(0);
                cell.AddComponentParameter(1, "Item", item);
                cell.AddComponentParameter(2, "Field", "DatePaid");
                cell.AddComponentParameter(3, "CanEdit", item.IsManualEntry);
                cell.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
                {
                    // Both null and default(DateTime) count as "not paid", so either stored value
                    // shows the "Paid On" placeholder.
                    if (item.DatePaid == null || item.DatePaid == default(DateTime))
                    {
                        content.AddMarkupContent(0, "<span class=\"je-placeholder\">Paid On</span>");
                        return;
                    }

                    content.OpenElement(1, "span");
                    content.AddAttribute(2, "class", "je-date-text");
                    content.AddContent(3, JobExtrasFormat.Date(item.DatePaid.Value));
                    content.CloseElement();
                }));
                cell.AddComponentParameter(5, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexDateCell>(0);
                    // A default date is handed to the editor as null so it opens empty; clearing
                    // the editor then stores null through SetDatePaid.
                    editor.AddComponentParameter(1, "Value", item.DatePaid == default(DateTime) ? null : item.DatePaid);
                    editor.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, d => SetDatePaid(item, d)));
                    editor.AddComponentParameter(3, "Label", "Date Paid");
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
