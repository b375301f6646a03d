/*
 * Renders a grid cell's description as a div holding a toggle span and one text span.
 * BillingDescriptionDisplay.CanExpand decides whether the chevron appears and which text shows.
 * The cell keeps no state of its own: Expanded arrives as a parameter and a click only raises
 * OnToggle, so whatever handles OnToggle must change Expanded before the view changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.ViewModels.Jobs;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// Grid cell for the billing Description column: the description, with a chevron
/// toggle when it can be usefully collapsed to its Due &amp; Payable line.
/// </summary>
public class BillingDescriptionCell : ComponentBase {
    /// <summary>Human-readable description.</summary>
    [Parameter] public string? Text { get; set; }
    /// <summary>Whether the row shows its full description.</summary>
    [Parameter] public bool Expanded { get; set; }
    /// <summary>Raised when the user toggles the chevron (expand/collapse).</summary>
    [Parameter] public EventCallback OnToggle { get; set; }

    /// <summary>
    /// Recomputed on every access, so it is evaluated twice per render. When it is false, no
    /// chevron is drawn and the full text shows whatever Expanded is.
    /// </summary>
    private bool CanExpand => BillingDescriptionDisplay.CanExpand(Text);

    /// <summary>
    /// Serves as both tooltip and accessible name, so it names what the next click will do: when
    /// expanded, it offers to collapse.
    /// </summary>
    private string ToggleLabel => Expanded
        ? "Show only the Due & Payable line"
        : "Show the full invoice text";

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "billing-description");

        // This span is always emitted, and it stays empty when CanExpand is false.
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "billing-description-toggle");
        // Keeps a click on the chevron from bubbling past this span, so it does not also reach
        // click handlers on the enclosing row or cell.
        builder.AddEventStopPropagationAttribute(4, "onclick", true);
        if (CanExpand) {
            builder.OpenComponent<MudIconButton>(5);
            builder.AddComponentParameter(6, "Size", Size.Small);
            builder.AddComponentParameter(7, "Class", "billing-description-expand");
            builder.AddComponentParameter(8, "Icon", Expanded ? Icons.Material.Filled.ExpandMore : Icons.Material.Filled.ChevronRight);
            builder.AddComponentParameter(9, "title", ToggleLabel);
            builder.AddComponentParameter(10, "aria-label", ToggleLabel);
            builder.AddComponentParameter(11, "aria-expanded", Expanded ? "true" : "false");
            // Adapts the parameterless OnToggle to MudIconButton's MouseEventArgs callback; the
            // mouse arguments are dropped.
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggle));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The full text shows when expanded or when there is nothing to collapse. For example,
        // Expanded=false with CanExpand=false still shows the whole description.
        if (Expanded || !CanExpand) {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "billing-description-full");
            builder.AddContent(15, Text);
            builder.CloseElement();
        }
        else {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "billing-description-line");
            // Only reached when collapsible and collapsed; the shortened text comes entirely from
            // CollapsedLine.
            builder.AddContent(18, BillingDescriptionDisplay.CollapsedLine(Text));
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
