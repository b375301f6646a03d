/*
 * Code-behind for a job editor that writes customer, discount and tax-rate edits into the cascaded
 * job and tracks which single history panel is open.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;

namespace Dorririo.UI.Components.JobComponents;

public partial class JobInfo : ComponentBase
{
	private const string StatusHistory = "status";
	private const string PercentHistory = "percent";
	private const string TaxHistory = "tax";

	/// <summary>
	/// At most one history panel is open at a time; null means none.
	/// </summary>
	private string? _openHistory;

	[CascadingParameter]
	public job? Job { get; set; }

	[Parameter]
	public Func<string, CancellationToken, Task<IEnumerable<businessRecord>>>? SearchCustomers { get; set; }

	[Parameter]
	public EventCallback<businessRecord> CustomerChanged { get; set; }

	/// <summary>
	/// Prefers a non-empty nickname, then the name, and returns empty text for a null customer.
	/// </summary>
	private static string CustomerText(businessRecord? customer)
	{
		if (!string.IsNullOrEmpty(customer?.Nickname))
		{
			return customer.Nickname;
		}
		return customer?.Name ?? string.Empty;
	}

	/// <summary>
	/// The job is updated before the parent is notified.
	/// </summary>
	private async Task OnCustomer(businessRecord value)
	{
		if (Job is not null)
		{
			Job.customer = value;
		}
		await CustomerChanged.InvokeAsync(value);
	}

	private void OnDiscount(string text)
	{
		if (Job is not null)
		{
			Job.Discount = JobInfoFieldFormat.ParseCurrency(text);
		}
	}

	private void OnTaxRate(string text)
	{
		if (Job is not null)
		{
			Job.taxRate = JobInfoFieldFormat.ParsePercent(text);
		}
	}

	/// <summary>
	/// Toggling the open key closes it; another key switches straight to that panel.
	/// </summary>
	private void ToggleHistory(string key) => _openHistory = _openHistory == key ? null : key;
	private void CloseHistory() => _openHistory = null;

	/// <summary>
	/// Sorts oldest first; a null collection becomes empty.
	/// </summary>
	private static IEnumerable<History<T>> Ordered<T>(IEnumerable<History<T>>? rows)
		=> rows?.OrderBy(row => row.date) ?? Enumerable.Empty<History<T>>();

	private void DeletePercentHistory(History<decimal> row) => Job?.PercentCompleteHistory.Remove(row);
}
