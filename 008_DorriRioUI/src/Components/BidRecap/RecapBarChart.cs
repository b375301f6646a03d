namespace Dorririo.UI.Components.BidRecap;

using System.Globalization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Dorririo.UI.Bids.Recap;

/// <summary>
/// One row of a bar chart with one or two values. <see cref="Text1"/> and
/// <see cref="Text2"/> arrive already formatted.
/// </summary>
public sealed record RecapBar(
	string Key, string Label, decimal Value1, string Text1, decimal Value2 = 0, string Text2 = "");

/// <summary>What a bar press picked: which bar, and the first or second amount.</summary>
public readonly record struct RecapBarClick(string Key, int Series);

/// <summary>What a monthly-chart press picked: a month of the fiscal year.</summary>
public readonly record struct RecapMonthClick(BidRecapMonth Month, int Series);

/// <summary>
/// Money, counts and rates for the recap panels, formatted in US English.
/// </summary>
public static class RecapFormat
{
	private static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");

	/// <summary>Money, whole dollars: $3,131,052</summary>
	public static string Money(decimal value) => value.ToString("C0", Us);

	/// <summary>Money with cents: $3,131,052.15</summary>
	public static string MoneyCents(decimal value) => value.ToString("C2", Us);

	/// <summary>
	/// Money in short form: <c>$3.1M</c>, <c>$83.6K</c>.
	/// </summary>
	public static string MoneyShort(decimal value)
	{
		var magnitude = Math.Abs(value);
		var sign = value < 0 ? "-" : "";

		// Ten million and up drops the decimal: 12,400,000 gives $12M, while 3,131,052 gives
		// $3.1M.
		if (magnitude >= 1_000_000)
		{
			return sign + "$" +
				(magnitude / 1_000_000).ToString(magnitude >= 10_000_000 ? "0" : "0.#", Us) + "M";
		}

		// From 100,000 up the decimal is dropped: 183,600 gives $184K, and 83,600 gives $83.6K.
		if (magnitude >= 1_000)
		{
			return sign + "$" +
				(magnitude / 1_000).ToString(magnitude >= 100_000 ? "0" : "0.#", Us) + "K";
		}

		// Under 1,000 this formats the signed value, so the sign comes from C0 and not from the
		// prefix above.
		return value.ToString("C0", Us);
	}

	/// <summary>Counts: 1,097</summary>
	public static string Count(int value) => value.ToString("N0", Us);

	/// <summary>A rate as a percent, or a dash when there is no rate.</summary>
	public static string Percent(decimal? rate)
	{
		// The rate is a fraction: 0.4537 shows as 45.4%. A null rate shows a dash, not 0%.
		return rate is null ? "–" : (rate.Value * 100m).ToString("0.#", Us) + "%";
	}

	/// <summary>
	/// The fill width, in percent, for an amount against the largest one in
	/// view, capped at 100.
	/// </summary>
	public static string Css(decimal value, decimal max)
	{
		// Zero or negative amounts, or a scale of zero or less, draw no fill. Invariant culture
		// keeps a dot decimal in the style value, e.g. 50 of 80 gives "62.5".
		return max <= 0 || value <= 0
			? "0"
			: Math.Min(100, value / max * 100).ToString("0.##", CultureInfo.InvariantCulture);
	}
}

/// <summary>
/// One to two values per row against a shared scale. A single-valued chart
/// simply leaves the second series unset.
/// </summary>
public class RecapBarChart : ComponentBase
{
	/// <summary>Name of the first series, shown in the legend.</summary>
	[Parameter] public string? Series1 { get; set; }

	/// <summary>Name of the second series. Blank for a single-valued chart.</summary>
	[Parameter] public string? Series2 { get; set; }

	/// <summary>The rows, in display order.</summary>
	[Parameter, EditorRequired] public IReadOnlyList<RecapBar> Items { get; set; } = [];

	/// <summary>
	/// One scale for every row, so sibling charts can share it. When unset,
	/// the largest value in view is used.
	/// </summary>
	[Parameter] public decimal? ScaleMax { get; set; }

	/// <summary>What to say when there is nothing to show.</summary>
	[Parameter] public string EmptyText { get; set; } = "Nothing in this view.";

	/// <summary>Keys of the rows shown as selected.</summary>
	[Parameter] public IReadOnlySet<string>? SelectedKeys { get; set; }

	/// <summary>Root attribute for the smoke suite.</summary>
	[Parameter] public string? TestId { get; set; }

	/// <summary>Fires on a bar press.</summary>
	[Parameter] public EventCallback<RecapBarClick> OnBarClick { get; set; }

	/// <summary>
	/// The second series is shown only when it has a name, so Value2 is ignored and left out of the
	/// scale when Series2 is blank.
	/// </summary>
	private bool HasSecond => !string.IsNullOrEmpty(Series2);

	/// <summary>
	/// A ScaleMax that is passed in wins even if a row is larger; Css then caps that bar at 100.
	/// </summary>
	private decimal Max => ScaleMax ?? (Items.Count == 0
		? 0
		: Items.Max(i => Math.Max(i.Value1, HasSecond ? i.Value2 : 0m)));

	private Task Click(RecapBar item, int series)
	{
		return OnBarClick.InvokeAsync(new RecapBarClick(item.Key, series));
	}

	/// <inheritdoc />
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "recap-bars");
		builder.AddAttribute(2, "data-testid", TestId);

		if (!string.IsNullOrEmpty(Series1))
		{
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "recap-legend");
			builder.OpenElement(5, "span");
			builder.AddAttribute(6, "class", "recap-swatch recap-s1");
			builder.CloseElement();
			builder.AddContent(7, Series1);

			if (HasSecond)
			{
				builder.OpenElement(8, "span");
				builder.AddAttribute(9, "class", "recap-swatch recap-s2");
				builder.CloseElement();
				builder.AddContent(10, Series2);
			}

			builder.CloseElement();
		}

		// The empty note replaces the rows; the legend above still renders.
		if (Items.Count == 0)
		{
			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "recap-empty");
			builder.AddContent(13, EmptyText);
			builder.CloseElement();
		}

		for (var index = 0; index < Items.Count; index++)
		{
			var item = Items[index];
			var selected = SelectedKeys?.Contains(item.Key) ?? false;

			builder.OpenElement(14, "div");
			builder.AddAttribute(15, "class", selected ? "recap-row recap-row-selected" : "recap-row");
			builder.AddAttribute(16, "data-key", item.Key);

			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "recap-label");
			builder.AddAttribute(19, "title", item.Label);
			builder.AddContent(20, item.Label);
			builder.CloseElement();
			builder.AddMarkupContent(21, "\n");

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "recap-tracks");

			// Regions give each series its own sequence numbers, so RenderSeries can start at 0
			// and the rows still diff correctly.
			builder.OpenRegion(24);
			RenderSeries(builder, item, index, 0);
			builder.CloseRegion();

			if (HasSecond)
			{
				builder.OpenRegion(25);
				RenderSeries(builder, item, index, 1);
				builder.CloseRegion();
			}

			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	private void RenderSeries(RenderTreeBuilder builder, RecapBar item, int index, int series)
	{
		var name = series == 0 ? Series1 : Series2;
		var value = series == 0 ? item.Value1 : item.Value2;
		var text = series == 0 ? item.Text1 : item.Text2;
		var fill = series == 0 ? "recap-fill recap-s1" : "recap-fill recap-s2";

		builder.OpenElement(0, "button");
		builder.AddAttribute(1, "type", "button");
		builder.AddAttribute(2, "class", "recap-series");
		builder.AddAttribute(3, "title", $"{item.Label}: {name} {text}");
		builder.AddAttribute(4, "aria-label", $"{item.Label} {name} {text}");
		// The test id carries the row index and series (0 or 1), e.g. "chart-3-1" for the second
		// amount of the fourth row.
		builder.AddAttribute(5, "data-testid", $"{TestId}-{index}-{series}");
		// The loop's item and series are captured here, so each button reports its own row and
		// series.
		builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Click(item, series)));

		builder.OpenElement(7, "span");
		builder.AddAttribute(8, "class", "recap-track");
		builder.OpenElement(9, "span");
		builder.AddAttribute(10, "class", fill);
		builder.AddAttribute(11, "style", "width:" + RecapFormat.Css(value, Max) + "%");
		builder.CloseElement();
		builder.CloseElement();
		builder.AddMarkupContent(12, "\n");

		builder.OpenElement(13, "span");
		builder.AddAttribute(14, "class", "recap-value");
		builder.AddContent(15, text);
		builder.CloseElement();

		builder.CloseElement();
	}
}
