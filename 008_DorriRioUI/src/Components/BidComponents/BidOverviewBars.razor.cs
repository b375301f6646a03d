/*
 * Renders one row per BidOverviewRow, each with the estimator name, a bar, the amount as currency
 * and the bid count. Each bar's width is the row's amount as a percentage of the largest amount in
 * the list, so the top row always fills its track. An empty list shows a message in place of the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.ViewModels;
using System.Globalization;

namespace Dorririo.UI.Components.BidComponents;

/// <summary>Horizontal bars of bid amount per estimator.</summary>
public class BidOverviewBars : ComponentBase
{
    /// <summary>
    /// Defaults to an empty array so Count and Max work when the parent passes nothing.
    /// </summary>
    [Parameter]
    public IReadOnlyList<BidOverviewRow> Rows { get; set; } = Array.Empty<BidOverviewRow>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bid-overview-bars");
        builder.AddAttribute(2, "aria-label", "Bids by Estimator");
        builder.AddMarkupContent(3, "<h2>Bids by Estimator</h2>");
        if (Rows.Count == 0)
        {
            builder.AddMarkupContent(4, "<p>No bids in this date range.</p>");
        }
        else
        {
            // Max would throw on an empty sequence, which the Count check above rules out.
            var maxAmount = Rows.Max(r => r.Amount);
            builder.OpenElement(5, "ul");
            foreach (var row in Rows)
            {
                // Example: amounts 500 and 2000 give a max of 2000 and widths of 25 and 100. A max
                // of zero or less sets every width to 0 instead of dividing by zero.
                var percent = maxAmount <= 0m ? 0d : (double)(row.Amount / maxAmount) * 100d;
                builder.OpenElement(6, "li");

                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "bid-overview-who");
                // Null, empty or whitespace-only names show as "Unassigned".
                builder.AddContent(9, string.IsNullOrWhiteSpace(row.Estimator) ? "Unassigned" : row.Estimator);
                builder.CloseElement();

                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "bid-overview-track");
                // The tooltip on the track repeats the amount, formatted as currency in the
                // current culture.
                builder.AddAttribute(13, "title", row.Amount.ToString("C"));
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "bid-overview-fill");
                // Invariant culture keeps a period as the decimal mark in the CSS value, which a
                // comma-decimal culture would otherwise produce; "0.##" keeps at most two
                // decimals, so 33.333 becomes 33.33.
                builder.AddAttribute(16, "style", "width: " + percent.ToString("0.##", CultureInfo.InvariantCulture) + "%");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "bid-overview-amt");
                builder.AddContent(20, row.Amount.ToString("C"));
                builder.CloseElement();

                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "bid-overview-count");
                builder.AddContent(24, row.BidCount.ToString("N0"));
                builder.AddContent(25, " bids");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
