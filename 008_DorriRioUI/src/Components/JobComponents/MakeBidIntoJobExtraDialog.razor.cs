/*
 * Turns a bid into a job extra in two phases. On open, it asks the view model to stage an extra,
 * then waits for that staging's prices to load. Confirm checks the scope and commits; Cancel hands
 * the staging back. _staging carries the staged extra, scope name, prices and total between these
 * steps, and nothing renders until it is set. A successful commit closes the dialog with the
 * committed extra as its result. A null commit result and the Cancel button both call
 * CancelJobExtraFromBid, but only Cancel closes the dialog.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents;

public class MakeBidIntoJobExtraDialog : ComponentBase {
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public JobInfoViewModel VM { get; set; } = null!;
    [Parameter] public bid Bid { get; set; } = null!;

    /// <summary>
    /// Null until OnInitializedAsync stores a staging. Cancel and Confirm use it with ! because
    /// their buttons only render once it is set.
    /// </summary>
    private CreateJobFromBidViewModel? _staging;
    /// <summary>
    /// True while the commit is awaited. It disables both buttons and swaps the confirm label for a
    /// spinner.
    /// </summary>
    private bool _submitting;
    /// <summary>
    /// The message paired with _hasScopeError, which turns on the field's error state. Confirm
    /// clears both at the start of every attempt.
    /// </summary>
    private string? _scopeError;
    private bool _hasScopeError;

    protected override async Task OnInitializedAsync() {
        var staging = VM.BeginJobExtraFromBid(Bid);
        // No CancelJobExtraFromBid call happens on this path because there is no staging to hand
        // back.
        if (staging == null) {
            // Nothing was staged — just dismiss.
            MudDialog.Cancel();
            return;
        }
        _staging = staging;
        // The dialog renders while this await is pending. IsLoaded is false then, so the progress
        // bar shows and Confirm stays disabled until the prices arrive.
        await _staging.LoadPricesAsync();
    }

    private void Cancel() {
        // Hands both the staged extra and its staging model back to the view model before the
        // dialog closes as cancelled.
        VM.CancelJobExtraFromBid(_staging!.Extra, _staging);
        MudDialog.Cancel();
    }

    private async Task Confirm() {
        _scopeError = null;
        _hasScopeError = false;

        // Whitespace-only text counts as empty. For example, "   " sets the error and returns
        // before anything is committed or _submitting is set.
        if (string.IsNullOrWhiteSpace(_staging!.ScopeName)) {
            _scopeError = "Scope is required.";
            _hasScopeError = true;
            return;
        }

        // Set before the await so the render during the commit disables both buttons and shows
        // "Creating...".
        _submitting = true;
        try {
            // Only the committed value is trimmed; the text field keeps what was typed. For
            // example, "  Add gate " commits as "Add gate".
            var committed = await VM.ConfirmJobExtraFromBidAsync(Bid, _staging.Extra, _staging.ScopeName.Trim());
            // On null, the staged extra goes back through CancelJobExtraFromBid, but the dialog
            // stays open.
            if (committed != null)
                MudDialog.Close(DialogResult.Ok(committed)); // returns Result.Data = the committed extra
            else
                VM.CancelJobExtraFromBid(_staging.Extra, _staging);
        }
        finally {
            // Runs even when the commit throws, so the buttons enable again.
            _submitting = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        // The nested fragments capture this non-null local. Nothing renders before staging exists,
        // including when initialization cancelled the dialog because nothing was staged.
        var staging = _staging;
        if (staging is null) return;

        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title => {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text => {
                text.AddContent(5, "Create Job Extra from Bid ");
                text.AddContent(6, Bid.number);
            }));
            title.CloseComponent();
        }));
        builder.AddAttribute(7, "DialogContent", (RenderFragment)(content => {
            content.OpenComponent<MudStack>(8);
            content.AddComponentParameter(9, "Spacing", 3);
            content.AddComponentParameter(10, "Style", "min-width: 640px;");
            content.AddAttribute(11, "ChildContent", (RenderFragment)(stack => {
                stack.OpenComponent<MudTextField<string>>(12);
                stack.AddComponentParameter(13, "Label", "Scope");
                stack.AddComponentParameter(14, "Lines", 3);
                stack.AddComponentParameter(15, "AutoGrow", true);
                stack.AddComponentParameter(16, "Required", true);
                stack.AddComponentParameter(17, "Error", _hasScopeError);
                stack.AddComponentParameter(18, "ErrorText", _scopeError);
                stack.AddComponentParameter(19, "Value", staging.ScopeName);
                // Writes straight into the staging model, which is where Confirm reads the scope
                // from.
                stack.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { staging.ScopeName = value; }));
                stack.CloseComponent();

                // There are three outcomes. While loading, a progress bar shows; once loaded with
                // prices, the grid and total show; once loaded with no prices, only the scope
                // field remains.
                if (!staging.IsLoaded) {
                    stack.OpenComponent<MudProgressLinear>(21);
                    stack.AddComponentParameter(22, "Indeterminate", true);
                    stack.AddComponentParameter(23, "Class", "my-2");
                    stack.CloseComponent();
                }
                else if (staging.Prices.Count > 0) {
                    stack.OpenComponent<SylanexDataGrid<jobExtraPrice>>(24);
                    stack.AddComponentParameter(25, "GridStateKey", "make-bid-into-job-extra");
                    stack.AddComponentParameter(26, "Items", staging.Prices);
                    stack.AddAttribute(27, "Columns", (RenderFragment)(columns => {
                        columns.OpenComponent<PropertyColumn<jobExtraPrice, string>>(28);
                        columns.AddComponentParameter(29, "Property", (Expression<Func<jobExtraPrice, string>>)(p => p.Name));
                        columns.AddComponentParameter(30, "Title", "Name");
                        columns.CloseComponent();

                        // Each call gets its own outer sequence number. The helper opens a region,
                        // so its inner numbers can restart at 0 without clashing with the
                        // surrounding columns.
                        AddCheckColumn(columns, 31, "Is Base", p => p.IsBase);
                        AddCheckColumn(columns, 32, "In Base", p => p.IncludeInBase);
                        AddCheckColumn(columns, 33, "FOB", p => p.fob);
                        AddCheckColumn(columns, 34, "Active", p => p.IsActive);

                        columns.OpenComponent<PropertyColumn<jobExtraPrice, decimal>>(35);
                        columns.AddComponentParameter(36, "Property", (Expression<Func<jobExtraPrice, decimal>>)(p => p.DisplayPrice));
                        columns.AddComponentParameter(37, "Title", "Total");
                        columns.AddComponentParameter(38, "Format", "C");
                        columns.CloseComponent();

                        columns.OpenComponent<PropertyColumn<jobExtraPrice, string>>(39);
                        columns.AddComponentParameter(40, "Property", (Expression<Func<jobExtraPrice, string>>)(p => p.JobType));
                        columns.AddComponentParameter(41, "Title", "Job Type");
                        columns.CloseComponent();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(42);
                    stack.AddComponentParameter(43, "Typo", Typo.subtitle1);
                    stack.AddComponentParameter(44, "Align", Align.Right);
                    stack.AddAttribute(45, "ChildContent", (RenderFragment)(total => {
                        total.AddContent(46, "Total: ");
                        // Uses the current culture's currency format, matching the grid's "C"
                        // Total column.
                        total.AddContent(47, staging.Total.ToString("C"));
                    }));
                    stack.CloseComponent();
                }
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(48, "DialogActions", (RenderFragment)(actions => {
            actions.OpenComponent<MudButton>(49);
            actions.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddComponentParameter(51, "Disabled", _submitting);
            actions.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(54);
            actions.AddComponentParameter(55, "Color", Color.Primary);
            actions.AddComponentParameter(56, "Variant", Variant.Filled);
            actions.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            // Confirm is also disabled while prices load; Cancel is disabled only while
            // submitting.
            actions.AddComponentParameter(58, "Disabled", _submitting || !staging.IsLoaded);
            actions.AddAttribute(59, "ChildContent", (RenderFragment)(button => {
                if (_submitting) {
                    button.OpenComponent<MudProgressCircular>(60);
                    button.AddComponentParameter(61, "Class", "ms-n1");
                    button.AddComponentParameter(62, "Size", Size.Small);
                    button.AddComponentParameter(63, "Indeterminate", true);
                    button.CloseComponent();
                    button.OpenComponent<MudText>(64);
                    button.AddComponentParameter(65, "Class", "ms-2");
                    button.AddAttribute(66, "ChildContent", (RenderFragment)(text => text.AddContent(67, "Creating...")));
                    button.CloseComponent();
                }
                else {
                    button.OpenComponent<MudText>(68);
                    button.AddAttribute(69, "ChildContent", (RenderFragment)(text => text.AddContent(70, "Create Job Extra")));
                    button.CloseComponent();
                }
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // Read-only checkbox column, sortable by its value.
    private static void AddCheckColumn(RenderTreeBuilder builder, int sequence, string title, Func<jobExtraPrice, bool> value) {
        // The region gives this helper its own sequence space, which is why the inner components
        // start again at 0 and why several calls can share one parent fragment.
        builder.OpenRegion(sequence);
        builder.OpenComponent<TemplateColumn<jobExtraPrice>>(0);
        builder.AddComponentParameter(1, "Title", title);
        // Boxes the bool so it fits SortBy's object-returning delegate; sorting and the checkbox
        // read the same value.
        builder.AddComponentParameter(2, "SortBy", (Func<jobExtraPrice, object>)(p => value(p)));
        builder.AddComponentParameter(3, "Filterable", false);
        builder.AddComponentParameter(4, "CellTemplate", (RenderFragment<CellContext<jobExtraPrice>>)(context => cell => {
            cell.OpenComponent<SylanexCheckCell>(0);
            // Evaluated per cell against that cell's row, then shown as a labelled check cell.
            cell.AddComponentParameter(1, "Value", value(context.Item));
            cell.AddComponentParameter(2, "Label", title);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
