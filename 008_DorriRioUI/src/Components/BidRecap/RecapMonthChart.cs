/*
 * Draws one bid bar and one awarded bar per month, plus a label button, all scaled against a
 * single shared maximum. When a month is selected, its column gets a highlight class and every
 * other column is dimmed. Each click reports the month back through OnMonthClick, along with a
 * series index: 0 for bid and 1 for awarded. The parent owns the selection and passes it back in
 * as Selected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorririo.UI.Bids.Recap;

namespace Dorririo.UI.Components.BidRecap;

public class RecapMonthChart : ComponentBase {
    [Parameter, EditorRequired]
    public IReadOnlyList<BidRecapMonthRow> Months { get; set; } = Array.Empty<BidRecapMonthRow>();
    [Parameter]
    public BidRecapMonth? Selected { get; set; }
    [Parameter]
    public string? TestId { get; set; }
    [Parameter]
    public EventCallback<RecapMonthClick> OnMonthClick { get; set; }

    /// <summary>
    /// Takes the larger of bid and awarded across every month, so one value scales both series and
    /// the tallest bar reaches 100%. An empty list gives 0. Because this is a property, it is
    /// recomputed over all months on every read, and each row reads it twice.
    /// </summary>
    private decimal Max => Months.Count > 0
        ? Months.Max(m => Math.Max(m.BidAmount, m.AwardedAmount))
        : 0m;

    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div"); __builder.AddAttribute(1, "class", "recap-months"); __builder.AddAttribute(2, "data-testid", TestId);
        __builder.AddMarkupContent(4, "<div class=\"recap-month-legend\"><span class=\"recap-mswatch recap-m1\"></span>Bid $\r\n        <span class=\"recap-mswatch recap-m2\"></span>Awarded $\r\n    </div>\r\n    ");
        __builder.OpenElement(5, "div"); __builder.AddAttribute(6, "class", "recap-month-plot");
{ for (var i = 0; i < Months.Count; i++) { var row = Months[i]; var idx = i;
                    // When nothing is selected, neither flag is set and every column renders
                    // plainly. When a month is selected, exactly the matching column is
                    // highlighted and all others are dimmed.
                    var isSel = Selected is { } s && s == row.Month;
                    var isDim = Selected is not null && !isSel;
            // The data-month value puts the year, a hyphen, then a two-digit month, so month 3
            // ends in -03.
            __builder.OpenElement(8, "div"); __builder.AddAttribute(9, "class", "recap-month"
                                  + (isSel ? " recap-month-selected" : "")
                                  + (isDim ? " recap-month-dim" : "")); __builder.AddAttribute(10, "data-month", $"{row.Month.Year}-{row.Month.Month:00}");
                    // small multiples: two clickable mini-bars per month
                __builder.OpenElement(12, "div"); __builder.AddAttribute(13, "class", "recap-month-bars");
                // The bid bar's height is RecapFormat.Css of its amount against Max. Clicking it
                // reports series 0. Its test id appends the row index and series, so TestId "m" on
                // the third row gives "m-2-0".
                __builder.OpenElement(15, "button"); __builder.AddAttribute(16, "type", "button"); __builder.AddAttribute(17, "class", "recap-mbar recap-m1"); __builder.AddAttribute(18, "style", $"height:{RecapFormat.Css(row.BidAmount, Max)}%"); __builder.AddAttribute(19, "title", $"{row.Month.LongLabel}: bid {RecapFormat.Money(row.BidAmount)} ({RecapFormat.Count(row.BidCount)} bids)"); __builder.AddAttribute(20, "aria-label", $"{row.Month.LongLabel} bid {RecapFormat.Money(row.BidAmount)}"); __builder.AddAttribute(21, "data-testid", $"{TestId}-{idx}-0"); __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMonthClick.InvokeAsync(new RecapMonthClick(row.Month, 0))));
                __builder.CloseElement();
                    __builder.AddMarkupContent(24, "\r\n                    ");
                    // The awarded bar mirrors the bid bar on the same Max scale, but clicking it
                    // reports series 1 and its test id ends in -1.
                    __builder.OpenElement(25, "button"); __builder.AddAttribute(26, "type", "button"); __builder.AddAttribute(27, "class", "recap-mbar recap-m2"); __builder.AddAttribute(28, "style", $"height:{RecapFormat.Css(row.AwardedAmount, Max)}%"); __builder.AddAttribute(29, "title", $"{row.Month.LongLabel}: awarded {RecapFormat.Money(row.AwardedAmount)} ({RecapFormat.Count(row.AwardedCount)} awarded)"); __builder.AddAttribute(30, "aria-label", $"{row.Month.LongLabel} awarded {RecapFormat.Money(row.AwardedAmount)}"); __builder.AddAttribute(31, "data-testid", $"{TestId}-{idx}-1"); __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMonthClick.InvokeAsync(new RecapMonthClick(row.Month, 1))));
                __builder.CloseElement();
                __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                ");
                    // Clicking the month label reports series 0, the same as clicking the bid bar.
                    __builder.OpenElement(35, "button"); __builder.AddAttribute(36, "type", "button"); __builder.AddAttribute(37, "class", "recap-month-label"); __builder.AddAttribute(38, "title", $"{row.Month.LongLabel}: bid {RecapFormat.Money(row.BidAmount)}, awarded {RecapFormat.Money(row.AwardedAmount)}"); __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnMonthClick.InvokeAsync(new RecapMonthClick(row.Month, 0))));
                    __builder.OpenElement(41, "span"); __builder.AddContent(43, row.Month.ShortLabel); __builder.CloseElement();
                    __builder.AddMarkupContent(44, "\r\n                    ");
                    // Only the bid total is shown under the label, in short money form; the
                    // awarded total appears only in the tooltip.
                    __builder.OpenElement(45, "span"); __builder.AddAttribute(46, "class", "recap-month-sum"); __builder.AddContent(48, RecapFormat.MoneyShort(row.BidAmount)); __builder.CloseElement();
                __builder.CloseElement();
            __builder.CloseElement();
}}
        // Closes the plot container, then the root div.
        __builder.CloseElement();
    __builder.CloseElement();
}
}
