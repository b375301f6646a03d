/*
 * Renders an extra's price rows as a Blazor data grid. It has read-only flag columns, a formatted
 * total, a rounding checkbox, the job type, an Accepted select and a per-row recalculate button.
 * Rows, totals, rounding and price type come from Session when one is set, otherwise from the
 * model. Edits go through SetRound, SetPriceType and Recalc, which do nothing while Loading. In
 * draft mode they stage changes in the session instead; otherwise they write the model and ask
 * Screen to recalculate the row.
 */
using System.Linq.Expressions;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.Jobs;
using Calteto.Tools;
using EnumEX = Calteto.Tools.EnumEX;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// Editable grid of an extra's prices. Columns are declared explicitly
/// (flags, total, rounding, job type, Accepted combo and a recalculate button).
/// When <see cref="Session"/> is set or the dialog layout is used, edits are staged
/// instead of being written to the model.
/// </summary>
public class JobExtraPricesGrid : ComponentBase
{
    /// <summary>
    /// Options for the Accepted select, in display order. The leading null gives an empty choice,
    /// which Cell renders as a non-breaking space.
    /// </summary>
    private static readonly ExtraPriceType?[] PriceTypes = [null, ExtraPriceType.ACCEPTED, ExtraPriceType.NOTACCEPTED, ExtraPriceType.CREDIT];

    /// <summary>
    /// Supplies the fallback rows when no session is set, and is the extra passed to
    /// Screen.RecalcJobExtraAsync for model-mode recalculation.
    /// </summary>
    [Parameter, EditorRequired] public jobExtra Extra { get; set; } = default!;
    [Parameter, EditorRequired] public IJobExtrasScreen Screen { get; set; } = default!;

    /// <summary>Companion dialog layout.</summary>
    [Parameter] public bool DialogLayout { get; set; }
    /// <summary>Main edit form: edits are staged in the <see cref="JobExtraEditSession"/>.</summary>
    [Parameter] public JobExtraEditSession? Session { get; set; }
    /// <summary>
    /// While true, every handler returns early, the grid gets CanEdit false, the Round checkbox is
    /// read-only and the recalculate button is disabled.
    /// </summary>
    [Parameter] public bool Loading { get; set; }
    /// <summary>Fires after a staged-row change.</summary>
    [Parameter] public EventCallback DraftChanged { get; set; }

    /// <summary>
    /// True for the dialog layout even without a session. In that case the Session?. calls are
    /// skipped, and the setters only raise DraftChanged.
    /// </summary>
    private bool DraftOnly => DialogLayout || Session is not null;

    private string RootClass => DialogLayout
        ? "je-prices je-prices-dialog"
        : "je-prices";

    /// <summary>
    /// Null or empty text becomes a non-breaking space, so the cell renders a visible character
    /// rather than nothing.
    /// </summary>
    private static string Cell(string? value) => string.IsNullOrEmpty(value) ? "\u00A0" : value;

    private bool ShownRound(jobExtraPrice price) => Session?.ShownRound(price) ?? price.RoundPrice;

    /// <summary>
    /// A ternary is used instead of ?? so that a null price type from the session is shown as null.
    /// With ?? it would fall back to the model's value.
    /// </summary>
    private ExtraPriceType? ShownPriceType(jobExtraPrice price) => Session is not null ? Session.ShownPriceType(price) : price.PriceType;

    private decimal ShownTotal(jobExtraPrice price) => Session?.ShownTotal(price) ?? price.DisplayPrice;

    /// <summary>
    /// Prefers session rows, then the extra's own prices, and finally an empty sequence, so the
    /// grid's Items is never null.
    /// </summary>
    private IEnumerable<jobExtraPrice> Rows => Session?.Rows ?? Extra.Prices ?? Enumerable.Empty<jobExtraPrice>();

    /// <summary>Stages the change when draft-only; otherwise updates the model and recalculates the row.</summary>
    private async Task SetRound(jobExtraPrice price, bool value)
    {
        // While loading, the grid is read-only, so a stray change is dropped rather than staged or
        // written.
        if (Loading)
            return;

        // Staging path: the session records the new value and the parent is notified. The model
        // write and the recalculation below are both skipped.
        if (DraftOnly)
        {
            Session?.SetRound(price, value);
            await DraftChanged.InvokeAsync();
            return;
        }

        // The model is updated first, so the recalculation below sees the new rounding flag. It
        // runs only if IsChildPriceRecalc reports that the RoundPrice property triggers one.
        price.RoundPrice = value;
        if (JobExtrasEdit.IsChildPriceRecalc(nameof(jobExtraPrice.RoundPrice)))
            await Screen.RecalcJobExtraAsync(Extra, price);
    }

    private async Task SetPriceType(jobExtraPrice price, ExtraPriceType? value)
    {
        if (Loading)
            return;

        if (DraftOnly)
        {
            Session?.SetPriceType(price, value);
            await DraftChanged.InvokeAsync();
            return;
        }

        // Same pattern as SetRound: write the model, then recalculate only when the PriceType
        // property is one that triggers it.
        price.PriceType = value;
        if (JobExtrasEdit.IsChildPriceRecalc(nameof(jobExtraPrice.PriceType)))
            await Screen.RecalcJobExtraAsync(Extra, price);
    }

    /// <summary>
    /// Recalculates a single row, or asks the session to do so when draft-only.
    /// </summary>
    private Task Recalc(jobExtraPrice price)
    {
        if (Loading)
            return Task.CompletedTask;

        // In draft mode the session is only asked to recalculate. Unlike the setters, no
        // DraftChanged is raised here.
        if (DraftOnly)
        {
            Session?.RequestPriceRecalc(price);
            return Task.CompletedTask;
        }

        // The screen's task is returned directly, so the EventCallback from the button awaits the
        // recalculation.
        return Screen.RecalcJobExtraAsync(Extra, price);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", RootClass);

        builder.OpenComponent<SylanexDataGrid<jobExtraPrice>>(2);
        // An extra grid class is applied only in the dialog layout; null leaves the grid's default
        // class.
        builder.AddComponentParameter(3, "Class", DialogLayout ? "je-prices-grid" : null);
        builder.AddComponentParameter(4, "Items", Rows);
        builder.AddComponentParameter(5, "CanEdit", !Loading);
        builder.AddComponentParameter(6, "MultiSelection", false);
        builder.AddComponentParameter(7, "Filterable", false);
        builder.AddComponentParameter(8, "SortMode", SortMode.None);
        builder.AddComponentParameter(9, "ShowColumnOptions", false);
        // With virtualization off and Height "auto", every row is rendered and the grid grows with
        // the row count.
        builder.AddComponentParameter(10, "Virtualize", false);
        builder.AddComponentParameter(11, "Height", "auto");
        builder.AddComponentParameter(12, "Loading", Loading);
        builder.AddComponentParameter(13, "LoadingProgressColor", Color.Primary);
        // Columns are supplied as a fragment. Each nested fragment starts its own sequence numbers
        // at 0, because it renders through its own builder.
        builder.AddAttribute(14, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<PropertyColumn<jobExtraPrice, string>>(0);
            columns.AddComponentParameter(1, "Property", (Expression<Func<jobExtraPrice, string>>)(p => p.Name));
            columns.AddComponentParameter(2, "Title", "Name");
            columns.AddComponentParameter(3, "Editable", false);
            columns.CloseComponent();

            // Flag returns a column fragment, so AddContent renders a whole read-only checkbox
            // column into the Columns fragment.
            columns.AddContent(4, Flag("Is base", p => p.IsBase));
            columns.AddContent(5, Flag("Include in base", p => p.IncludeInBase));
            columns.AddContent(6, Flag("FOB", p => p.fob));
            columns.AddContent(7, Flag("Active", p => p.IsActive));

            columns.OpenComponent<TemplateColumn<jobExtraPrice>>(8);
            columns.AddComponentParameter(9, "Title", "Total");
            columns.AddComponentParameter(10, "Editable", false);
            columns.AddComponentParameter(11, "CellClass", "je-col-money");
            columns.AddComponentParameter(12, "HeaderClass", "je-col-money");
            columns.AddAttribute(13, "CellTemplate", (RenderFragment<CellContext<jobExtraPrice>>)(context => cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "je-money");
                // ShownTotal is used so that a session's staged total appears in draft mode
                // instead of the model's DisplayPrice.
                cell.AddContent(2, JobExtrasFormat.Money(ShownTotal(context.Item)));
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<jobExtraPrice>>(14);
            columns.AddComponentParameter(15, "Title", "Round");
            columns.AddComponentParameter(16, "Editable", false);
            columns.AddComponentParameter(17, "CellClass", "je-col-center");
            columns.AddComponentParameter(18, "HeaderClass", "je-col-center");
            columns.AddAttribute(19, "CellTemplate", (RenderFragment<CellContext<jobExtraPrice>>)(context => cell =>
            {
                cell.OpenComponent<MudCheckBox<bool>>(0);
                cell.AddComponentParameter(1, "Class", "je-check-round");
                // Shows the staged rounding value when a session exists, so the checkbox reflects
                // drafts rather than the model.
                cell.AddComponentParameter(2, "Value", ShownRound(context.Item));
                // The row item is captured per cell, so a change is routed to SetRound for that
                // row only.
                cell.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => SetRound(context.Item, v)));
                cell.AddComponentParameter(4, "ReadOnly", Loading);
                cell.AddComponentParameter(5, "Dense", true);
                cell.AddComponentParameter(6, "Size", Size.Small);
                cell.AddComponentParameter(7, "aria-label", "Round");
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<jobExtraPrice, string>>(20);
            columns.AddComponentParameter(21, "Property", (Expression<Func<jobExtraPrice, string>>)(p => p.JobType));
            columns.AddComponentParameter(22, "Title", "Job type");
            columns.AddComponentParameter(23, "Editable", false);
            columns.AddComponentParameter(24, "CellClass", "je-col-center");
            columns.AddComponentParameter(25, "HeaderClass", "je-col-center");
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<jobExtraPrice>>(26);
            columns.AddComponentParameter(27, "Title", "Accepted");
            columns.AddComponentParameter(28, "Editable", false);
            columns.AddAttribute(29, "CellTemplate", (RenderFragment<CellContext<jobExtraPrice>>)(context => cell =>
            {
                // The cell is given the row, the PriceType field name, a display fragment and an
                // editor fragment.
                cell.OpenComponent<SylanexGridCell<jobExtraPrice>>(0);
                cell.AddComponentParameter(1, "Item", context.Item);
                cell.AddComponentParameter(2, "Field", nameof(jobExtraPrice.PriceType));
                cell.AddAttribute(3, "ChildContent", (RenderFragment)(display =>
                {
                    var shown = ShownPriceType(context.Item);
                    // A missing price type is shown as a non-breaking space; otherwise the enum's
                    // display text from EnumEX.Display is shown.
                    display.AddContent(0, Cell(shown.HasValue ? EnumEX.Display(shown.Value) : null));
                }));
                cell.AddAttribute(4, "Editor", (RenderFragment)(editor =>
                {
                    editor.OpenComponent<SylanexSelectCell<ExtraPriceType?>>(0);
                    editor.AddComponentParameter(1, "Label", "Accepted");
                    editor.AddComponentParameter(2, "Value", ShownPriceType(context.Item));
                    // A selection goes through SetPriceType, which stages or writes it depending
                    // on DraftOnly.
                    editor.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<ExtraPriceType?>(this, v => SetPriceType(context.Item, v)));
                    editor.AddAttribute(4, "ChildContent", (RenderFragment)(items =>
                    {
                        // One select item per entry in PriceTypes, including the null entry, in
                        // array order.
                        foreach (var type in PriceTypes)
                        {
                            items.OpenComponent<MudSelectItem<ExtraPriceType?>>(0);
                            items.AddComponentParameter(1, "Value", type);
                            items.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
                                text.AddContent(0, Cell(type.HasValue ? EnumEX.Display(type.Value) : null))));
                            items.CloseComponent();
                        }
                    }));
                    editor.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<jobExtraPrice>>(30);
            // This column has no title and turns off editing, sorting and filtering, because it
            // holds only the action button.
            columns.AddComponentParameter(31, "Editable", false);
            columns.AddComponentParameter(32, "Sortable", (bool?)false);
            columns.AddComponentParameter(33, "Filterable", (bool?)false);
            columns.AddAttribute(34, "CellTemplate", (RenderFragment<CellContext<jobExtraPrice>>)(context => cell =>
            {
                cell.OpenElement(0, "button");
                cell.AddAttribute(1, "type", "button");
                cell.AddAttribute(2, "class", "je-refresh");
                cell.AddAttribute(3, "title", "Recalculate");
                cell.AddAttribute(4, "aria-label", "Recalculate");
                // Blazor omits a boolean attribute that is false, so the button is disabled only
                // while Loading.
                cell.AddAttribute(5, "disabled", Loading);
                cell.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Recalc(context.Item)));
                // Stops the click from propagating to enclosing elements such as the grid row, so
                // only the recalculation runs.
                cell.AddEventStopPropagationAttribute(7, "onclick", true);
                // Inline icon markup; fill uses currentColor, so the icon takes the button's text
                // color.
                cell.AddMarkupContent(8, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"rotate(108 16 16)\" d=\"M15.994003,0C24.819954,-9.1655238E-08 32,7.1629951 32,15.967989 32,24.772006 24.819954,31.935002 15.994003,31.935002 7.3439871,31.935002 0.27899144,25.053988 0,16.492007L4.0790063,15.647005C4.0760156,15.755007 4.062008,15.859987 4.062008,15.967989 4.062008,22.530001 9.4149996,27.871005 15.994003,27.871005 22.573007,27.871005 27.925968,22.530001 27.925968,15.967989 27.925968,9.4039924 22.573007,4.0639956 15.994003,4.0639956 12.93999,4.0639956 10.163992,5.2300117 8.051994,7.1199958L11.938007,10.346009 0.70901443,12.959993 1.2480154,1.4729919 4.8850051,4.4920046C7.7659837,1.7149964,11.680989,-9.1655238E-08,15.994003,0z\" /></svg>");
                cell.CloseElement();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds a centered TemplateColumn whose cell is a read-only checkbox. The value delegate is
    /// evaluated for each row at render time, and the title doubles as the checkbox's aria-label.
    /// </summary>
    private RenderFragment Flag(string title, Func<jobExtraPrice, bool> value) => builder =>
    {
        builder.OpenComponent<TemplateColumn<jobExtraPrice>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Editable", false);
        builder.AddComponentParameter(3, "CellClass", "je-col-center");
        builder.AddComponentParameter(4, "HeaderClass", "je-col-center");
        builder.AddAttribute(5, "CellTemplate", (RenderFragment<CellContext<jobExtraPrice>>)(context => cell =>
        {
            cell.OpenComponent<MudCheckBox<bool>>(0);
            cell.AddComponentParameter(1, "Value", value(context.Item));
            cell.AddComponentParameter(2, "ReadOnly", true);
            cell.AddComponentParameter(3, "Dense", true);
            cell.AddComponentParameter(4, "Size", Size.Small);
            cell.AddComponentParameter(5, "aria-label", title);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };
}
