/*
 * Searches shipper items by material fields, job, heat number, PO number and a date range, and
 * keeps the results for the page. The Find properties are string views over one
 * MaterialQueryParameters object, which is the only thing the search reads. FindShipperItemsAsync
 * folds the two dates into that object, calls ShipperService.FindShipperItems and sorts the
 * results, and ClearSearchParameters resets the object, dates and results.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Tasks;
using System.Linq;
using Calteto.Blazor;
using Calteto.Repository;
using DateRange = Cards.Documents.DateRange;

namespace Dorririo.UI.ViewModels;

public class FindShipperItemsViewModel : IDisposable
{
	private readonly ShipperService _service;
	private readonly BusyService _busy;
	private readonly ISnackbar _snackbar;
	private readonly ILocator _locator;

	public event Action? OnChange;

	public MaterialQueryParameters Parameters { get; } = new();

	private List<shipperitem> _items = new();

	public FindShipperItemsViewModel(ShipperService service, BusyService busy, ISnackbar snackbar, ILocator locator)
	{
		_service = service;
		_busy = busy;
		_snackbar = snackbar;
		_locator = locator;
		_busy.OnChange += Notify;
	}

	public ILocator Locator => _locator;
	public bool IsBusy => _busy.IsBusy;
	public string Title => "Find Shipper Items";
	public IReadOnlyList<shipperitem> ShipperItems => _items;
	public shipperitem? SelectedItem { get; set; }

	/// <summary>
	/// Each Find property writes straight into Parameters; reading maps a null field to an empty
	/// string for text inputs, and FindPO maps to Number.
	/// </summary>
	public string FindType { get => Parameters.MaterialType ?? string.Empty; set => Parameters.MaterialType = value; }
	public string FindSize { get => Parameters.MaterialSize ?? string.Empty; set => Parameters.MaterialSize = value; }
	public string FindGrade { get => Parameters.MaterialGrade ?? string.Empty; set => Parameters.MaterialGrade = value; }
	public string FindJob { get => Parameters.Job ?? string.Empty; set => Parameters.Job = value; }
	public string FindHeat { get => Parameters.HeatNumber ?? string.Empty; set => Parameters.HeatNumber = value; }
	public string FindPO { get => Parameters.Number ?? string.Empty; set => Parameters.Number = value; }
	public DateTime? DateStart { get; set; }
	public DateTime? DateEnd { get; set; }

	public async Task LoadAsync()
	{
		await Task.CompletedTask;
		Notify();
	}

	public async Task FindShipperItemsAsync()
	{
		await _busy.While(async () =>
		{
			try
			{
				// A range is built when either date is set; with only DateStart the end equals the
				// start, so start D and no end searches D to D, while with only DateEnd the start
				// stays null.
				if (DateStart != null || DateEnd != null)
				{
					Parameters.Date = new DateRange
					{
						Start = DateStart,
						End = DateEnd ?? DateStart
					};
				}
				else
				{
					// Parameters persists between searches, so without this reset an earlier range
					// would still filter.
					Parameters.Date = null;
				}

				var results = await _service.FindShipperItems(Parameters);
				// Highest number first; on failure _items keeps the previous results.
				_items = results.OrderByDescending(i => i.number).ToList();
			}
			catch (Exception ex)
			{
				_snackbar.Add("Error finding shipper items: " + ex.Message, Severity.Error);
			}
		});
		Notify();
	}

	public void ClearSearchParameters()
	{
		Parameters.ClearParameters();
		DateStart = null;
		DateEnd = null;
		// Replaces the list rather than clearing it, so a reference taken earlier from
		// ShipperItems still holds the old results.
		_items = new();
		Notify();
	}

	private void Notify() => OnChange?.Invoke();
	public void Dispose() => _busy.OnChange -= Notify;
}
