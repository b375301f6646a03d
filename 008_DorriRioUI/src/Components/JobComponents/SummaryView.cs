/*
 * Renders a cost summary for the calculation attached to the current item as a table with FOB and
 * install amounts side by side, followed by a calculated price row and a display price row.
 * BuildRenderTree shows a placeholder when there is no calculation; otherwise BuildSummary writes
 * the header, delegates each table row to the row helpers, and adds a right-click menu. The header
 * text and display price are chosen by testing which interfaces the item implements. The menu can
 * copy the display price to the clipboard. For items that support rounding, it can also flip the
 * rounding flag on the item and raise OnRecalc so the parent can recompute.
 */
#nullable disable
#pragma warning disable BL0006
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using Document = Cards.Documents.TDocument;

namespace Dorririo.UI.Components.JobComponents;

public class SummaryView : ComponentBase
{
    /// <summary>
    /// Set by the reference capture in BuildSummary once the menu has rendered; it stays at its
    /// default until then.
    /// </summary>
    private MudMenu _priceMenu = default!;

    /// <summary>
    /// The item's runtime interfaces decide which header text and display price are shown; a null
    /// item, or one whose Calculation is null, renders only the placeholder message.
    /// </summary>
    [Parameter]
    public ICalculation CurrentItem { get; set; } = default!;

    /// <summary>
    /// Raised after the Round Price toggle changes the item; when no handler is bound, RaiseRecalc
    /// completes without doing anything.
    /// </summary>
    [Parameter]
    public EventCallback OnRecalc { get; set; }

    [Parameter]
    public bool RatesReadOnly { get; set; } = true;

    /// <summary>
    /// Used only by CopyDisplayPrice.
    /// </summary>
    [Inject]
    public ClipboardService Clipboard { get; set; } = default!;

    /// <summary>
    /// Reports success or failure of the clipboard copy.
    /// </summary>
    [Inject]
    public ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Cases are tested top to bottom and the first match wins, so an item implementing both
    /// IBasePrice and IBid uses the IBasePrice value. Bid parts read grandtotal. Any other item
    /// falls back to its calculation total, or to 0 when the item or its calculation is null.
    /// </summary>
    private decimal DisplayPrice =>
        CurrentItem switch
        {
            IBasePrice p       => p.DisplayPrice,
            IBaseGroup bg      => bg.DisplayPrice,
            IBidPart bp        => bp.grandtotal,
            IBid b             => b.DisplayPrice,
            _                  => CurrentItem?.Calculation?.Total ?? 0,
        };

    /// <summary>
    /// Always yields a non-null string. The Document alias is TDocument, so the view-model case
    /// matches only when its wrapped document is a TDocument. A base price falls back from Name to
    /// DisplayDescription, then to an empty string.
    /// </summary>
    private string HeaderText =>
        CurrentItem switch
        {
            IBid b          => b.FullDisplayDescription ?? string.Empty,
            Document d      => d.FullDisplayDescription ?? string.Empty,
            IDocumentVM vm when vm.Document is Document d => d.FullDisplayDescription ?? string.Empty,
            IJobSOV sov     => sov.SOVName ?? string.Empty,
            IBasePrice bp   => bp.Name ?? bp.DisplayDescription ?? string.Empty,
            IBaseGroup bg   => bg.mark ?? string.Empty,
            IBidPart part   => part.mark ?? string.Empty,
            _               => string.Empty,
        };

    /// <summary>
    /// C2 follows the current culture, e.g. 1234.5 becomes "$1,234.50" under en-US.
    /// </summary>
    private static string Currency(decimal value) => value.ToString("C2");

    /// <summary>
    /// Zero weights render as blank cells rather than "0.00"; for example, 1500 becomes "1,500.00".
    /// </summary>
    private static string Weight(decimal value) =>
        value == 0 ? string.Empty : value.ToString("N2");

    /// <summary>
    /// Returns a completed task when nothing is bound, so callers can await it either way.
    /// </summary>
    private Task RaiseRecalc() =>
        OnRecalc.HasDelegate ? OnRecalc.InvokeAsync() : Task.CompletedTask;

    private Task OnDisplayPriceContextMenu(MouseEventArgs args)
    {
        return Task.CompletedTask;
    }

    private async Task CopyDisplayPrice()
    {
        try
        {
            // "0.00" gives two decimals with no currency symbol or grouping, e.g. 1234.5 becomes
            // "1234.50"; the decimal separator still follows the current culture.
            await Clipboard.CopyToClipboardAsync(DisplayPrice.ToString("0.00"));
            Snackbar.Add("Display price copied to clipboard.", Severity.Info);
        }
        catch (Exception ex)
        {
            // Any failure from the clipboard call is shown in the snackbar instead of propagating
            // out of the menu click.
            Snackbar.Add($"Could not copy: {ex.Message}", Severity.Error);
        }
    }

    /// <summary>
    /// The two branches use distinct sequence numbers (0–4 and 5–8), so the diff never confuses the
    /// placeholder with the summary. The style block at 9 is emitted after either branch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CurrentItem?.Calculation == null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "Class", "pa-4");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, "No calculation available.")));
            builder.CloseComponent();
        }
        else
        {
            // Captured in a local so the child-content lambda renders this calculation.
            var calc = CurrentItem.Calculation;
            builder.OpenComponent<MudStack>(5);
            builder.AddComponentParameter(6, "Spacing", 2);
            builder.AddComponentParameter(7, "Class", "pa-4");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => BuildSummary(content, calc)));
            builder.CloseComponent();
        }

        builder.AddMarkupContent(9, SummaryStyles);
    }

    /// <summary>
    /// Runs as the child content of the outer MudStack, so its sequence numbers start again at 0 in
    /// a separate frame.
    /// </summary>
    private void BuildSummary(RenderTreeBuilder builder, BidCalculation calc)
    {
        // Every row pairs a value from the FOB half with the matching value from the install half
        // of the same calculation.
        var fob = calc.Fob;
        var install = calc.Install;

        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(3, "Spacing", 3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudText>(5);
            header.AddComponentParameter(6, "Typo", Typo.h6);
            // The 150px right-aligned width matches the 150px minimum width of the table's label
            // column, so the SUMMARY title lines up with the row labels.
            header.AddComponentParameter(7, "Style", "width: 150px; text-align: right;");
            header.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "SUMMARY")));
            header.CloseComponent();
            header.OpenComponent<MudText>(10);
            header.AddComponentParameter(11, "Typo", Typo.h6);
            header.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, HeaderText)));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        // The table has six columns: label, FOB weight, FOB amount, spacer, install weight and
        // install amount. That is why each group header spans two columns.
        builder.OpenElement(14, "table");
        builder.AddAttribute(15, "class", "summary-table");
        builder.AddMarkupContent(16,
            "<thead><tr><th class=\"label-col\"></th>" +
            "<th class=\"fob-col\" colspan=\"2\">FOB</th>" +
            "<th class=\"spacer-col\"></th>" +
            "<th class=\"install-col\" colspan=\"2\">INSTALL</th></tr></thead>");
        builder.OpenElement(17, "tbody");

        // Each row helper receives a single sequence number and opens its own region, so the
        // numbers used inside the helpers restart at 0 without clashing across rows.
        AddWeightRow(builder, 18, "Material", fob.Weight, fob.Material, install.Weight, install.Material);
        AddWeightRow(builder, 19, "Nested Material", fob.NestedWeight, fob.NestedMaterial, install.NestedWeight, install.NestedMaterial);
        AddAmountRow(builder, 20, "Galvanize", fob.Galvanize, install.Galvanize);
        AddAmountRow(builder, 21, "Misc", fob.Misc, install.Misc);
        AddAmountRow(builder, 22, "Paint", fob.Painting, install.Painting);
        // Lines rows list one entry per hours or percent line. Each entry shows its description
        // and a cost read from the line; the cost is taken from the line, not computed here.
        AddLinesRow(builder, 23, "Shop Labor", fob.ShopHours, install.ShopHours, DescribeHours, h => h.Cost);
        AddLinesRow(builder, 24, "Field Labor", fob.FieldHours, install.FieldHours, DescribeHours, h => h.Cost);
        AddAmountRow(builder, 25, "Detailing", fob.Detailing, install.Detailing);
        AddAmountRow(builder, 26, "Sublet", fob.Sublet, install.Sublet);
        AddAmountRow(builder, 27, "Buyout", fob.Buyout, install.Buyout);
        AddAmountRow(builder, 28, "Field Trips", fob.FieldTrips, install.FieldTrips);
        AddAmountRow(builder, 29, "Delivery", fob.Delivery, install.Delivery);
        AddAmountRow(builder, 30, "Crane/Rig", fob.Crane, install.Crane);
        AddAmountRow(builder, 31, "Forklift/Scissorlift/Rental", fob.Rental, install.Rental);
        AddAmountRow(builder, 32, "Travel + Subsistence", fob.TravelSub, install.TravelSub);
        AddAmountRow(builder, 33, "Sub Total", fob.SubTotal, install.SubTotal, rowClass: "border-top");
        // The FOB side reads FobTaxes while the install side reads InstallTaxes; the following
        // percent rows use the same property name on both sides.
        AddLinesRow(builder, 34, "Sales Tax", fob.FobTaxes, install.InstallTaxes, DescribePercent, p => p.Cost);
        AddLinesRow(builder, 35, "Profit", fob.Profits, install.Profits, DescribePercent, p => p.Cost);
        AddLinesRow(builder, 36, "Bond", fob.Bonds, install.Bonds, DescribePercent, p => p.Cost);
        AddAmountRow(builder, 37, "Adjustment", fob.Adjustment, install.Adjustment);
        // The extra class pairs with the .amount.strong rule to bold both totals.
        AddAmountRow(builder, 38, "FOB/Install Totals", fob.FobTotal, install.InstallTotal, amountClass: "amount strong");

        // The calculated price spans all five value columns because calc.Total is a single figure,
        // not split into FOB and install.
        builder.OpenElement(39, "tr");
        builder.AddAttribute(40, "class", "border-top");
        builder.AddMarkupContent(41, "<td class=\"label total\">Calculated Price</td>");
        builder.OpenElement(42, "td");
        builder.AddAttribute(43, "colspan", "5");
        builder.AddAttribute(44, "class", "amount total strong");
        builder.AddContent(45, Currency(calc.Total));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(46, "tr");
        // Suppressing the default context menu keeps the browser's own menu from appearing when
        // this row is right-clicked.
        builder.AddEventPreventDefaultAttribute(47, "oncontextmenu", true);
        builder.AddAttribute(48, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, OnDisplayPriceContextMenu));
        builder.AddMarkupContent(49, "<td class=\"label total\">Display Price</td>");
        builder.OpenElement(50, "td");
        builder.AddAttribute(51, "colspan", "5");
        builder.AddAttribute(52, "class", "amount total strong");
        builder.AddContent(53, Currency(DisplayPrice));
        builder.CloseElement();
        builder.CloseElement();

        // Closes tbody, then table.
        builder.CloseElement();
        builder.CloseElement();

        // Carries the d-none class and is configured to open at the cursor on right-click;
        // BuildPriceMenu supplies its items.
        builder.OpenComponent<MudMenu>(54);
        builder.AddComponentParameter(55, "PositionAtCursor", true);
        builder.AddComponentParameter(56, "ActivationEvent", MouseEvent.RightClick);
        builder.AddComponentParameter(57, "Class", "d-none");
        builder.AddAttribute(58, "ChildContent", (RenderFragment)BuildPriceMenu);
        builder.AddComponentReferenceCapture(59, menu => _priceMenu = (MudMenu)menu);
        builder.CloseComponent();
    }

    /// <summary>
    /// Copy is always offered; Round Price appears only when the item implements IRoundPrice.
    /// </summary>
    private void BuildPriceMenu(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudMenuItem>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyDisplayPrice));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, "Copy")));
        builder.CloseComponent();

        if (CurrentItem is IRoundPrice rp)
        {
            builder.OpenComponent<MudMenuItem>(4);
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                // Flips the flag directly on the item and then awaits the recalc callback. The
                // item label is rebuilt on the next render, which adds the check mark when
                // rounding is on.
                rp.RoundPrice = !rp.RoundPrice;
                await RaiseRecalc();
            }));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, rp.RoundPrice ? "✓ Round Price" : "Round Price")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// For example, 8 hours at a rate of 50 gives "8.00 hrs @ $50.00" under en-US.
    /// </summary>
    private static string DescribeHours(HoursRate line) => $"{line.Hours:N2} hrs @ {line.Rate:C2}";

    /// <summary>
    /// P2 multiplies by 100, so a Total of 1000 and a Percent of 0.1 give "$1,000.00 @ 10.00%".
    /// </summary>
    private static string DescribePercent(PercentTotal line) => $"{line.Total:C2} @ {line.Percent:P2}";

    /// <summary>
    /// Wrapping the cell in a region lets every cell use the fixed numbers 0–2; callers only need a
    /// distinct outer sequence for each cell.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string cssClass, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Fills both the weight and amount slots on each side, with a spacer cell between the FOB and
    /// install halves.
    /// </summary>
    private static void AddWeightRow(RenderTreeBuilder builder, int sequence, string label,
        decimal fobWeight, decimal fobAmount, decimal installWeight, decimal installAmount)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        AddCell(builder, 1, "label", label);
        AddCell(builder, 2, "weight", Weight(fobWeight));
        AddCell(builder, 3, "amount", Currency(fobAmount));
        builder.AddMarkupContent(4, "<td class=\"spacer\"></td>");
        AddCell(builder, 5, "weight", Weight(installWeight));
        AddCell(builder, 6, "amount", Currency(installAmount));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The empty cell before each amount fills the weight slot, keeping the amount under the amount
    /// column. The row class is added only when one is given, e.g. "border-top" on Sub Total.
    /// </summary>
    private static void AddAmountRow(RenderTreeBuilder builder, int sequence, string label,
        decimal fobAmount, decimal installAmount, string rowClass = null, string amountClass = "amount")
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        if (rowClass != null)
        {
            builder.AddAttribute(1, "class", rowClass);
        }
        AddCell(builder, 2, "label", label);
        builder.AddMarkupContent(3, "<td></td>");
        AddCell(builder, 4, amountClass, Currency(fobAmount));
        builder.AddMarkupContent(5, "<td class=\"spacer\"></td><td></td>");
        AddCell(builder, 6, amountClass, Currency(installAmount));
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each side becomes a single cell spanning the weight and amount columns, and that cell holds
    /// one line per entry.
    /// </summary>
    private static void AddLinesRow<T>(RenderTreeBuilder builder, int sequence, string label,
        IEnumerable<T> fobLines, IEnumerable<T> installLines, Func<T, string> describe, Func<T, decimal> cost)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        AddCell(builder, 1, "label", label);
        AddLinesCell(builder, 2, fobLines, describe, cost);
        builder.AddMarkupContent(3, "<td class=\"spacer\"></td>");
        AddLinesCell(builder, 4, installLines, describe, cost);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null sequence is treated as empty, which still renders an empty bordered cell. The list is
    /// materialized once before the loop, and the loop body reuses the same sequence numbers on
    /// each pass.
    /// </summary>
    private static void AddLinesCell<T>(RenderTreeBuilder builder, int sequence,
        IEnumerable<T> lines, Func<T, string> describe, Func<T, decimal> cost)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "colspan", "2");
        builder.AddAttribute(2, "class", "hours-cell");
        foreach (var line in (lines ?? Enumerable.Empty<T>()).ToList())
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "hours-line");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "hours-desc");
            builder.AddContent(7, describe(line));
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "amount");
            builder.AddContent(10, Currency(cost(line)));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Inside a desktop-blazor-host container, the table font follows --sc-desktop-font-size, which
    /// defaults to 12px. Totals are scaled by 18/12 and rounded to the nearest pixel, so a 12px
    /// base gives 18px totals.
    /// </summary>
    private const string SummaryStyles = """
        <style>
            .summary-table {
                border-collapse: collapse;
                width: 100%;
                font-size: 1rem;
            }
            .summary-table td,
            .summary-table th {
                padding: 4px 8px;
                vertical-align: middle;
            }
            .summary-table th.fob-col,
            .summary-table th.install-col {
                text-align: center;
                font-weight: 600;
                border-bottom: 1px solid var(--mud-palette-text-secondary);
            }
            .summary-table td.label {
                text-align: right;
                min-width: 150px;
                white-space: nowrap;
            }
            .summary-table td.weight {
                text-align: center;
                min-width: 100px;
                border-bottom: 1px solid var(--mud-palette-lines-default);
            }
            .summary-table td.amount {
                text-align: right;
                min-width: 150px;
                border-bottom: 1px solid var(--mud-palette-lines-default);
            }
            .summary-table td.spacer {
                width: 25px;
            }
            .summary-table td.amount.strong {
                font-weight: 700;
            }
            .summary-table td.total {
                font-size: 1.15rem;
                font-weight: 700;
            }
            .summary-table tr.border-top td {
                border-top: 1px solid var(--mud-palette-text-secondary);
            }
            .summary-table .hours-cell {
                border-bottom: 1px solid var(--mud-palette-lines-default);
            }
            .summary-table .hours-line {
                display: flex;
                justify-content: space-between;
                gap: 16px;
            }
            .summary-table .hours-line .hours-desc {
                text-align: left;
            }
            .summary-table .hours-line .amount {
                text-align: right;
                min-width: 100px;
            }

            .desktop-blazor-host .summary-table {
                font-size: var(--sc-desktop-font-size, 12px);
            }

            .desktop-blazor-host .summary-table td.total {
                font-size: round(nearest, calc(var(--sc-desktop-font-size, 12px) * 18 / 12), 1px);
            }
        </style>
        """;
}
