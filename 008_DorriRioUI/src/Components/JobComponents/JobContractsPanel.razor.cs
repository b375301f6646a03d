/*
 * Shows a job's contracts (change orders) from an IJobContractsScreen view model as an editable
 * grid. A toolbar adds, deletes or imports contracts, a warning alert shows any import message,
 * and a totals summary sits below the grid. Each editable cell turns a user edit into a Set* call
 * on this class. That call writes the row only when the value really changed, then asks the view
 * model to commit it. Selection is held by the view model: the grid reports its current row to
 * OnSelected. The toolbar, the grid binding and the attachment button all read or set that same
 * SelectedContract.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Attachments;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Jobs;
using SortDirection = MudBlazor.SortDirection;

namespace Dorririo.UI.Components.JobComponents;

public class JobContractsPanel : ViewModelComponentBase<IJobContractsScreen>
{
    /// <summary>
    /// Selection set passed to the grid and replaced whenever the grid reports a new one;
    /// single-row selection is turned off, so the current row comes through CurrentItem instead.
    /// </summary>
    private System.Collections.Generic.HashSet<IJobChangeOrder> _selected = new();

    /// <summary>
    /// Inline column styles: width:1% with nowrap makes each column shrink to its content, and the
    /// min-width keeps it from collapsing below a readable size.
    /// </summary>
    private const string TextCol = "width:1%;white-space:nowrap;min-width:6rem";
    private const string DescriptionCol = "width:1%;white-space:nowrap;min-width:12rem";
    private const string MoneyCol = "width:1%;white-space:nowrap;min-width:6.75rem;text-align:right";
    private const string AttachCol = "width:1%;white-space:nowrap;min-width:3.5rem";

    /// <summary>
    /// Falls back to an empty sequence so the grid and the footer totals can enumerate it safely
    /// before a view model is attached.
    /// </summary>
    private IEnumerable<IJobChangeOrder> Rows => VM?.ChangeOrders ?? Enumerable.Empty<IJobChangeOrder>();

    /// <summary>
    /// Runs whenever a view model is attached. It registers the change-order collection and the job
    /// with the base class's ObservePath. Nothing is registered while VM is null.
    /// </summary>
    protected override void OnViewModelChanged()
    {
        if (VM == null) return;
        ObservePath<IEnumerable<IJobChangeOrder>>(() => VM.ChangeOrders);
        ObservePath<INotifyPropertyChanged>(() => VM.Job);
    }

    /// <summary>
    /// Called by the grid's CurrentItemChanged. Re-reporting the row that is already current is
    /// skipped by reference, so the view model's setter is not run again for no change. A null item
    /// is passed through and clears the selection.
    /// </summary>
    private void OnSelected(IJobChangeOrder? item)
    {
        if (VM == null || ReferenceEquals(VM.SelectedContract, item)) return;
        VM.SelectedContract = item;
    }

    /// <summary>
    /// Makes the clicked contract the current one first, so the toolbar's delete target matches the
    /// row whose attachments are shown. If the view model has no attachment source for it, no
    /// dialog opens. After the dialog closes, StateHasChanged re-renders so the row's attachment
    /// count and icon are computed again.
    /// </summary>
    private async Task OpenAttachments(IJobChangeOrder contract)
    {
        if (VM == null) return;
        VM.SelectedContract = contract;
        IAttachmentDialogSource? source = VM.GetContractAttachments(contract);
        if (source == null) return;

        DialogParameters<AttachmentDialog> parameters = new()
        {
            { dialog => dialog.Item, source },
        };
        IDialogReference dialog = await Dialogs.ShowAsync<AttachmentDialog>(
            "Attachments", parameters, AttachmentDialog.Options());
        await dialog.Result;
        StateHasChanged();
    }

    /// <summary>
    /// Shared commit path for the text columns. A null value becomes an empty string, and the
    /// current value is compared ordinally, case included. Example: a field that is null and an
    /// editor value of "" give next = "", which is not ordinally equal to null, so "" is written
    /// and committed; "A1" replaced by "A1" returns early with no commit.
    /// </summary>
    private void SetText(IJobChangeOrder contract, string? value, Func<string?> current, Action<string?> assign)
    {
        string next = value ?? string.Empty;
        if (string.Equals(current(), next, StringComparison.Ordinal)) return;
        assign(next);
        // The row is written even without a view model; only the commit is skipped when VM is
        // null.
        VM?.CommitContractEdit(contract);
    }

    /// <summary>
    /// Decimal equality ignores scale, so an editor value of 10.00 against a stored 10.0 counts as
    /// unchanged and nothing is committed.
    /// </summary>
    private void SetPrice(IJobChangeOrder contract, decimal value)
    {
        if (contract.Price == value) return;
        contract.Price = value;
        VM?.CommitContractEdit(contract);
    }

    /// <summary>
    /// A cleared date picker (null) is stored as default(DateTime). The date cell treats that same
    /// value as "no date", so clearing and then showing a row round-trips to the placeholder.
    /// </summary>
    private void SetDate(IJobChangeOrder contract, DateTime? value)
    {
        DateTime next = value ?? default;
        if (contract.Date == next) return;
        contract.Date = next;
        VM?.CommitContractEdit(contract);
    }

    [Microsoft.AspNetCore.Components.Inject]
    private IDialogService Dialogs { get; set; } = null!;

    /// <summary>
    /// Without a view model only a notice is rendered and the method returns. The toolbar, grid and
    /// summary builders all rely on this early return when they use VM!.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (VM == null)
        {
            __builder.OpenComponent<MudText>(0);
            __builder.AddComponentParameter(1, "Class", "pa-4");
            __builder.AddComponentParameter(2, "ChildContent", new RenderFragment(text => text.AddContent(3, "Job contracts are not loaded.")));
            __builder.CloseComponent();
            return;
        }

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "je-page jc-page");

        BuildToolbar(__builder);

        // The alert is omitted when the import message is null, empty or only whitespace.
        if (!string.IsNullOrWhiteSpace(VM.ContractImportMessage))
        {
            __builder.OpenComponent<MudAlert>(6);
            __builder.AddComponentParameter(7, "Severity", Severity.Warning);
            __builder.AddComponentParameter(8, "role", "status");
            __builder.AddComponentParameter(9, "Class", "jc-import-message");
            __builder.AddComponentParameter(10, "ChildContent", new RenderFragment(alert => alert.AddContent(11, VM.ContractImportMessage)));
            __builder.CloseComponent();
        }

        BuildGrid(__builder);
        __builder.AddMarkupContent(12, "\r\n\r\n        ");
        BuildSummary(__builder);

        __builder.CloseElement();
    }

    /// <summary>
    /// Add and import are both disabled when the screen reports that it cannot create. Delete is
    /// disabled until a contract is current. The click handlers are view model methods bound
    /// directly through EventCallback.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        IJobContractsScreen screen = VM!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "po-topbar sc-menu-bar je-topbar");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "po-tool po-tool-primary");
        builder.AddAttribute(5, "title", "Add contract");
        builder.AddAttribute(6, "aria-label", "Add contract");
        builder.AddAttribute(7, "disabled", !screen.CanCreate);
        // EventCallback.Factory.Create with this as receiver makes Blazor re-render the panel
        // after the view model method runs.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, screen.NewJobContract));
        builder.AddContent(9, new MarkupString("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" /></svg>"));
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n            ");

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "po-tool");
        builder.AddAttribute(14, "title", "Delete contract");
        builder.AddAttribute(15, "aria-label", "Delete contract");
        builder.AddAttribute(16, "disabled", screen.SelectedContract == null);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, screen.RemoveJobContract));
        builder.AddContent(18, new MarkupString("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>"));
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n            ");

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", "po-tool");
        builder.AddAttribute(23, "title", "Import contract PDF");
        builder.AddAttribute(24, "aria-label", "Import contract PDF");
        builder.AddAttribute(25, "disabled", !screen.CanCreate);
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, screen.ImportContractPdf));
        builder.OpenComponent<MudIcon>(27);
        builder.AddComponentParameter(28, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 7.5c0 .83-.67 1.5-1.5 1.5H9v2H7.5V7H10c.83 0 1.5.67 1.5 1.5v1zm5 2c0 .83-.67 1.5-1.5 1.5h-2.5V7H15c.83 0 1.5.67 1.5 1.5v3zm4-3H19v1h1.5V11H19v2h-1.5V7h3v1.5zM9 9.5h1v-1H9v1zM4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm10 5.5h1v-3h-1v3z\"/>");
        builder.AddComponentParameter(29, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Rows and SelectedContract are read on every render, so the grid follows the view model's
    /// collection and current row.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder builder)
    {
        IJobContractsScreen screen = VM!;

        builder.OpenComponent<SylanexDataGrid<IJobChangeOrder>>(0);
        builder.AddComponentParameter(1, "Class", "je-grid jc-grid");
        builder.AddComponentParameter(2, "Items", Rows);
        builder.AddComponentParameter(3, "CanEdit", true);
        builder.AddComponentParameter(4, "MultiSelection", false);
        builder.AddComponentParameter(5, "Filterable", false);
        builder.AddComponentParameter(6, "Virtualize", false);
        // Virtualization is off, the page size is set to 10000 and the pager content is null.
        // Together these show every row on one page, up to 10000 rows.
        builder.AddComponentParameter(7, "RowsPerPage", 10000);
        builder.AddComponentParameter(8, "PagerContent", null);
        builder.AddComponentParameter(9, "CurrentItem", screen.SelectedContract);
        // The current-row binding is two-way: the grid receives SelectedContract and reports
        // changes back through OnSelected.
        builder.AddComponentParameter(10, "CurrentItemChanged", EventCallback.Factory.Create<IJobChangeOrder>(this, OnSelected));
        builder.AddComponentParameter(11, "SortMode", SortMode.Single);
        builder.AddComponentParameter(12, "SelectedItems", _selected);
        builder.AddComponentParameter(13, "SelectedItemsChanged", EventCallback.Factory.Create<System.Collections.Generic.HashSet<IJobChangeOrder>>(this, selected => _selected = selected));
        builder.AddComponentParameter(14, "Columns", new RenderFragment(BuildColumns));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each column renders its cells through a template that owns both display and editing. Each
    /// sortable column sorts by the same property its cell shows, so sort order follows the
    /// displayed values.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(0);
        builder.AddComponentParameter(1, "Title", "Contract #");
        builder.AddComponentParameter(2, "Sortable", true);
        builder.AddComponentParameter(3, "SortBy", new Func<IJobChangeOrder, object>(c => c.CONumber));
        // Cells do their own editing through SylanexGridCell templates, so the column-level Editable
        // flag stays off while CanEdit is on for the grid.
        builder.AddComponentParameter(4, "Editable", false);
        builder.AddComponentParameter(5, "CellStyle", TextCol);
        builder.AddComponentParameter(6, "HeaderStyle", TextCol);
        builder.AddComponentParameter(7, "FooterStyle", TextCol);
        // TextCell is reused for the three text columns. The field name, label and placeholder are
        // passed in, and read/write delegates give the column's property access. The last argument
        // selects a single-line or a wrapping editor.
        builder.AddComponentParameter(8, "CellTemplate", TextCell("CONumber", "Contract #", "Contract",
            c => c.CONumber, (c, value) => c.CONumber = value, false));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n                ");

        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(10);
        builder.AddComponentParameter(11, "Title", "Description");
        builder.AddComponentParameter(12, "Sortable", true);
        builder.AddComponentParameter(13, "SortBy", new Func<IJobChangeOrder, object>(c => c.Description));
        builder.AddComponentParameter(14, "Editable", false);
        builder.AddComponentParameter(15, "CellStyle", DescriptionCol);
        builder.AddComponentParameter(16, "HeaderStyle", DescriptionCol);
        builder.AddComponentParameter(17, "CellTemplate", TextCell("Description", "Description", "Description",
            c => c.Description, (c, value) => c.Description = value, true));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\r\n                ");

        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(20);
        builder.AddComponentParameter(21, "Title", "Amount");
        builder.AddComponentParameter(22, "Sortable", true);
        builder.AddComponentParameter(23, "SortBy", new Func<IJobChangeOrder, object>(c => c.Price));
        builder.AddComponentParameter(24, "Editable", false);
        builder.AddComponentParameter(25, "CellStyle", MoneyCol);
        builder.AddComponentParameter(26, "HeaderStyle", MoneyCol);
        builder.AddComponentParameter(27, "FooterStyle", MoneyCol);
        builder.AddComponentParameter(28, "CellClass", "je-col-money");
        builder.AddComponentParameter(29, "HeaderClass", "je-col-money");
        builder.AddComponentParameter(30, "FooterClass", "je-col-money");
        builder.AddComponentParameter(31, "CellTemplate", new RenderFragment<CellContext<IJobChangeOrder>>(PriceCell));
        // Footers are computed from Rows each time the grid renders. After an edit, the totals
        // reflect the committed values on the next render.
        builder.AddComponentParameter(32, "FooterTemplate", new RenderFragment<FooterContext<IJobChangeOrder>>(_ => footer =>
        {
            footer.OpenElement(0, "span");
            footer.AddAttribute(1, "class", "je-money");
            footer.AddContent(2, JobExtrasFormat.Footer(JobContractsTotals.Amount(Rows)));
            footer.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(33, "\r\n                ");

        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(40);
        builder.AddComponentParameter(41, "Title", "Date");
        builder.AddComponentParameter(42, "Sortable", true);
        builder.AddComponentParameter(43, "SortBy", new Func<IJobChangeOrder, object>(c => c.Date));
        // This is the only column with an initial sort direction, so rows start ordered by
        // ascending date.
        builder.AddComponentParameter(44, "InitialDirection", SortDirection.Ascending);
        builder.AddComponentParameter(45, "Editable", false);
        builder.AddComponentParameter(46, "CellClass", "sylanex-col-date");
        builder.AddComponentParameter(47, "HeaderClass", "je-date-cell sylanex-col-date");
        builder.AddComponentParameter(48, "CellTemplate", new RenderFragment<CellContext<IJobChangeOrder>>(DateCell));
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\r\n                ");

        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(50);
        builder.AddComponentParameter(51, "Title", "Job Prices");
        builder.AddComponentParameter(52, "Sortable", true);
        builder.AddComponentParameter(53, "SortBy", new Func<IJobChangeOrder, object>(c => c.JobPrices));
        builder.AddComponentParameter(54, "Editable", false);
        builder.AddComponentParameter(55, "CellStyle", TextCol);
        builder.AddComponentParameter(56, "HeaderStyle", TextCol);
        builder.AddComponentParameter(57, "CellTemplate", TextCell("JobPrices", "Job Prices", "Prices",
            c => c.JobPrices, (c, value) => c.JobPrices = value, false));
        builder.CloseComponent();
        builder.AddMarkupContent(58, "\r\n                ");

        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(60);
        builder.AddComponentParameter(61, "Title", "Difference");
        builder.AddComponentParameter(62, "Sortable", true);
        builder.AddComponentParameter(63, "SortBy", new Func<IJobChangeOrder, object>(c => c.JobPricesDifference));
        builder.AddComponentParameter(64, "Editable", false);
        builder.AddComponentParameter(65, "CellStyle", MoneyCol);
        builder.AddComponentParameter(66, "HeaderStyle", MoneyCol);
        builder.AddComponentParameter(67, "FooterStyle", MoneyCol);
        builder.AddComponentParameter(68, "CellClass", "je-col-money");
        builder.AddComponentParameter(69, "HeaderClass", "je-col-money");
        builder.AddComponentParameter(70, "FooterClass", "je-col-money");
        // Difference is shown read-only: its cell template has no editor, unlike the Amount
        // column.
        builder.AddComponentParameter(71, "CellTemplate", new RenderFragment<CellContext<IJobChangeOrder>>(context => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "je-money");
            cell.AddContent(2, JobExtrasFormat.Money(context.Item.JobPricesDifference));
            cell.CloseElement();
        }));
        builder.AddComponentParameter(72, "FooterTemplate", new RenderFragment<FooterContext<IJobChangeOrder>>(_ => footer =>
        {
            footer.OpenElement(0, "span");
            footer.AddAttribute(1, "class", "je-money");
            footer.AddContent(2, JobExtrasFormat.Footer(JobContractsTotals.Difference(Rows)));
            footer.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(73, "\r\n                ");

        builder.OpenComponent<TemplateColumn<IJobChangeOrder>>(80);
        builder.AddComponentParameter(81, "Title", "Attach");
        builder.AddComponentParameter(82, "Sortable", false);
        builder.AddComponentParameter(83, "Editable", false);
        builder.AddComponentParameter(84, "CellStyle", AttachCol);
        builder.AddComponentParameter(85, "HeaderStyle", AttachCol);
        builder.AddComponentParameter(86, "CellClass", "je-col-center");
        builder.AddComponentParameter(87, "HeaderClass", "je-col-center");
        builder.AddComponentParameter(88, "CellTemplate", new RenderFragment<CellContext<IJobChangeOrder>>(AttachCell));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one cell template per text column. SylanexGridCell receives the row and field name
    /// plus two fragments: ChildContent for display and Editor for editing. The read delegate is
    /// called when each fragment renders, so both see the current value. The editor's ValueChanged
    /// routes through SetText with closures over this row.
    /// </summary>
    private RenderFragment<CellContext<IJobChangeOrder>> TextCell(
        string field, string label, string placeholder,
        Func<IJobChangeOrder, string?> read, Action<IJobChangeOrder, string?> write, bool multiline)
        => context => builder =>
        {
            IJobChangeOrder item = context.Item;
            builder.OpenComponent<SylanexGridCell<IJobChangeOrder>>(0);
            builder.AddComponentParameter(1, "Item", item);
            builder.AddComponentParameter(2, "Field", field);
            builder.AddComponentParameter(3, "ChildContent", new RenderFragment(content =>
            {
                string? text = read(item);
                // Null, empty or whitespace-only text shows the placeholder in a placeholder span
                // instead of a blank cell.
                if (string.IsNullOrWhiteSpace(text))
                {
                    // The placeholder is inserted as raw markup, so the values passed in must be
                    // plain text without HTML special characters.
                    content.AddMarkupContent(4, $"<span class=\"je-placeholder\">{placeholder}</span>");
                    return;
                }
                content.OpenElement(5, "span");
                if (multiline) content.AddAttribute(6, "class", "je-wrap");
                content.AddContent(7, text);
                content.CloseElement();
            }));
            builder.AddComponentParameter(8, "Editor", new RenderFragment(editor =>
            {
                editor.OpenComponent<SylanexTextCell>(9);
                editor.AddComponentParameter(10, "Value", read(item));
                editor.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    v => SetText(item, v, () => read(item), value => write(item, value))));
                // Multiline columns get a two-line editor with fixed sizing. The je-wrap display
                // class above is added under the same flag.
                if (multiline)
                {
                    editor.AddComponentParameter(12, "Lines", 2);
                    editor.AddComponentParameter(13, "Sizing", InputSizing.Fixed);
                }
                editor.AddComponentParameter(14, "Label", label);
                editor.AddComponentParameter(15, "Placeholder", placeholder);
                editor.CloseComponent();
            }));
            builder.CloseComponent();
        };

    /// <summary>
    /// Shows the price through JobExtrasFormat.Money and edits it with a number editor. A change
    /// goes through SetPrice, which commits only a different value.
    /// </summary>
    private RenderFragment PriceCell(CellContext<IJobChangeOrder> context) => builder =>
    {
        IJobChangeOrder item = context.Item;
        builder.OpenComponent<SylanexGridCell<IJobChangeOrder>>(0);
        builder.AddComponentParameter(1, "Item", item);
        builder.AddComponentParameter(2, "Field", "Price");
        builder.AddComponentParameter(3, "ChildContent", new RenderFragment(content =>
        {
            content.OpenElement(4, "span");
            content.AddAttribute(5, "class", "je-money");
            content.AddContent(6, JobExtrasFormat.Money(item.Price));
            content.CloseElement();
        }));
        builder.AddComponentParameter(7, "Editor", new RenderFragment(editor =>
        {
            editor.OpenComponent<SylanexNumberCell>(8);
            editor.AddComponentParameter(9, "Value", item.Price);
            editor.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => SetPrice(item, v)));
            // C2 is the standard .NET currency format with two decimal places, applied with the
            // current culture.
            editor.AddComponentParameter(11, "Format", "C2");
            editor.AddComponentParameter(12, "Label", "Amount");
            editor.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// default(DateTime) is the "no date" value here. The display shows a placeholder for it and
    /// the editor receives null, matching SetDate, which stores default when the picker is cleared.
    /// </summary>
    private RenderFragment DateCell(CellContext<IJobChangeOrder> context) => builder =>
    {
        IJobChangeOrder item = context.Item;
        builder.OpenComponent<SylanexGridCell<IJobChangeOrder>>(0);
        builder.AddComponentParameter(1, "Item", item);
        builder.AddComponentParameter(2, "Field", "Date");
        builder.AddComponentParameter(3, "ChildContent", new RenderFragment(content =>
        {
            if (item.Date == default)
            {
                content.AddMarkupContent(4, "<span class=\"je-placeholder\">Date</span>");
                return;
            }
            content.OpenElement(5, "span");
            content.AddAttribute(6, "class", "je-date-text");
            content.AddContent(7, JobExtrasFormat.Date(item.Date));
            content.CloseElement();
        }));
        builder.AddComponentParameter(8, "Editor", new RenderFragment(editor =>
        {
            DateTime? value = item.Date == default ? null : item.Date;
            editor.OpenComponent<SylanexDateCell>(9);
            editor.AddComponentParameter(10, "Value", value);
            editor.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, d => SetDate(item, d)));
            editor.AddComponentParameter(12, "Label", "Date");
            editor.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// The attachment count is read once per render and drives the button's class, its title and
    /// aria label, its icon and the count badge. With no attachments the button gets the
    /// jc-hover-only class and no badge.
    /// </summary>
    private RenderFragment AttachCell(CellContext<IJobChangeOrder> context) => builder =>
    {
        int n = JobContractsTotals.AttachmentCount(context.Item);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", n > 0 ? "jc-attach" : "jc-attach jc-hover-only");
        builder.AddAttribute(3, "title", JobContractsTotals.AttachLabel(n));
        builder.AddAttribute(4, "aria-label", JobContractsTotals.AttachLabel(n));
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAttachments(context.Item)));
        // Stopping propagation keeps the button click from also reaching the grid row's own click
        // handling. OpenAttachments sets the current contract itself.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.OpenComponent<MudIcon>(7);
        builder.AddComponentParameter(8, "Icon", n > 0
            ? "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M2 12.5C2 9.46 4.46 7 7.5 7H18c2.21 0 4 1.79 4 4s-1.79 4-4 4H9.5C8.12 15 7 13.88 7 12.5S8.12 10 9.5 10H17v2H9.41c-.55 0-.55 1 0 1H18c1.1 0 2-.9 2-2s-.9-2-2-2H7.5C5.57 9 4 10.57 4 12.5S5.57 16 7.5 16H17v2H7.5C4.46 18 2 15.54 2 12.5z\"/>"
            : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.5 6v11.5c0 2.21-1.79 4-4 4s-4-1.79-4-4V5c0-1.38 1.12-2.5 2.5-2.5s2.5 1.12 2.5 2.5v10.5c0 .55-.45 1-1 1s-1-.45-1-1V6H10v9.5c0 1.38 1.12 2.5 2.5 2.5s2.5-1.12 2.5-2.5V5c0-2.21-1.79-4-4-4S7 2.79 7 5v12.5c0 3.04 2.46 5.5 5.5 5.5s5.5-2.46 5.5-5.5V6h-1.5z\"/>");
        builder.AddComponentParameter(9, "Size", Size.Small);
        builder.CloseComponent();
        // The badge appears only for a positive count, so a row with zero attachments shows the
        // icon alone.
        if (n > 0)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "jc-attach-count");
            builder.AddContent(12, n);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Renders the percent billed, then label/value pairs for job total, contracts amount and
    /// difference, with an empty span between the pairs. The values come from the view model's
    /// contract totals, not from Rows, unlike the grid footers. Only the difference value carries
    /// the jc-sum-strong class.
    /// </summary>
    private void BuildSummary(RenderTreeBuilder builder)
    {
        IJobContractsScreen screen = VM!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "jc-summary");
        builder.AddAttribute(2, "aria-label", "Contract totals");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "jc-sum-percent");
        builder.AddContent(5, JobExtrasFormat.Percent(screen.ContractsPercentBilled));
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n            <span class=\"jc-sum-label\">Job Total</span>\r\n            ");

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "jc-sum-value");
        builder.AddContent(9, JobContractsFormat.Summary(screen.ContractsJobTotal));
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n            <span></span>\r\n            <span class=\"jc-sum-label\">Contracts Amount</span>\r\n            ");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "jc-sum-value");
        builder.AddContent(13, JobContractsFormat.Summary(screen.ContractsAmount));
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n            <span></span>\r\n            <span class=\"jc-sum-label\">Difference</span>\r\n            ");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "jc-sum-value jc-sum-strong");
        builder.AddContent(17, JobContractsFormat.Summary(screen.ContractsDifference));
        builder.CloseElement();

        builder.CloseElement();
    }
}
