using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorririo.UI.Components.BidRecap;

/// <summary>One answer to one question.</summary>
public class RecapKpiCard : ComponentBase
{
	/// <summary>A short label — PAID, OPEN, CLOSED.</summary>
	[Parameter, EditorRequired] public string Title { get; set; } = "";

	/// <summary>The amount — or count — the card is about.</summary>
	[Parameter, EditorRequired] public string Value { get; set; } = "";

	/// <summary>A second line — "567 bids", "of 1,588".</summary>
	[Parameter] public string? Detail { get; set; }

	/// <summary>Shown on hover after the value.</summary>
	[Parameter] public string? Hint { get; set; }

	/// <summary>Shows the card as selected.</summary>
	[Parameter] public bool Selected { get; set; }

	/// <summary>Root attribute for the smoke suite.</summary>
	[Parameter] public string? TestId { get; set; }

	/// <summary>Fires when the card is pressed.</summary>
	[Parameter] public EventCallback OnClick { get; set; }

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// With a Hint the tooltip reads value, a period, then the hint; without one it shows just
		// the value.
		var title = string.IsNullOrEmpty(Hint) ? Value : Value + ". " + Hint;

		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");
		builder.AddAttribute(2, "class", Selected ? "recap-kpi recap-kpi-selected" : "recap-kpi");
		builder.AddAttribute(3, "title", title);
		builder.AddAttribute(4, "data-testid", TestId);
		builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));

		builder.OpenElement(6, "span");
		builder.AddAttribute(7, "class", "recap-kpi-title");
		builder.AddContent(8, Title);
		builder.CloseElement();
		builder.AddMarkupContent(9, "\n");

		builder.OpenElement(10, "span");
		builder.AddAttribute(11, "class", "recap-kpi-value");
		// With no TestId this becomes "-value", so the inner id is set even when the root id is
		// left off.
		builder.AddAttribute(12, "data-testid", TestId + "-value");
		builder.AddContent(13, Value);
		builder.CloseElement();

		// An empty Detail renders no element at all, so cards without a second line stay the same
		// height as their content.
		if (!string.IsNullOrEmpty(Detail))
		{
			builder.OpenElement(14, "span");
			builder.AddAttribute(15, "class", "recap-kpi-detail");
			builder.AddContent(16, Detail);
			builder.CloseElement();
		}

		builder.CloseElement();
	}
}
