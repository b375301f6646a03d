/*
 * Renders the purchase order screen as a Blazor component whose render tree is built by hand: an
 * order list with a search box, a header form for the open order, and an editable line grid, all
 * bound to the workbench view model held in VM. Route parameters and view model changes decide
 * which order is opened and which collections are observed. SyncLines keeps a page-owned snapshot
 * of the open order's lines, ordered by sortNumber, which the grid, footers and toolbar actions
 * all read. Each line edit writes one field and then asks the view model to recalculate that line
 * before re-rendering. Open cell editors are committed through one shared SylanexOpenEdits
 * instance before any save, and the same commit is registered with the view model so it can also
 * be run from outside the page.
 */
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Threading;
using global::System.Threading.Tasks;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Calteto.Blazor;

namespace Dorririo.UI.Pages;

/// <summary>
/// Purchase orders workbench: the order list, the open order's header fields
/// and its editable line grid, wired to the purchase order workbench.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/pos")]
[Route("/po/{Pono}")]
public class PurchaseOrdersPage : ViewModelComponentBase<IPurchaseOrderWorkbench>
{
    /// <summary>
    /// Rows ticked in the grid. The set is replaced rather than mutated by SelectLine, AddItem and
    /// DeleteItems, and is overwritten with the grid's own set through OnSelected. The same
    /// instance feeds the grid's SelectedItems and the row class function, so a new set built here
    /// only shows after the next render.
    /// </summary>
    private HashSet<poitem> _selected = new HashSet<poitem>();
    /// <summary>
    /// Turns on the invalid-field styling and the LineError messages. Only SavePo sets it: after a
    /// save it becomes true when any line still reports errors, and it stays at that value until
    /// the next SavePo, whatever edits happen in between.
    /// </summary>
    private bool _revealLineErrors;
    /// <summary>
    /// Toggled by the expand button in the line toolbar. While it is true, _col scales every column
    /// width by 1.35 and the Notes column also starts from 220 instead of 140.
    /// </summary>
    private bool _wideColumns;
    /// <summary>
    /// The view model that OnViewModelChanged last handled. Comparing it by reference with VM tells
    /// a newly supplied workbench apart from a repeat notification, and OnParametersSet uses it to
    /// decide whether the route's order was opened on this same workbench.
    /// </summary>
    private IPurchaseOrderWorkbench? _shown;
    /// <summary>
    /// Route number that OnParametersSet last opened. It is reset to null when the route carries no
    /// number and when an order is picked from the list, so the next parameter pass for a route
    /// number opens that order again instead of being skipped.
    /// </summary>
    private string? _openedPono;
    /// <summary>
    /// Text in the list's search box. ValueChanged keeps it current on each keystroke, but it
    /// reaches VM.CurrentFilter only on Enter, Show more or Clear. OnViewModelChanged seeds it from
    /// the view model's filter and OnParametersSet seeds it with the route number.
    /// </summary>
    private string _searchText = string.Empty;
    /// <summary>
    /// Snapshot handed to the grid as Items. SyncLines changes its contents in place and never
    /// replaces the list, so the grid always holds the same list reference.
    /// </summary>
    private readonly List<poitem> _lines = new List<poitem>();

    /// <summary>
    /// Tracks the cell editors that are currently open. BuildRenderTree cascades this one instance
    /// to the whole page, and SavePo, SaveFromKeyboard and CommitOpenCellsAsync all commit through
    /// it.
    /// </summary>
    private readonly SylanexOpenEdits _openEdits = new SylanexOpenEdits();
    /// <summary>
    /// The view model that currently holds the commit callback. Keeping it lets DetachCloseCommit
    /// unregister from the same workbench even after VM has moved on to another one.
    /// </summary>
    private IPurchaseOrderWorkbench? _closeCommitVm;
    /// <summary>
    /// Created once and then reused, so the delegate that is unregistered is the same instance that
    /// was registered.
    /// </summary>
    private Func<Task<FocusedCommitOutcome>>? _commitCells;

    /// <summary>
    /// Every costdesig value, read once in declaration order; these become the options of the Per
    /// column's select editor.
    /// </summary>
    private static readonly costdesig[] CostDesigs = Enum.GetValues<costdesig>();

    /// <summary>
    /// Filled from the "/po/{Pono}" route; it stays null on "/pos".
    /// </summary>
    [Parameter]
    public string? Pono { get; set; }

    /// <summary>
    /// Used only in OnInitialized, to resolve a workbench when none has been assigned yet.
    /// </summary>
    [Inject]
    public IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// VM is assigned before base.OnInitialized runs. GetRequiredService throws when
    /// PurchaseOrderWorkbench is not registered, so a missing registration fails here instead of
    /// later showing the not-loaded message.
    /// </summary>
    protected override void OnInitialized()
    {
        if (VM == null)
            VM = Services.GetRequiredService<PurchaseOrderWorkbench>();

        base.OnInitialized();
    }

    /// <summary>
    /// Builds a new list on each read, with the highest number first: numbers 101, 205 and 150 come
    /// out as 205, 150, 101. OrderByDescending is stable, so equal numbers keep the view model's
    /// order. Without a view model it yields an empty list, so the loop in RenderOrderList simply
    /// draws no buttons.
    /// </summary>
    private IReadOnlyList<purchaseorder> Orders =>
        VM?.Orders.OrderByDescending(o => o.number).ToList()
        ?? new List<purchaseorder>();

    // The open order's lines, sorted into a page-owned snapshot that is only
    // rebuilt when the live lines change.
    private IReadOnlyList<poitem> Items
    {
        // Every read goes through SyncLines first, so render, the footer sums, AddItem and
        // DeleteItems all see the live lines in sort order.
        get
        {
            SyncLines();
            return _lines;
        }
    }

    /// <summary>
    /// Yields null when there is no view model, no prospect, or a prospect whose Id is null or
    /// empty. The vendor autocomplete then shows its placeholder instead of an empty vendor entry.
    /// </summary>
    private business? SelectedVendor
    {
        get
        {
            if (VM == null)
                return null;
            business? current = VM.CurrentProspect;
            return string.IsNullOrEmpty(current?.Id) ? null : current;
        }
    }

    // Column width, widened while the wide-columns toggle is on.
    private string _col(int width)
    {
        // The product is truncated toward zero: width 80 becomes 108 and width 70 becomes 94 (94.5
        // cut down). The style pins min-width, uses width:1% and forbids wrapping, so the column
        // stays close to its minimum.
        int w = _wideColumns ? (int)(width * 1.35) : width;
        return $"min-width:{w}px;width:1%;white-space:nowrap;";
    }

    /// <summary>
    /// Decides whether the route number must open an order. A number is opened at most once per
    /// workbench, unless _openedPono has been cleared in the meantime.
    /// </summary>
    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // A blank route forgets the last opened number, so coming back to that same number later
        // opens it again.
        if (string.IsNullOrWhiteSpace(Pono))
            _openedPono = null;

        // Nothing can be opened without a view model. When VM arrives later, OnViewModelChanged
        // sets _shown, and the next parameter pass then opens the number.
        if (VM == null || string.IsNullOrWhiteSpace(Pono))
            return;

        // The comparison is ordinal, so "A12" and "a12" count as different numbers. Both tests
        // must hold: the same number on a new workbench is opened again.
        if (string.Equals(_openedPono, Pono, StringComparison.Ordinal)
            && ReferenceEquals(_shown, VM))
            return;

        // The number is recorded before the open starts, and the search box shows it.
        // OpenByNumberAsync is not awaited, so this method returns while the order is still being
        // opened.
        _openedPono = Pono;
        _searchText = Pono!;
        VM.OpenByNumberAsync(Pono!);
    }

    /// <summary>
    /// Wires the page to the current VM. Its steps run in a fixed order: the commit callback is
    /// moved first, then the observed collections, then the search text, and the fresh-workbench
    /// check comes last.
    /// </summary>
    protected override void OnViewModelChanged()
    {
        // Runs even when VM is null. In that case the callback is detached from the previous
        // workbench and _closeCommitVm ends up null, because neither registration branch matches.
        AttachCloseCommit();

        if (VM == null)
            return;

        // Observes the order collection, so changes to the list reach this page through the base
        // class.
        Observe(VM.Orders, true);

        // Whenever the open order changes, observe its current lines.
        ObservePath(() => VM.CurrentOrder, _ =>
        {
            // The lambda runs later, when the current order changes, so VM is read again through a
            // null check instead of the VM captured now.
            IEnumerable<poitem>? order = VM?.CurrentOrderItems;
            if (order != null)
                Observe(order, true);
        });

        // The list filter lives on the VM.
        _searchText = VM.CurrentFilter ?? string.Empty;

        // This must be computed before _shown is overwritten; otherwise every call would look like
        // a repeat.
        bool fresh = !ReferenceEquals(_shown, VM);
        _shown = VM;

        // A fresh workbench with nothing listed yet pulls the first batch,
        // unless a PO number was given, which opens its own order.
        if (fresh
            && string.IsNullOrWhiteSpace(Pono)
            && !VM.Orders.Any())
        {
            // Loads the first batch only when the list is empty. A route number skips this because
            // OnParametersSet opens that order instead.
            VM.ShowMore();
        }
    }

    /// <summary>
    /// Sorts the live lines by sortNumber and rebuilds _lines only when the count changes or any
    /// position holds a different object. For example, lines A(sortNumber 2) and B(1) sort to [B,
    /// A]. If _lines already holds [B, A], nothing changes, so editing a field on a line never
    /// rebuilds the list, but a move that swaps sort numbers does. OrderBy is stable, so lines with
    /// equal sort numbers keep the view model's order.
    /// </summary>
    private void SyncLines()
    {
        IEnumerable<poitem>? live = VM?.CurrentOrderItems;
        // No open order, or an order with no line collection: the snapshot is emptied, and it is
        // cleared only when it holds something.
        if (live == null)
        {
            if (_lines.Count > 0)
                _lines.Clear();
            return;
        }

        // This sort runs on every read of Items, including each footer sum, so the cost grows with
        // the number of lines.
        List<poitem> sorted = live.OrderBy(item => item.sortNumber).ToList();

        // Same count and the same reference at every index: the snapshot is already correct, so
        // returning early leaves the list untouched.
        if (_lines.Count == sorted.Count)
        {
            bool same = true;
            for (int i = 0; i < sorted.Count; i++)
            {
                if (!ReferenceEquals(_lines[i], sorted[i]))
                {
                    same = false;
                    break;
                }
            }
            if (same)
                return;
        }

        // The rebuild happens in place, so the grid's Items reference stays the same list.
        _lines.Clear();
        _lines.AddRange(sorted);
    }

    /// <summary>
    /// Switches the open order directly on the view model without navigating. Clearing _openedPono
    /// means that if the route still carries a number, the next parameter pass opens that number
    /// again and replaces this choice.
    /// </summary>
    private void SelectOrder(purchaseorder po)
    {
        if (VM == null)
            return;

        // The page redraws from this property, because RenderPage reads vm.CurrentOrder on every
        // render.
        VM.CurrentOrder = po;
        _openedPono = null;
    }

    /// <summary>
    /// Other keys do nothing here; the typed text already sits in _searchText through the field's
    /// immediate ValueChanged.
    /// </summary>
    private Task OnSearchKey(KeyboardEventArgs e)
    {
        // Both the "Enter" and "NumpadEnter" keys trigger search

        if (e.Key is "Enter" or "NumpadEnter")
            return SearchNow();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies the box text as the view model's filter. What the list then contains is decided by
    /// the view model.
    /// </summary>
    private Task SearchNow()
    {
        if (VM == null)
            return Task.CompletedTask;

        // The box text is the filter; a blank search lists every order.
        VM.CurrentFilter = _searchText;

        return Task.CompletedTask;
    }

    /// <summary>
    /// The same button either applies a pending search or fetches the next batch. With the filter
    /// "12" and "123" in the box, the first click sets the filter to "123" and the second click
    /// calls ShowMore. Null and empty are treated alike on both sides of the comparison.
    /// </summary>
    private Task LoadMore()
    {
        if (VM == null)
            return Task.CompletedTask;

        // Apply whatever is in the search box first; only page further when
        // the filter is already current.
        if (!string.Equals(VM.CurrentFilter ?? string.Empty, _searchText ?? string.Empty, StringComparison.Ordinal))
            VM.CurrentFilter = _searchText;
        else
            VM.ShowMore();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Empties the box and the filter before ClearOrderList, so the list is not left filtered by
    /// old text. Its button is never disabled, not even while the workbench is busy.
    /// </summary>
    private void ClearList()
    {
        if (VM == null)
            return;

        _searchText = string.Empty;
        VM.CurrentFilter = string.Empty;
        VM.ClearOrderList();
    }

    /// <summary>
    /// The Add PO button that calls this is disabled while the workbench is busy or when
    /// NewPOEnabled is false.
    /// </summary>
    private Task NewPo()
    {
        VM?.NewPo();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing when VM is already the registered view model, so repeated notifications never
    /// register twice. Otherwise the old registration is removed first. A host that exposes
    /// FocusedEditors gets the callback added to its registry; a plain PurchaseOrderWorkbench gets
    /// it through its single AttachEditCommit slot. A view model that is neither is only recorded.
    /// The host check comes first, so a view model of both kinds uses only the registry.
    /// </summary>
    private void AttachCloseCommit()
    {
        if (ReferenceEquals(_closeCommitVm, VM))
            return;

        DetachCloseCommit();

        _closeCommitVm = VM;
        _commitCells ??= CommitOpenCellsAsync;
        if (VM is IFocusedEditorHost host)
            host.FocusedEditors.Register(_commitCells);
        else if (VM is PurchaseOrderWorkbench po)
            po.AttachEditCommit(_commitCells);
    }

    /// <summary>
    /// Undoes whichever path AttachCloseCommit took: unregisters from the host's registry or
    /// empties the workbench's slot by passing null. The field is cleared in every case, so a
    /// second call does nothing.
    /// </summary>
    private void DetachCloseCommit()
    {
        if (_closeCommitVm is IFocusedEditorHost host && _commitCells is not null)
            host.FocusedEditors.Unregister(_commitCells);
        else if (_closeCommitVm is PurchaseOrderWorkbench po)
            po.AttachEditCommit(null);
        _closeCommitVm = null;
    }

    /// <summary>
    /// The callback handed to the view model. After disposal it reports Committed without touching
    /// any editor. Otherwise it commits the open cells inside InvokeAsync, so the editors run on
    /// the component's dispatcher even when the view model calls in from elsewhere; the lambda
    /// writes the result into outcome, which is then returned, for example Failed when an editor
    /// rejects its value.
    /// </summary>
    private async Task<FocusedCommitOutcome> CommitOpenCellsAsync()
    {
        FocusedCommitOutcome outcome = FocusedCommitOutcome.Committed;
        if (IsDisposed)
            return outcome;

        await InvokeAsync(async () => outcome = await _openEdits.CommitAsync());
        return outcome;
    }

    /// <summary>
    /// Detaching first means the view model no longer holds a callback into a page that has been
    /// torn down.
    /// </summary>
    public override void Dispose()
    {
        DetachCloseCommit();
        base.Dispose();
    }

    /// <summary>
    /// Commits every open cell before the order is saved; a failed commit
    /// cancels the save.
    /// </summary>
    private async Task SavePo()
    {
        // Save proceeds only when a view model exists and the commit did not fail; any other
        // commit outcome lets the save go ahead. On a failed commit the error flag is left as it
        // was.
        if (VM == null || await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            return;

        await VM.Save();

        // Show the invalid-field styling on the lines when any line still has errors.
        _revealLineErrors = Items.Any(line => line.HasErrors);
        // The flag changes after an awaited save, so an explicit render is requested for the error
        // styling to appear.
        RequestRender();
    }

    /// <summary>
    /// Gives no message while errors are hidden; once they are revealed, the text comes from
    /// PoLineValidation for that line and property.
    /// </summary>
    private string? LineError(poitem item, string property)
        => _revealLineErrors ? PoLineValidation.Message(item, property) : null;

    /// <summary>
    /// The reveal flag is passed down, so PoLineValidation decides the class whether or not errors
    /// are shown. Every line column uses this through its CellClassFunc.
    /// </summary>
    private string? LineCellClass(poitem item, string property)
        => PoLineValidation.CellClass(item, property, _revealLineErrors);

    /// <summary>
    /// When no view model exists, each of these document commands finishes at once with a completed
    /// task.
    /// </summary>
    private Task PrintPo() => VM?.Print() ?? Task.CompletedTask;

    private Task PreviewPo() => VM?.Preview() ?? Task.CompletedTask;

    private Task DesignPo() => VM?.Design() ?? Task.CompletedTask;

    private Task SavePoPdf() => VM?.SaveToPdf() ?? Task.CompletedTask;

    /// <summary>
    /// Returns void; the event callback that calls it accepts a synchronous handler.
    /// </summary>
    private void EmailPo() => VM?.Email();

    /// <summary>
    /// Fills the ship-to fields through the view model, then re-renders so the header shows the new
    /// values.
    /// </summary>
    private async Task DefaultShipTo()
    {
        if (VM == null)
            return;

        await VM.DefaultShipTo();
        RequestRender();
    }

    /// <summary>
    /// Passes null where RecalcLine passes a single line, then re-renders so totals and lines show
    /// the result.
    /// </summary>
    private async Task RecalcPo()
    {
        if (VM == null)
            return;

        await VM.Recalc(null);
        RequestRender();
    }

    /// <summary>
    /// A null vendor is ignored, so clearing the autocomplete text never clears the order's vendor;
    /// SelectedVendor keeps returning the current prospect.
    /// </summary>
    private void OnVendorChanged(business? vendor)
    {
        if (VM == null || vendor == null)
            return;

        VM.CurrentProspect = vendor;
        RequestRender();
    }

    /// <summary>
    /// Unlike the vendor, a null contact is passed through, so clearing the field clears the
    /// order's contact.
    /// </summary>
    private void OnContactChanged(contact? contact)
    {
        if (VM == null)
            return;

        VM.CurrentContact = contact;
    }

    /// <summary>
    /// The date is written to the order first, then UpdateDates runs, so the view model works with
    /// the new value; a cleared date is stored as null.
    /// </summary>
    private void OnDateIssued(DateTime? date)
    {
        purchaseorder? po = VM?.CurrentOrder;
        if (po == null)
            return;

        po.date = date;
        VM!.UpdateDates();
    }

    /// <summary>
    /// Sets the freight and recalculates the order so the total includes it.
    /// </summary>
    private async Task OnFreightChanged(decimal value)
    {
        purchaseorder? po = VM?.CurrentOrder;
        if (po == null)
            return;

        po.Freight = value;
        await VM!.Recalc(null);
        RequestRender();
    }

    /// <summary>
    /// The field edits percentage points, and PurchaseOrderTaxRate converts them to the stored
    /// rate; RenderHeader converts back with ToPercentPoints. With the "0.0####" format, 8.25 shows
    /// as "8.25" and 8 shows as "8.0".
    /// </summary>
    private async Task OnTaxRateChanged(decimal value)
    {
        purchaseorder? po = VM?.CurrentOrder;
        if (po == null)
            return;

        po.TaxRate = PurchaseOrderTaxRate.FromPercentPoints(value);
        await VM!.Recalc(null);
        RequestRender();
    }

    /// <summary>
    /// The entered tax amount drives the rate: CalcTaxRate derives the rate from the new amount
    /// before the recalculation. Reversing these two calls would recalculate with the old rate.
    /// </summary>
    private async Task OnTaxChanged(decimal value)
    {
        purchaseorder? po = VM?.CurrentOrder;
        if (po == null)
            return;

        po.Tax = value;
        VM!.CalcTaxRate();
        await VM!.Recalc(null);
        RequestRender();
    }

    /// <summary>
    /// Reads the last line of the refreshed snapshot, so the new line is selected only when its
    /// sortNumber places it last. It becomes both the current item and the only ticked row. If the
    /// order has no lines afterwards, the selection is left as it was.
    /// </summary>
    private void AddItem()
    {
        if (VM == null)
            return;

        VM.AddPoItem();

        poitem? added = Items.LastOrDefault();
        if (added != null)
        {
            VM.SelectedItem = added;
            _selected = new HashSet<poitem> { added };
        }

        RequestRender();
    }

    /// <summary>
    /// MudDataGridSelection.ForDelete picks the lines to remove from the ticked rows, the current
    /// item and the snapshot; an empty pick stops here. After deleting, KeepRemaining rebuilds the
    /// tick set against the refreshed Items. The current item becomes one of the remaining ticked
    /// rows, or null when none remain; which one is left to the HashSet, which has no order.
    /// </summary>
    private void DeleteItems()
    {
        if (VM == null)
            return;

        List<poitem> victims = MudDataGridSelection.ForDelete(
            _selected,
            VM.SelectedItem as poitem,
            Items).ToList();
        if (victims.Count == 0)
            return;

        VM.DeletePoItems(victims);

        _selected = MudDataGridSelection.KeepRemaining(victims, Items);
        VM.SelectedItem = _selected.FirstOrDefault();
        RequestRender();
    }

    /// <summary>
    /// Uses the same pick as DeleteItems to choose the lines to copy. Nothing on the grid changes,
    /// so no render is requested.
    /// </summary>
    private void CopyItems()
    {
        if (VM == null)
            return;

        IReadOnlyList<poitem> victims = MudDataGridSelection.ForDelete(
            _selected,
            VM.SelectedItem as poitem,
            Items);
        VM!.CopyPoItems(victims);
    }

    /// <summary>
    /// Pastes, then recalculates the whole order, so the pasted lines count in the totals.
    /// </summary>
    private async Task PasteItems()
    {
        if (VM == null)
            return;

        VM.PastePoItems();
        await VM.Recalc(null);
        RequestRender();
    }

    /// <summary>
    /// Moves the current line one place back; SyncLines then sees a new order and rebuilds the
    /// snapshot. A render is requested even when no line is current.
    /// </summary>
    private void MoveUp()
    {
        if (VM?.SelectedItem is poitem item)
            VM.MovePartPrevious(item);
        RequestRender();
    }

    private void MoveDown()
    {
        if (VM?.SelectedItem is poitem item)
            VM.MovePartNext(item);
        RequestRender();
    }

    /// <summary>
    /// Keeps the grid's own set instance as the selection.
    /// </summary>
    private void OnSelected(HashSet<poitem> selected) => _selected = selected;

    // Only ctrl/cmd toggles; a plain click selects the clicked row.
    // See MudDataGridSelection.Apply.
    private void SelectLine(poitem item, MouseEventArgs e)
    {
        if (VM == null)
            return;

        bool toggle = e.CtrlKey || e.MetaKey;
        _selected = MudDataGridSelection.Apply(_selected, item, toggle);
        VM.SelectedItem = _selected.Contains(item) ? item : _selected.FirstOrDefault();
        RequestRender();
    }

    /// <summary>
    /// Mirrors the grid's current row into the view model without requesting a render.
    /// </summary>
    private void OnCurrentItem(poitem item)
    {
        if (VM == null)
            return;

        VM.SelectedItem = item;
    }

    /// <summary>
    /// Whole values pass: 3 gives null, 2.5 gives the message. The Quan editor casts the value to
    /// int, so without this check 2.5 would be stored as 2.
    /// </summary>
    private static string? WholeQuantity(decimal value)
        => value == decimal.Truncate(value) ? null : "Enter a whole quantity.";

    // Blank is the committed "no length" state (clearing the field commits 0);
    // anything else has to parse.
    private static string? ValidLength(string? text)
        => string.IsNullOrWhiteSpace(text) || Calteto.Tools.Length.TryParse(text, out _)
            ? null : "Enter a valid length.";

    /// <summary>
    /// Render is requested even without a view model, so the edited value still shows.
    /// </summary>
    private async Task RecalcLine(poitem item)
    {
        if (VM != null)
            await VM.Recalc(item);
        RequestRender();
    }

    /// <summary>
    /// Each setter below writes one field of the line and then runs RecalcLine. The string setters
    /// store an empty string for null. SetQuan receives a value the editor has already cast to int.
    /// </summary>
    private Task SetQuan(poitem item, int value)
    {
        item.quan = value; return RecalcLine(item);
    }
    private Task SetType(poitem item, string? value)
    {
        item.type = value ?? string.Empty; return RecalcLine(item);
    }
    /// <summary>
    /// Size and grade go through PoLineColumn.Apply by column name instead of a direct field write.
    /// </summary>
    private Task SetSize(poitem item, string? value)
    {
        PoLineColumn.Apply(item, "size", value); return RecalcLine(item);
    }
    private Task SetGrade(poitem item, string? value)
    {
        PoLineColumn.Apply(item, "grade", value); return RecalcLine(item);
    }
    private Task SetCostPer(poitem item, decimal value)
    {
        item.costper = value; return RecalcLine(item);
    }
    private Task SetCostDesig(poitem item, costdesig value)
    {
        item.costdesig = value; return RecalcLine(item);
    }
    private Task SetTotalCost(poitem item, decimal value)
    {
        item.totalcost = value; return RecalcLine(item);
    }
    private Task SetHeat(poitem item, string? value)
    {
        item.heatnumber = value ?? string.Empty; return RecalcLine(item);
    }
    private Task SetJob(poitem item, string? value)
    {
        item.job = value ?? string.Empty; return RecalcLine(item);
    }
    private Task SetNotes(poitem item, string? value)
    {
        item.notes = value ?? string.Empty; return RecalcLine(item);
    }
    /// <summary>
    /// Weight goes through SetEditedWeight instead of a plain field write.
    /// </summary>
    private Task SetWeight(poitem item, decimal value)
    {
        item.SetEditedWeight(value); return RecalcLine(item);
    }
    /// <summary>
    /// Square feet can be null; a cleared editor stores null, not zero.
    /// </summary>
    private Task SetSquareFeet(poitem item, decimal? value)
    {
        item.squarefeet = value; return RecalcLine(item);
    }
    private Task SetTaxable(poitem item, bool value)
    {
        item.taxable = value; return RecalcLine(item);
    }

    /// <summary>
    /// Keyboard save: it has the same guard as SavePo, but it neither updates _revealLineErrors nor
    /// requests a render itself.
    /// </summary>
    private async Task SaveFromKeyboard()
    {
        if (VM == null || await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            return;

        await VM.Save();
    }

    /// <summary>
    /// Only chords with the control key count, and the key compare ignores case, so "s" and "S"
    /// both save. Ctrl with "a" adds a line. Any other key, or no view model, finishes at once.
    /// </summary>
    private Task OnKeyDown(TKeyboardArgs args)
    {
        if (VM == null || !args.ctrlKey)
            return Task.CompletedTask;

        if (string.Equals(args.key, "s", StringComparison.OrdinalIgnoreCase))
            return SaveFromKeyboard();

        if (string.Equals(args.key, "a", StringComparison.OrdinalIgnoreCase))
        {
            AddItem();
            return Task.CompletedTask;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The term is trimmed, so " st " searches for "st". The match is a case-insensitive substring
    /// of the name, and vendors without a name drop out whenever a term is given. Results are
    /// sorted by name and capped at 20, matching the autocomplete's MaxItems. A blank term returns
    /// the first 20 vendors by name.
    /// </summary>
    private Task<IEnumerable<business>> SearchVendors(string? value, CancellationToken token)
    {
        if (VM == null)
            return Task.FromResult(Enumerable.Empty<business>());

        string term = value?.Trim() ?? string.Empty;
        IEnumerable<business> vendors = VM.Prospects;
        if (term.Length > 0)
            vendors = vendors.Where(v => v.name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false);

        return Task.FromResult(vendors.OrderBy(v => v.name).Take(20).AsEnumerable());
    }

    /// <summary>
    /// Same matching as the vendor search, but the results keep the view model's order, are not
    /// sorted, and are cut at 20.
    /// </summary>
    private Task<IEnumerable<contact>> SearchContacts(string? value, CancellationToken token)
    {
        IEnumerable<contact> source = VM?.Contacts ?? Array.Empty<contact>();
        string term = value?.Trim() ?? string.Empty;

        IEnumerable<contact> contacts = source;
        if (term.Length > 0)
            contacts = contacts.Where(c => c.name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false);

        return Task.FromResult(contacts.Take(20));
    }

    // The type, size and grade suggestions are filtered from the workbench's
    // size cache; size is narrowed by the row's type, grade by type and size.
    private Task<IEnumerable<string>> SearchTypes(string? value, CancellationToken token)
    {
        if (VM == null)
            return Task.FromResult(Enumerable.Empty<string>());

        return PurchaseOrderCatalog.FilterTypes(VM.SizeCache, value);
    }

    /// <summary>
    /// Sizes are narrowed by the row's type, passed in from the cell.
    /// </summary>
    private Task<IEnumerable<string>> SearchSizes(string? type, string? value, CancellationToken token)
    {
        if (VM == null)
            return Task.FromResult(Enumerable.Empty<string>());

        return PurchaseOrderCatalog.FilterSizes(VM.SizeCache, type, value);
    }

    /// <summary>
    /// Grades are narrowed by both the row's type and its size.
    /// </summary>
    private Task<IEnumerable<string>> SearchGrades(string? type, string? size, string? value, CancellationToken token)
    {
        if (VM == null)
            return Task.FromResult(Enumerable.Empty<string>());

        return PurchaseOrderCatalog.FilterGrades(VM.SizeCache, type, size, value);
    }

    // Zero (nothing recorded) shows as blank.
    private static string LengthText(int length)
        => length == 0 ? string.Empty : Calteto.Tools.Length.Format(length);

    /// <summary>
    /// Blank text stores 0, the "no length" state. Parsed text is cast to int and stored. Text that
    /// does not parse leaves the old length in place, though the line is still recalculated; for
    /// example "abc" keeps 120 if 120 was stored before.
    /// </summary>
    private Task SetLength(poitem item, string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            item.length = 0;
        else if (Calteto.Tools.Length.TryParse(text, out Calteto.Tools.Length parsed))
            item.length = (int)parsed;

        return RecalcLine(item);
    }

    /// <summary>
    /// A root div always exists. Without a view model it holds only a message. Otherwise the view
    /// model and _openEdits are cascaded to every descendant, nested in that order, with IsFixed so
    /// Blazor does not track them for change notifications, and RenderPage draws the page inside
    /// both.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-hybrid-root");

        if (VM == null)
        {
            RenderMessage(builder, 2, "pa-4", "Purchase orders are not loaded.");
        }
        else
        {
            builder.OpenComponent<CascadingValue<IPurchaseOrderWorkbench>>(3);
            builder.AddComponentParameter(4, "Value", VM);
            builder.AddComponentParameter(5, "IsFixed", true);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(outer =>
            {
                outer.OpenComponent<CascadingValue<SylanexOpenEdits>>(0);
                outer.AddComponentParameter(1, "Value", _openEdits);
                outer.AddComponentParameter(2, "IsFixed", true);
                outer.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderPage);
                outer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Page layout: the keyboard listener, the top bar, then a body with the order list and the
    /// main section. Each part is drawn inside its own region, so each helper can number its frames
    /// from 0.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        // Only reached from the non-null branch of BuildRenderTree, so VM is set here.
        IPurchaseOrderWorkbench vm = VM!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-page");

        // Sends key presses to OnKeyDown, which handles the Ctrl+S and Ctrl+A shortcuts.
        builder.OpenComponent<TKeyboard>(2);
        builder.AddComponentParameter(3, "KeyDown", EventCallback.Factory.Create<TKeyboardArgs>(this, OnKeyDown));
        builder.CloseComponent();

        builder.OpenRegion(4);
        RenderTopBar(builder, vm);
        builder.CloseRegion();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "po-body");

        builder.OpenRegion(7);
        RenderOrderList(builder, vm);
        builder.CloseRegion();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "po-main-wrap");
        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "po-main");

        purchaseorder? po = vm.CurrentOrder;
        // With an open order the header, toolbar and grid are drawn. "PO not found" appears only
        // when a route number was given, the view model flags it, and nothing is loading, so the
        // message does not flash while an order is being opened.
        if (po != null)
        {
            builder.OpenRegion(12);
            RenderHeader(builder, vm, po);
            builder.CloseRegion();

            builder.OpenRegion(13);
            RenderLineToolbar(builder, vm);
            builder.CloseRegion();

            builder.OpenRegion(14);
            RenderLineGrid(builder, vm);
            builder.CloseRegion();
        }
        else if (!string.IsNullOrWhiteSpace(Pono) && vm.PoNotFound && !vm.IsBusy)
        {
            RenderMessage(builder, 15, "pa-4", "PO not found.");
        }
        else
        {
            RenderMessage(builder, 16, "pa-4 po-placeholder", "Select a purchase order, or add one.");
        }

        builder.CloseElement();

        // The busy overlay is a sibling of the main section inside po-main-wrap, so it can cover
        // the order area while the view model works.
        if (vm.IsBusy)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "po-busy");
            builder.OpenComponent<MudProgressCircular>(19);
            builder.AddComponentParameter(20, "Indeterminate", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // These three closes end po-main-wrap, po-body and po-page, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The Save button carries the data-sylanex-save marker and is disabled while the workbench is
    /// busy. The print menu and Email appear only when DesktopCommands is on, and both are unusable
    /// without an open order.
    /// </summary>
    private void RenderTopBar(RenderTreeBuilder builder, IPurchaseOrderWorkbench vm)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-topbar sc-menu-bar");

        AddToolButton(builder, 2, "po-tool po-tool-primary", "Save (Ctrl+S)", "Save", vm.IsBusy,
            EventCallback.Factory.Create<MouseEventArgs>(this, SavePo), SaveIcon, saveTarget: true);
        AddToolButton(builder, 3, "po-tool po-tool-primary", "Add PO", "Add PO", vm.IsBusy || !vm.NewPOEnabled,
            EventCallback.Factory.Create<MouseEventArgs>(this, NewPo), AddIcon);

        if (vm.DesktopCommands)
        {
            builder.OpenComponent<MudMenu>(4);
            builder.AddComponentParameter(5, "Dense", true);
            builder.AddComponentParameter(6, "Disabled", vm.CurrentOrder == null);
            builder.AddComponentParameter(7, "Class", "po-menu");
            builder.AddComponentParameter(8, "AnchorOrigin", MudBlazor.Origin.BottomLeft);
            builder.AddComponentParameter(9, "TransformOrigin", MudBlazor.Origin.TopLeft);
            // The menu's activator is drawn with AddToolButton so it looks like the other tools;
            // its click toggles the menu through the MenuContext, and it is disabled on the same
            // condition as the menu itself.
            builder.AddComponentParameter(10, "ActivatorContent", (RenderFragment<MenuContext>)(context => activator =>
                AddToolButton(activator, 0, "po-tool", "Print", "Print", VM!.CurrentOrder == null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync), PrintIcon)));
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(items =>
            {
                AddMenuItem(items, 0, "Preview", EventCallback.Factory.Create<MouseEventArgs>(this, PreviewPo));
                AddMenuItem(items, 1, "Print", EventCallback.Factory.Create<MouseEventArgs>(this, PrintPo));
                AddMenuItem(items, 2, "Save to PDF", EventCallback.Factory.Create<MouseEventArgs>(this, SavePoPdf));
                AddMenuItem(items, 3, "Design", EventCallback.Factory.Create<MouseEventArgs>(this, DesignPo));
            }));
            builder.CloseComponent();

            AddToolButton(builder, 12, "po-tool", "Email", "Email", vm.CurrentOrder == null,
                EventCallback.Factory.Create<MouseEventArgs>(this, EmailPo), EmailIcon);
        }

        if (vm.IsBusy)
        {
            builder.OpenComponent<MudProgressCircular>(13);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.AddComponentParameter(15, "Size", MudBlazor.Size.Small);
            builder.AddComponentParameter(16, "Class", "ml-2");
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the search box with its two list buttons, then one button per order. The search field
    /// is Immediate, so each keystroke updates _searchText; the list only changes on Enter or Show
    /// more.
    /// </summary>
    private void RenderOrderList(RenderTreeBuilder builder, IPurchaseOrderWorkbench vm)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "po-list");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "po-search");
        // The attribute is added with no value, so it renders as a bare marker attribute.
        builder.AddAttribute(4, "data-sc-po-search");

        builder.OpenComponent<MudTextField<string>>(5);
        builder.AddComponentParameter(6, "Placeholder", vm.FilterWatermark);
        builder.AddComponentParameter(7, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(8, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(9, "Immediate", true);
        builder.AddComponentParameter(10, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
        builder.AddComponentParameter(11, "Value", _searchText);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _searchText = value));
        builder.CloseComponent();

        AddToolButton(builder, 13, "po-tool", "Show more", "Show more", vm.IsBusy,
            EventCallback.Factory.Create<MouseEventArgs>(this, LoadMore), ShowMoreIcon);
        AddToolButton(builder, 14, "po-tool", "Clear unnecessary orders", "Clear unnecessary orders", false,
            EventCallback.Factory.Create<MouseEventArgs>(this, ClearList), ClearIcon);

        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "po-orders");
        // The loop reuses the same sequence numbers on each pass, which is how Blazor expects
        // repeated content. Each click lambda captures its own order, because foreach gives each
        // pass a fresh variable.
        foreach (purchaseorder order in Orders)
        {
            bool selected = ReferenceEquals(order, vm.CurrentOrder);
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            // The open order is marked by reference equality. For any other order, adding null to
            // the string leaves plain "po-order".
            builder.AddAttribute(19, "class", "po-order" + (selected ? " sc-datagrid-row-selected" : null));
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectOrder(order)));
            builder.AddContent(21, PurchaseOrderDisplay.ListLabel(order));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the summary bar (number, vendor, total) and then the field grid. Each label and field
    /// names a CSS grid-area, which places it. Every editable field is disabled while the view
    /// model is read-only. Due date, ship-to text, will call and payment type are written straight
    /// to the order without a recalculation; vendor, contact, date issued, freight, tax rate and
    /// tax go through handlers.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder, IPurchaseOrderWorkbench vm, purchaseorder po)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-header-bar");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "po-num");
        builder.AddContent(4, PurchaseOrderDisplay.HeaderNumber(po));
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "po-vendor");
        builder.AddContent(7, po.prospect?.Name);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "po-total");
        builder.AddContent(10, po.Total.ToString("C"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "po-header-fields sc-select-on-focus");

        // Vendor
        builder.AddMarkupContent(13, "<span class=\"po-label\" style=\"grid-area: vendorlbl\">Vendor</span>");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "po-inline po-field");
        builder.AddAttribute(16, "style", "grid-area: vendor");
        builder.OpenComponent<MudAutocomplete<business>>(17);
        builder.AddComponentParameter(18, "Value", SelectedVendor);
        builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<business>(this, OnVendorChanged));
        builder.AddComponentParameter(20, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<business>>>(SearchVendors));
        builder.AddComponentParameter(21, "ToStringFunc", new Func<business, string>(v => v?.name ?? string.Empty));
        builder.AddComponentParameter(22, "Placeholder", "Select Vendor");
        builder.AddComponentParameter(23, "Dense", true);
        builder.AddComponentParameter(24, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(25, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(26, "Disabled", vm.IsReadOnly);
        builder.AddComponentParameter(27, "MaxItems", (int?)20);
        builder.AddComponentParameter(28, "Style", "min-width: 0; flex: 1;");
        builder.CloseComponent();
        // Edit vendor also needs DesktopCommands, on top of an open order.
        AddToolButton(builder, 29, "po-tool", "Edit vendor", "Edit vendor", vm.CurrentOrder == null || !vm.DesktopCommands,
            EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.EditProspect(); }), EditVendorIcon);
        builder.CloseElement();

        // Contact
        builder.AddMarkupContent(30, "<span class=\"po-label\" style=\"grid-area: contactlbl\">Contact</span>");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "po-field");
        builder.AddAttribute(33, "style", "grid-area: contact");
        builder.OpenComponent<MudAutocomplete<contact>>(34);
        builder.AddComponentParameter(35, "Value", vm.CurrentContact);
        builder.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<contact>(this, OnContactChanged));
        builder.AddComponentParameter(37, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<contact>>>(SearchContacts));
        builder.AddComponentParameter(38, "ToStringFunc", new Func<contact, string>(c => c?.name ?? string.Empty));
        builder.AddComponentParameter(39, "Placeholder", "Select Contact");
        builder.AddComponentParameter(40, "Dense", true);
        builder.AddComponentParameter(41, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(42, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(43, "Disabled", vm.IsReadOnly);
        builder.AddComponentParameter(44, "MaxItems", (int?)20);
        builder.CloseComponent();
        builder.CloseElement();

        // Date issued
        builder.AddMarkupContent(45, "<span class=\"po-label\" style=\"grid-area: datelbl\">Date Issued</span>");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "po-field");
        builder.AddAttribute(48, "style", "grid-area: date");
        builder.OpenComponent<MudDatePicker>(49);
        builder.AddComponentParameter(50, "Date", po.date);
        builder.AddComponentParameter(51, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnDateIssued));
        builder.AddComponentParameter(52, "DateFormat", "d");
        builder.AddComponentParameter(53, "Placeholder", "Enter Date");
        builder.AddComponentParameter(54, "Editable", true);
        builder.AddComponentParameter(55, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(56, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(57, "Disabled", vm.IsReadOnly);
        builder.CloseComponent();
        builder.CloseElement();

        // Due date
        builder.AddMarkupContent(58, "<span class=\"po-label\" style=\"grid-area: duelbl\">Due Date</span>");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "po-field");
        builder.AddAttribute(61, "style", "grid-area: due");
        builder.OpenComponent<MudDatePicker>(62);
        builder.AddComponentParameter(63, "DateFormat", "d");
        builder.AddComponentParameter(64, "Placeholder", "Enter Date");
        builder.AddComponentParameter(65, "Editable", true);
        builder.AddComponentParameter(66, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(67, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(68, "Disabled", vm.IsReadOnly);
        builder.AddComponentParameter(69, "Date", po.dueDate);
        // Writes straight onto the order, with no view model call and no recalculation, unlike the
        // issued date.
        builder.AddComponentParameter(70, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => po.dueDate = value));
        builder.CloseComponent();
        builder.CloseElement();

        // Created by
        builder.AddMarkupContent(71, "<span class=\"po-label\" style=\"grid-area: createdlbl\">Created By</span>");
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "po-field");
        builder.AddAttribute(74, "style", "grid-area: created");
        builder.OpenComponent<MudTextField<string>>(75);
        builder.AddComponentParameter(76, "Value", po.createdBy);
        builder.AddComponentParameter(77, "ReadOnly", true);
        builder.AddComponentParameter(78, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(79, "Variant", MudBlazor.Variant.Text);
        builder.CloseComponent();
        builder.CloseElement();

        // Freight
        builder.AddMarkupContent(80, "<span class=\"po-label\" style=\"grid-area: freightlbl\">Freight</span>");
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "po-field");
        builder.AddAttribute(83, "style", "grid-area: freight");
        // Freight uses the currency format and recalculates through OnFreightChanged.
        AddMoneyField(builder, 84, po.Freight, OnFreightChanged, "C", vm.IsReadOnly);
        builder.CloseElement();

        // Tax rate
        builder.AddMarkupContent(85, "<span class=\"po-label\" style=\"grid-area: ratelbl\">Tax Rate</span>");
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "po-inline po-field");
        builder.AddAttribute(88, "style", "grid-area: rate");
        // The field shows percentage points, with a separate "%" suffix after it.
        AddMoneyField(builder, 89, PurchaseOrderTaxRate.ToPercentPoints(po.TaxRate), OnTaxRateChanged, "0.0####", vm.IsReadOnly);
        builder.AddMarkupContent(90, "<span class=\"po-rate-suffix\">%</span>");
        builder.CloseElement();

        // Tax
        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "po-field");
        builder.AddAttribute(93, "style", "grid-area: tax");
        AddMoneyField(builder, 94, po.Tax, OnTaxChanged, "C", vm.IsReadOnly);
        builder.CloseElement();

        // Ship to
        builder.AddMarkupContent(95, "<span class=\"po-label\" style=\"grid-area: shiplbl\">Ship To:</span>");
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "po-inline po-field");
        builder.AddAttribute(98, "style", "grid-area: shipto");
        AddToolButton(builder, 99, "po-tool", "Default Ship To", "Default Ship To", vm.CurrentOrder == null,
            EventCallback.Factory.Create<MouseEventArgs>(this, DefaultShipTo), ShipToIcon);
        builder.OpenComponent<MudTextField<string>>(100);
        builder.AddComponentParameter(101, "Placeholder", "Description");
        builder.AddComponentParameter(102, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(103, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(104, "Disabled", vm.IsReadOnly);
        builder.AddComponentParameter(105, "Style", "flex: 1;");
        builder.AddComponentParameter(106, "Value", po.ShipTo);
        builder.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<string>(this, value => po.ShipTo = value));
        builder.CloseComponent();
        builder.CloseElement();

        // Address
        builder.AddMarkupContent(108, "<span class=\"po-label\" style=\"grid-area: addrlbl\">Address:</span>");
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "po-field");
        builder.AddAttribute(111, "style", "grid-area: addr");
        builder.OpenComponent<AddressEditor>(112);
        builder.AddComponentParameter(113, "Address", po.ShipToAddress);
        // The address editor is also disabled while will call is ticked.
        builder.AddComponentParameter(114, "Disabled", po.willCall || vm.IsReadOnly);
        builder.AddComponentParameter(115, "Placeholder", "Address");
        builder.CloseComponent();
        builder.CloseElement();

        // Will call
        builder.AddMarkupContent(116, "<span class=\"po-label\" style=\"grid-area: willlbl\">Will Call:</span>");
        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "po-field");
        builder.AddAttribute(119, "style", "grid-area: will");
        builder.OpenComponent<MudCheckBox<bool>>(120);
        builder.AddComponentParameter(121, "Disabled", vm.CurrentOrder == null || vm.IsReadOnly);
        builder.AddComponentParameter(122, "Dense", true);
        builder.AddComponentParameter(123, "Value", po.willCall);
        builder.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => po.willCall = value));
        builder.CloseComponent();
        builder.CloseElement();

        // Payment type
        builder.AddMarkupContent(125, "<span class=\"po-label\" style=\"grid-area: paylbl\">Payment Type:</span>");
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "po-field");
        builder.AddAttribute(128, "style", "grid-area: pay");
        builder.OpenComponent<MudTextField<string>>(129);
        builder.AddComponentParameter(130, "Placeholder", "Enter Payment Type");
        builder.AddComponentParameter(131, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(132, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(133, "Disabled", vm.IsReadOnly);
        builder.AddComponentParameter(134, "Value", po.paymentType);
        builder.AddComponentParameter(135, "ValueChanged", EventCallback.Factory.Create<string>(this, value => po.paymentType = value));
        builder.CloseComponent();
        builder.CloseElement();

        // Total
        builder.AddMarkupContent(136, "<span class=\"po-label\" style=\"grid-area: totallbl\">Total</span>");
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "po-inline po-field");
        builder.AddAttribute(139, "style", "grid-area: total");
        builder.OpenComponent<MudTextField<string>>(140);
        builder.AddComponentParameter(141, "Value", po.Total.ToString("C"));
        builder.AddComponentParameter(142, "ReadOnly", true);
        builder.AddComponentParameter(143, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(144, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(145, "Style", "flex: 1;");
        builder.CloseComponent();
        // Recalculate is usable only while the order can be edited.
        AddToolButton(builder, 146, "po-tool", "Recalculate", "Recalculate", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, RecalcPo), RecalcIcon);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a decimal field in its own region, so callers pass one sequence number. The handler is
    /// the page's async change handler, and the spin buttons are hidden.
    /// </summary>
    private void AddMoneyField(RenderTreeBuilder builder, int sequence, decimal value, Func<decimal, Task> changed, string format, bool disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, changed));
        builder.AddComponentParameter(3, "Format", format);
        builder.AddComponentParameter(4, "HideSpinButtons", true);
        builder.AddComponentParameter(5, "Margin", MudBlazor.Margin.Dense);
        builder.AddComponentParameter(6, "Variant", MudBlazor.Variant.Text);
        builder.AddComponentParameter(7, "Disabled", disabled);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Every line action and the Tools menu is disabled while the order cannot be edited. The
    /// expand button is never disabled, because it only flips the local _wideColumns flag.
    /// </summary>
    private void RenderLineToolbar(RenderTreeBuilder builder, IPurchaseOrderWorkbench vm)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-toolbar sc-menu-bar");

        AddToolButton(builder, 2, "po-tool po-tool-primary", "Add line (Ctrl+A)", "Add line", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, AddItem), AddIcon);
        AddToolButton(builder, 3, "po-tool", "Delete", "Delete", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, DeleteItems), DeleteIcon);
        AddToolButton(builder, 4, "po-tool", "Copy", "Copy", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, CopyItems), CopyIcon);
        AddToolButton(builder, 5, "po-tool", "Paste", "Paste", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, PasteItems), PasteIcon);
        AddToolButton(builder, 6, "po-tool", "Move Up", "Move Up", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, MoveUp), MoveUpIcon);
        AddToolButton(builder, 7, "po-tool", "Move Down", "Move Down", !vm.IsEditable,
            EventCallback.Factory.Create<MouseEventArgs>(this, MoveDown), MoveDownIcon);
        AddToolButton(builder, 8, "po-tool", "Expand / resize columns", "Expand columns", false,
            EventCallback.Factory.Create<MouseEventArgs>(this, () => _wideColumns = !_wideColumns), ExpandIcon);

        builder.OpenComponent<MudMenu>(9);
        builder.AddComponentParameter(10, "Dense", true);
        builder.AddComponentParameter(11, "Disabled", !vm.IsEditable);
        builder.AddComponentParameter(12, "Class", "po-menu");
        builder.AddComponentParameter(13, "AnchorOrigin", MudBlazor.Origin.BottomLeft);
        builder.AddComponentParameter(14, "TransformOrigin", MudBlazor.Origin.TopLeft);
        builder.AddComponentParameter(15, "ActivatorContent", (RenderFragment<MenuContext>)(context => activator =>
            AddToolButton(activator, 0, "po-tool", "Tools", "Tools", !VM!.IsEditable,
                EventCallback.Factory.Create<MouseEventArgs>(this, context.ToggleAsync), ToolsIcon)));
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(items =>
        {
            // Both menu items call the view model directly, with no recalculation and no explicit
            // render.
            AddMenuItem(items, 0, "Copy Line Info", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.CopyLineInfo(); }));
            AddMenuItem(items, 1, "Split", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.SplitCurrentItem(); }));
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Reading Items here runs SyncLines, so the grid gets the current snapshot. The grid itself is
    /// ReadOnly; changes happen only through the editor components in the cell templates, and
    /// CanEdit follows the view model's IsEditable. The row class function is rebuilt from the
    /// current _selected on each render.
    /// </summary>
    private void RenderLineGrid(RenderTreeBuilder builder, IPurchaseOrderWorkbench vm)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-grid");

        builder.OpenComponent<SylanexDataGrid<poitem>>(2);
        builder.AddComponentParameter(3, "GridStateKey", "purchase-order-items");
        builder.AddComponentParameter(4, "Items", Items);
        builder.AddComponentParameter(5, "Hover", true);
        builder.AddComponentParameter(6, "Dense", true);
        builder.AddComponentParameter(7, "Elevation", 0);
        builder.AddComponentParameter(8, "Square", true);
        builder.AddComponentParameter(9, "HorizontalScrollbar", true);
        builder.AddComponentParameter(10, "MultiSelection", true);
        builder.AddComponentParameter(11, "SelectedItems", _selected);
        builder.AddComponentParameter(12, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<poitem>>(this, OnSelected));
        builder.AddComponentParameter(13, "CurrentItem", vm.SelectedItem as poitem);
        builder.AddComponentParameter(14, "CurrentItemChanged", EventCallback.Factory.Create<poitem>(this, OnCurrentItem));
        builder.AddComponentParameter(15, "RowClassFunc", MudDataGridSelection.MultiRowClassFunc(_selected));
        builder.AddComponentParameter(16, "CanEdit", vm.IsEditable);
        builder.AddComponentParameter(17, "ReadOnly", true);
        builder.AddComponentParameter(18, "FixedHeader", true);
        builder.AddComponentParameter(19, "FixedFooter", true);
        builder.AddComponentParameter(20, "Height", "100%");
        builder.AddComponentParameter(21, "Filterable", false);
        builder.AddComponentParameter(22, "Columns", (RenderFragment)RenderLineColumns);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The first column holds the row-select icon. The columns after it use sequence numbers 7 to
    /// 20, each inside its own region from AddLineColumn.
    /// </summary>
    private void RenderLineColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.TemplateColumn<poitem>>(0);
        builder.AddComponentParameter(1, "Sortable", (bool?)false);
        builder.AddComponentParameter(2, "Filterable", (bool?)false);
        builder.AddComponentParameter(3, "Editable", false);
        builder.AddComponentParameter(4, "HeaderClass", "po-select-col");
        builder.AddComponentParameter(5, "CellClass", "po-select-col");
        builder.AddComponentParameter(6, "CellTemplate", (RenderFragment<CellContext<poitem>>)(context => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "po-row-select");
            cell.AddAttribute(2, "title", "Select row");
            cell.AddAttribute(3, "aria-label", "Select row");
            cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => SelectLine(context.Item, e)));
            // Stopping the click here keeps a select click from also reaching the grid's own row
            // click handling.
            cell.AddEventStopPropagationAttribute(5, "onclick", true);
            cell.AddMarkupContent(6, SelectRowIcon);
            cell.CloseElement();
        }));
        builder.CloseComponent();

        AddLineColumn(builder, 7, "Quan", 70, "quan",
            item => EditableCell(item, "quan", b => b.AddContent(0, item.quan), b =>
            {
                b.OpenComponent<SylanexNumberCell>(0);
                b.AddComponentParameter(1, "Value", (decimal)item.quan);
                // The editor works in decimal and the value is cast to int: 2.9 would become 2,
                // which is why WholeQuantity flags fractions and blocks the save. Min and Max are
                // the int limits, so the cast stays in range.
                b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => SetQuan(item, (int)v)));
                b.AddComponentParameter(3, "Format", "N0");
                b.AddComponentParameter(4, "Min", (decimal?)int.MinValue);
                b.AddComponentParameter(5, "Max", (decimal?)int.MaxValue);
                b.AddComponentParameter(6, "Validation", new Func<decimal, string?>(WholeQuantity));
                b.AddComponentParameter(7, "InvalidOnSave", SylanexInvalidSave.Block);
                b.AddComponentParameter(8, "Label", "Quantity");
                b.CloseComponent();
            }),
            _ => b => b.AddContent(0, Items.Sum(i => i.quan)));

        AddLineColumn(builder, 8, "Type", 90, "type",
            item => EditableCell(item, "type", b => b.AddContent(0, item.type),
                SuggestEditor(item.type, v => SetType(item, v), SearchTypes, null)));

        AddLineColumn(builder, 9, "Size", 160, "size",
            item => EditableCell(item, "size", b => b.AddContent(0, string.IsNullOrEmpty(item.size) ? "" : item.size),
                SuggestEditor(item.size, v => SetSize(item, v),
                    (term, token) => SearchSizes(item.type, term, token),
                    "size|" + item.type)));

        AddLineColumn(builder, 10, "Grade", 80, "grade",
            item => EditableCell(item, "grade", b => b.AddContent(0, item.grade),
                SuggestEditor(item.grade, v => SetGrade(item, v),
                    (term, token) => SearchGrades(item.type, item.size, term, token),
                    "grade|" + item.type + "|" + item.size)));

        // The display and the editor both use LengthText, so a zero length shows as blank text in
        // either.
        AddLineColumn(builder, 11, "Length", 90, "length",
            item => EditableCell(item, "length", b => b.AddContent(0, LengthText(item.length)), b =>
            {
                b.OpenComponent<SylanexTextCell>(0);
                b.AddComponentParameter(1, "Validation", new Func<string, string?>(ValidLength));
                b.AddComponentParameter(2, "InvalidOnSave", SylanexInvalidSave.Block);
                b.AddComponentParameter(3, "Label", "Length");
                b.AddComponentParameter(4, "Value", LengthText(item.length));
                b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetLength(item, v)));
                b.CloseComponent();
            }));

        AddLineColumn(builder, 12, "Cost", 80, "costper",
            item => EditableCell(item, "costper",
                b => b.AddContent(0, item.costper == decimal.Zero ? "" : item.costper.ToString("0.0######")),
                NumberEditor(item.costper, v => SetCostPer(item, v), "0.0######", "Cost")));

        AddLineColumn(builder, 13, "Per", 70, "costdesig",
            item => EditableCell(item, "costdesig", b => b.AddContent(0, item.costdesig), b =>
            {
                b.OpenComponent<SylanexSelectCell<costdesig>>(0);
                b.AddComponentParameter(1, "Value", item.costdesig);
                b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<costdesig>(this, v => SetCostDesig(item, v)));
                b.AddComponentParameter(3, "Label", "Per");
                b.AddComponentParameter(4, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (costdesig designation in CostDesigs)
                    {
                        options.OpenComponent<MudSelectItem<costdesig>>(0);
                        options.AddComponentParameter(1, "Value", designation);
                        options.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, designation)));
                        options.CloseComponent();
                    }
                }));
                b.CloseComponent();
            }));

        AddLineColumn(builder, 14, "Sub Total", 100, "totalcost",
            item => EditableCell(item, "totalcost",
                b => b.AddContent(0, SylanexGridFormat.Money(MaterialMoney.DisplayedAmount(item.totalcost))),
                NumberEditor(item.totalcost, v => SetTotalCost(item, v), "C2", "Sub Total")),
            _ => b => b.AddContent(0, SylanexGridFormat.Footer(Items.Sum(i => MaterialMoney.DisplayedAmount(i.totalcost)))));

        AddLineColumn(builder, 15, "Heat #", 90, "heatnumber",
            item => EditableCell(item, "heatnumber", b => b.AddContent(0, item.heatnumber),
                TextEditor(item.heatnumber, v => SetHeat(item, v), "Heat number")));

        AddLineColumn(builder, 16, "Job #", 80, "job",
            item => EditableCell(item, "job", b => b.AddContent(0, item.job),
                TextEditor(item.job, v => SetJob(item, v), "Job number")));

        // The base width switches between 140 and 220 here, and _col then scales it again: 220
        // becomes 297 while the wide flag is on.
        AddLineColumn(builder, 17, "Notes", _wideColumns ? 220 : 140, "notes",
            item => EditableCell(item, "notes", b => b.AddContent(0, item.notes),
                TextEditor(item.notes, v => SetNotes(item, v), "Notes")));

        AddLineColumn(builder, 18, "lbs.", 80, "weight",
            item => EditableCell(item, "weight",
                b => b.AddContent(0, item.weight == decimal.Zero ? "" : item.weight.ToString("N2")),
                NumberEditor(item.weight, v => SetWeight(item, v), "N2", "Weight")),
            _ => b => b.AddContent(0, SylanexGridFormat.Footer(Items.Sum(i => i.weight))));

        AddLineColumn(builder, 19, "sq ft", 80, "squarefeet",
            item => EditableCell(item, "squarefeet",
                b => b.AddContent(0, item.squarefeet is decimal feet && feet != decimal.Zero ? feet.ToString("N2") : ""),
                b =>
                {
                    b.OpenComponent<SylanexNullableNumberCell>(0);
                    b.AddComponentParameter(1, "Value", item.squarefeet);
                    b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => SetSquareFeet(item, v)));
                    b.AddComponentParameter(3, "Format", "N2");
                    b.AddComponentParameter(4, "Label", "Square feet");
                    b.CloseComponent();
                }),
            _ => b => b.AddContent(0, SylanexGridFormat.Footer(Items.Sum(i => i.squarefeet.GetValueOrDefault()))));

        // The checkbox is always live, with no display-to-editor swap; it is disabled while the
        // order cannot be edited.
        AddLineColumn(builder, 20, "Taxable", 80, "taxable",
            item => MarkLine(item, "taxable", b =>
            {
                b.OpenComponent<MudCheckBox<bool>>(0);
                b.AddComponentParameter(1, "Value", item.taxable);
                b.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => SetTaxable(item, v)));
                b.AddComponentParameter(3, "Disabled", !VM!.IsEditable);
                b.AddComponentParameter(4, "Dense", true);
                b.CloseComponent();
            }));
    }

    /// <summary>
    /// Every line column is built here. The MudBlazor column is marked not editable, because the
    /// cell template supplies its own editor. Header and cells get the same width style, and the
    /// cell class comes from the validation state of this column's property. The footer frame is
    /// added only when a footer is given.
    /// </summary>
    private void AddLineColumn(RenderTreeBuilder builder, int sequence, string title, int width, string property,
        Func<poitem, RenderFragment> cell, RenderFragment<FooterContext<poitem>>? footer = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudBlazor.TemplateColumn<poitem>>(0);
        builder.AddComponentParameter(1, "Editable", false);
        builder.AddComponentParameter(2, "Required", false);
        builder.AddComponentParameter(3, "Title", title);
        builder.AddComponentParameter(4, "Sortable", (bool?)false);
        builder.AddComponentParameter(5, "HeaderStyle", _col(width));
        builder.AddComponentParameter(6, "CellStyle", _col(width));
        builder.AddComponentParameter(7, "CellClassFunc", new Func<poitem, string?>(item => LineCellClass(item, property)));
        builder.AddComponentParameter(8, "CellTemplate", (RenderFragment<CellContext<poitem>>)(context => cell(context.Item)));
        if (footer != null)
            builder.AddComponentParameter(9, "FooterTemplate", footer);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // A line cell that shows its value and swaps to the editor while edited;
    // both sides carry the line's validation mark.
    private RenderFragment EditableCell(poitem item, string property, RenderFragment display, RenderFragment editor) => builder =>
    {
        builder.OpenComponent<SylanexGridCell<poitem>>(0);
        builder.AddComponentParameter(1, "Item", item);
        builder.AddComponentParameter(2, "Field", property);
        builder.AddComponentParameter(3, "ChildContent", MarkLine(item, property, display));
        builder.AddComponentParameter(4, "Editor", MarkLine(item, property, editor));
        builder.CloseComponent();
    };

    /// <summary>
    /// Takes the reveal flag at the time of rendering, so the mark changes only on a render after
    /// SavePo.
    /// </summary>
    private RenderFragment MarkLine(poitem item, string property, RenderFragment content) => builder =>
    {
        builder.OpenComponent<PoLineMark>(0);
        builder.AddComponentParameter(1, "Item", item);
        builder.AddComponentParameter(2, "Property", property);
        builder.AddComponentParameter(3, "Reveal", _revealLineErrors);
        builder.AddComponentParameter(4, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Shared decimal editor for the cost, subtotal and weight columns.
    /// </summary>
    private RenderFragment NumberEditor(decimal value, Func<decimal, Task> changed, string format, string label) => builder =>
    {
        builder.OpenComponent<SylanexNumberCell>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, changed));
        builder.AddComponentParameter(3, "Format", format);
        builder.AddComponentParameter(4, "Label", label);
        builder.CloseComponent();
    };

    /// <summary>
    /// Shared text editor for the heat, job and notes columns.
    /// </summary>
    private RenderFragment TextEditor(string? value, Func<string, Task> changed, string label) => builder =>
    {
        builder.OpenComponent<SylanexTextCell>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        builder.CloseComponent();
    };

    /// <summary>
    /// CreateValue returns the typed text unchanged, so values that are not among the suggestions
    /// are accepted as typed. Up to 25 suggestions are shown. A key is set only when one is given;
    /// the Type column passes none.
    /// </summary>
    private RenderFragment SuggestEditor(string? value, Func<string, Task> changed,
        Func<string, CancellationToken, Task<IEnumerable<string>>> search, string? key) => builder =>
    {
        builder.OpenComponent<SylanexAutocompleteCell<string>>(0);
        builder.AddComponentParameter(1, "CreateValue", new Func<string, string>(text => text));
        builder.AddComponentParameter(2, "MaxItems", 25);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        builder.AddComponentParameter(5, "SearchFunc", search);
        if (key != null)
            builder.SetKey(key);
        builder.CloseComponent();
    };

    /// <summary>
    /// A region lets callers place a message with one sequence number.
    /// </summary>
    private static void RenderMessage(RenderTreeBuilder builder, int sequence, string cssClass, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Class", cssClass);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Blazor leaves out the disabled attribute when the value is false. The icon is inserted as
    /// raw markup, and the save marker is added only for the Save button.
    /// </summary>
    private static void AddToolButton(RenderTreeBuilder builder, int sequence, string cssClass, string title, string label,
        bool disabled, EventCallback<MouseEventArgs> onClick, string icon, bool saveTarget = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", label);
        if (saveTarget)
            builder.AddAttribute(5, "data-sylanex-save", "true");
        builder.AddAttribute(6, "disabled", disabled);
        builder.AddAttribute(7, "onclick", onClick);
        builder.AddMarkupContent(8, icon);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A menu entry with plain text and a click handler, wrapped in its own region.
    /// </summary>
    private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudMenuItem>(0);
        builder.AddComponentParameter(1, "OnClick", onClick);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The icons below are inline SVG markup inserted through AddMarkupContent. Most fill with
    /// currentColor and so take the button's text color; the copy and paste icons set fixed fills
    /// instead.
    /// </summary>
    private const string SaveIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M5.3999969,24.699982L5.3999969,27.899994 26.199997,27.899994 26.199997,24.699982z M8.2999927,0L12.299995,0 12.299995,8.1000061 8.2999927,8.1000061z M0,0L5.2999908,0 5.2999908,9.7999878 26.199997,9.7999878 26.199997,0 31.700001,0 31.700001,32 0,32z\" /></svg>";

    private const string AddIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" /></svg>";

    private const string PrintIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M10,24L20,24 20,26 10,26z M10,20L22,20 22,22 10,22z M8,18L8,30 24,30 24,18z M28,10.400009C27.100006,10.400009 26.400024,11.100006 26.400024,12 26.400024,12.900009 27.100006,13.600006 28,13.600006 28.900024,13.600006 29.600006,12.900009 29.600006,12 29.600006,11.100006 28.900024,10.400009 28,10.400009z M2,8L30,8C31.100006,8,32,8.9000092,32,10L32,22C32,23.100006,31.100006,24,30,24L26,24 26,30C26,31.100006,25.100006,32,24,32L8,32C6.9000244,32,6,31.100006,6,30L6,24 2,24C0.90002441,24,0,23.100006,0,22L0,10C0,8.9000092,0.90002441,8,2,8z M8,0L24,0C25.100006,0,26,0.90000916,26,2L26,6 24,6 24,2 8,2 8,6 6,6 6,2C6,0.90000916,6.9000244,0,8,0z\" /></svg>";

    private const string EmailIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M24.622986,7.7760085L28.311951,10.965983 32,14.155989 28.311951,17.345995 24.622986,20.535999 24.622986,16.44899 16.54895,16.44899 16.54895,11.763012 24.622986,11.763012z M0,1.7939777L5.3839722,7.0779795 11.36499,12.960004 17.345947,7.0779795 22.729004,1.7939777 22.729004,10.766002 15.252991,10.766002 15.252991,16.748001 0,16.748001z M1.3959961,0L11.464966,0 21.532959,0 16.448975,5.0839895 11.36499,10.168009 6.3799438,5.0839895z\" /></svg>";

    private const string ShowMoreIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M0,14.600012L32,14.600012 32,19.9 0,19.9z M13.700012,0L18.299988,0 18.299988,7.1999843 22.899994,7.1999843 16,12.899998 9.1000061,7.1999843 13.700012,7.1999843z\" /></svg>";

    private const string ClearIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M7.1999998,0L16,8.7999997 24.799999,0 32,7.1999998 23.2,16 32,24.799999 24.799999,32 16,23.2 7.1999998,32 0,24.799999 8.7999997,16 0,7.1999998z\" /></svg>";

    private const string EditVendorIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.286 -1.286 34.728 34.728\"><path fill=\"currentColor\" d=\"M1.867051,22.668933L9.3319602,30.132003 0,31.998993z M18.662943,5.8707967L26.128829,13.335851 11.199011,28.266969 3.7330038,20.800907z M25.196997,0C25.605364,-6.895516E-08,26.013352,0.15525171,26.324872,0.46575543L31.532841,5.6748109C32.155762,6.297802,32.155762,7.3078194,31.532841,7.9318176L27.994782,11.470847 20.53085,4.0047846 24.066832,0.46575543C24.379879,0.15525171,24.788628,-6.895516E-08,25.196997,0z\" /></svg>";

    private const string ShipToIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M0,12.400006L8.5,12.400006 8.5,26.599999 0,26.599999z M21.600006,0L32,12.3 32,26.599999 23.5,26.599999 23.5,17.999995 19.100006,17.999995 19.100006,26.599999 10.699982,26.599999 10.699982,12.3z M18.100006,0L9.3999939,9.9000072 0,9.9000072 7.6999817,0.1000061z\" /></svg>";

    private const string RecalcIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.572624,14.878349 L16.572624,17.88599 C17.458042,17.698502 17.900749,17.237589 17.900749,16.503256 17.900749,15.888708 17.458042,15.347073 16.572624,14.878349 z M1.6819987,14.044979 L9.8970003,17.370966 6.3769975,19.284967 C8.2400036,22.789972 11.896001,25.193962 16.141994,25.193962 20.631998,25.193962 24.487993,22.521967 26.233004,18.687983 L29.466995,18.687983 C27.558001,24.216972 22.313997,28.208 16.141994,28.208 10.761998,28.208 6.0890031,25.17498 3.7130041,20.731012 L0,22.747004 z M15.611688,9.5973997 C15.221062,9.6755209 14.911166,9.8421783 14.682,10.097371 14.452833,10.352566 14.33825,10.662444 14.33825,11.027006 14.33825,11.412401 14.432,11.727488 14.6195,11.972264 14.807,12.217043 15.137729,12.464424 15.611688,12.71441 z M15.611688,6.7459998 L16.572624,6.7459998 16.572624,8.1209221 C17.666374,8.1521702 18.421583,8.2979956 18.838249,8.5583963 L18.838249,10.230176 C18.270542,9.8135338 17.515333,9.5895882 16.572624,9.5583401 L16.572624,13.159697 C17.718458,13.690917 18.502312,14.206512 18.924187,14.706484 19.346062,15.206455 19.556999,15.771527 19.556999,16.401699 19.556999,17.16728 19.293978,17.807869 18.767937,18.323465 18.241896,18.839062 17.510124,19.167168 16.572624,19.307785 L16.572624,21.003 15.611688,21.003 15.611688,19.370281 C14.455438,19.370281 13.515333,19.146334 12.791374,18.698444 L12.791374,16.956356 C13.109083,17.232382 13.540072,17.46414 14.084344,17.651628 14.628614,17.839117 15.137729,17.932863 15.611688,17.932863 L15.611688,14.456498 C14.382521,13.888823 13.586947,13.365415 13.224969,12.886275 12.862989,12.407136 12.682,11.839459 12.682,11.183248 12.682,10.40725 12.958041,9.7367153 13.510125,9.1716433 14.062208,8.6065722 14.762729,8.2667475 15.611688,8.1521702 z M16.141994,0 C21.460993,1.3985937E-07 26.084002,2.9670098 28.485001,7.3259869 L32,5.3049912 30.530991,14.044979 22.236994,10.916013 25.860003,8.8339815 C23.983004,5.3789964 20.351999,3.0140069 16.141994,3.0140066 11.653997,3.0140069 7.7980022,5.6860032 6.0520005,9.5189791 L2.8190002,9.5189791 C4.728003,3.9899893 9.9719973,1.3985937E-07 16.141994,0 z\" /></svg>";

    private const string DeleteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

    private const string CopyIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></svg>";

    private const string PasteIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><defs><mask id=\"scPasteFront\" maskUnits=\"userSpaceOnUse\"><rect x=\"-8\" y=\"-8\" width=\"50\" height=\"50\" fill=\"black\"/><path d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z\" fill=\"white\" stroke=\"white\" stroke-width=\"3.8\" stroke-linejoin=\"round\"/><path d=\"M15.6,9.2 L11.6,12.6 L8.4,16.7 L14.2,16.7 L14.8,13.8 Z\" fill=\"white\"/></mask></defs><rect x=\"0\" y=\"0\" width=\"21.7\" height=\"27.08\" rx=\"2.15\" fill=\"#383434\"/><rect x=\"1.9\" y=\"1.9\" width=\"17.9\" height=\"23.28\" rx=\"1.1\" fill=\"#8B5A2B\"/><rect x=\"6.7\" y=\"-1.05\" width=\"8.3\" height=\"4.85\" rx=\"0.75\" fill=\"#383434\"/><rect x=\"7.4\" y=\"-0.4\" width=\"6.9\" height=\"3.55\" rx=\"0.45\" fill=\"#C8C8C8\"/><rect x=\"9.75\" y=\"0.4\" width=\"2.2\" height=\"1.85\" rx=\"0.28\" fill=\"#383434\"/><g mask=\"url(#scPasteFront)\"><path fill=\"#FFFFFF\" d=\"M10.499459,0.84199134 C9.0701724,2.2346294 7.3978146,3.3773586 5.9020563,4.6861472 4.2924284,6.0945716 3.2554752,8.055304 1.66829,9.54329 0.85005834,10.310382 0.90618966,11.334458 0.70725108,12.478355 0.47168089,13.832884 0.78517316,15.241141 0.78517316,16.634199 0.78517316,18.070567 0.81393675,19.478448 0.91504329,20.893939 0.97917793,21.791824 1.0751236,22.707328 1.2527056,23.595238 1.4876321,24.76987 1.2138578,25.203665 2.655303,25.647186 3.6095868,25.940812 4.6701591,25.595238 5.66829,25.595238 6.4587971,25.595238 6.7686754,25.678033 7.5643939,25.958874 7.9296808,26.087799 8.2916667,25.957234 8.2916667,26.530303 8.2916667,27.121477 8.2831894,27.877256 8.4475108,28.452381 8.6534919,29.173315 8.2674873,29.804825 8.8630952,30.400433 9.647582,31.18492 10.355728,31.179654 11.590368,31.179654 12.716494,31.179654 13.854705,31.313596 14.966991,31.101732 16.585855,30.793377 18.2759,30.146723 19.954004,30.426407 20.796984,30.566904 21.539684,30.695333 22.395563,30.634199 23.018847,30.589679 23.28228,30.633281 23.746212,30.036797 24.324858,29.292823 24.291667,28.811961 24.291667,27.751082 24.291667,26.379081 24.499459,25.021353 24.499459,23.67316 24.499459,21.045321 24.32745,18.440219 24.109848,15.829004 24.025737,14.819668 23.92803,13.773433 23.92803,12.764069 23.92803,12.34555 23.87612,11.959177 23.824134,11.54329 23.718841,10.700947 24.280283,10.849701 22.941017,10.738095 22.475499,10.699302 21.93221,10.536402 21.512446,10.296537 20.741123,9.8557807 20.580547,9.3671558 20.473485,8.2965368 20.274776,6.3094495 20.210737,4.2834175 20.0579,2.2965368 19.963957,1.0752719 20.319497,1.0757576 18.187771,1.0757576 16.904532,1.0757576 15.65227,0.89393939 14.369589,0.89393939 13.085768,0.89393939 11.790121,0.84199134 10.499459,0.84199134 z\"/><path fill=\"#383434\" d=\"M15.844,11.559021 L15.844,15.695984 C15.844,15.695984 15.764998,18.413025 12.761999,18.177002 L9.253997,18.194031 9.253997,29.643982 C9.253997,29.908997 9.4619972,30.117004 9.7219984,30.117004 L22.904995,30.117004 C23.163998,30.117004 23.371998,29.90802 23.371998,29.643982 L23.374996,29.643982 23.374996,12.026978 C23.374996,11.768982 23.166996,11.559021 22.906994,11.559021 z M10.267996,2.28302 L10.267996,7.3029785 C10.267996,7.3029785 10.176001,10.598999 6.5360023,10.315002 L2.2779993,10.333008 2.2779993,24.223022 C2.2779995,24.536987 2.5360028,24.79303 2.8560022,24.79303 L7.368003,24.79303 7.368003,17.700012 13.235998,11.47998 13.251997,11.47998 14.971998,9.6740112 19.405996,9.6740112 19.405996,2.8499756 C19.405996,2.5369873 19.151999,2.28302 18.835997,2.28302 z M9.2209999,0 L18.837996,0 C19.706138,0 20.484083,0.38710905 21.008317,0.99748696 21.436973,1.4965802 21.695997,2.1449507 21.695997,2.8530273 L21.695997,9.677002 22.902996,9.677002 22.905995,9.6749878 C24.202999,9.6749878 25.258999,10.728027 25.258999,12.028015 L25.258999,29.643982 C25.258999,30.945984 24.202999,32 22.905995,32 L9.7229978,32 C8.4230033,32 7.3690025,30.944031 7.3690025,29.643982 L7.3690025,27.078003 2.8570017,27.078003 C1.2770001,27.078003 -1.3611906E-07,25.798035 1.4210855E-14,24.221985 L1.4210855E-14,9.7319946 7.1129981,2.1940308 7.140998,2.1940308 z\"/></g></svg>";

    private const string MoveUpIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";

    private const string MoveDownIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"translate(0,19.745) scale(1,-1)\" d=\"M16.261993,0L16.359985,0.065002445 16.454987,0 16.48999,0.15399169 32,11.294986 32,19.745 16.359985,8.5149861 0,19.745 0,11.294986 16.22699,0.15399169z\" /></svg>";

    private const string ExpandIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M8.4659838,0L10.775004,2.6849981 6.4569978,7.7059954 25.508975,7.7059954 21.228001,2.722962 23.534977,0.037963866 29.694001,7.2089861 29.696991,7.2089861 32,9.89197 29.692994,12.578006 23.534977,19.744999 21.228001,17.061955 25.852999,11.678958 6.1840028,11.678958 10.771983,17.018009 8.4650073,19.703007 2.3079977,12.535953 0,9.8509544 2.3050069,7.1690081z\" /></svg>";

    private const string ToolsIcon = "<svg viewBox=\"0 0 32 32\" aria-hidden=\"true\"><path fill=\"currentColor\" d=\"M9.7000122,0L16.600006,1.6000004 11.100006,6.3999721 17.100006,13.099962 20.600006,9.5999738 20.5,9.3999626C20.299988,8.8999635 20.200012,8.2999603 20.200012,7.6999861 20.200012,4.4999849 22.799988,1.8999874 26,1.8999873 26.600006,1.8999874 27.100006,1.9999931 27.600006,2.0999989L24,3.8999805 24.600006,8.8999635 29.5,9.6999799 31.399994,6.0999858C31.899994,6.4999782 32,6.9999763 32,7.5999805 32,10.799952 29.399994,13.399949 26.200012,13.399949 25.299988,13.399949 24.399994,13.199968 23.700012,12.799945L23.600006,12.699969 20,16.299933 28.399994,25.699927 30.600006,28.099913C31.399994,28.999903 31.399994,30.399893 30.399994,31.299883 29.5,32.099898 28.100006,32.099898 27.200012,31.099901L26.5,30.299887 26.299988,30.099905 24.299988,27.899901C24.200012,27.799895,24.200012,27.799895,24.200012,27.699919L16.700012,19.399929 12.299988,23.699932 12.399994,23.899914C12.600006,24.499918 12.799988,25.199928 12.799988,25.899906 12.799988,29.099909 10.200012,31.699906 7,31.699906 6.3999939,31.699906 5.8999939,31.599901 5.3999939,31.499895L9,29.699913 8.3999939,24.69993 3.2999878,23.99992 1.3999939,27.599915C1.2000122,27.099915 1.2000122,26.499911 1.2000122,25.899906 1.2000122,22.699936 3.7999878,20.09994 7,20.09994 7.7999878,20.09994 8.6000061,20.299919 9.2999878,20.599938L9.3999939,20.699944 13.899994,16.299933 7.8999939,9.4999677 4,12.89995 0,8.5999777z\"></path></svg>";

    private const string SelectRowIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M30.49788,3.0910078L31.999873,4.4820083 14.811948,23.051016 5.3329883,12.811012 6.8339816,11.420011 14.811948,20.040014z M14.574,0C18.976962,-9.4518327E-08,22.927043,2.0010055,25.600997,5.1530112L24.241986,6.6220044 24.163007,6.6220044C21.862954,3.8280002 18.419955,2.0460189 14.574,2.0460192 7.6670061,2.0460189 2.0460241,7.7830141 2.0460244,14.835011 2.0460241,21.887985 7.6670061,27.624981 14.574,27.624981 21.480996,27.624981 27.101001,21.887985 27.101001,14.835011 27.101001,14.125996 27.041064,13.431997 26.92998,12.754995L28.617971,10.930992C28.954032,12.176993 29.148002,13.482992 29.148002,14.835011 29.148002,23.016004 22.610026,29.670999 14.574,29.670999 6.5379754,29.670999 0,23.016004 0,14.835011 0,6.6549939 6.5379754,-9.4518327E-08 14.574,0z\" /></svg>";
}
