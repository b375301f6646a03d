/*
 * Backs an admin console page that runs database maintenance actions and reports them as a text
 * log. The page lists Actions, each a category, title and method name, and RunActionAsync switches
 * on that name: the two next-number entries call POService or ShipperService, and every other
 * entry goes to a branch that writes a fixed notice to the log and a snackbar. Each run goes
 * through the busy service's While, first resets the log and progress fields, then appends lines
 * and reports the outcome in both the log and a snackbar. OnChange fires on every log or state
 * change and whenever the busy service changes, until Dispose removes that subscription.
 */
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class DatabaseMaintenanceViewModel : IDisposable
{
	private readonly POService _poService;
	private readonly ShipperService _shipperService;
	private readonly BusyService _busy;
	private readonly ISnackbar _snackbar;
	private readonly ILocator _locator;

	public event Action? OnChange;

	/// <summary>
	/// MethodName is matched as a string in RunActionAsync; the first two entries use nameof, so
	/// renaming those methods keeps them matching, while the literal names always reach the default
	/// branch.
	/// </summary>
	public sealed record MaintenanceAction(string Category, string Title, string MethodName);

	public string ConsoleLog { get; set; } = string.Empty;
	/// <summary>
	/// Together with TaskProgress (reset to 0) and SubTaskVisible (reset to false), this is
	/// restored to 100 by every clear and at the start of every run.
	/// </summary>
	public int TaskMaximum { get; set; } = 100;
	public IReadOnlyList<MaintenanceAction> Actions { get; } =
	[
		new MaintenanceAction("Orders", "Update Next PO#", nameof(UpdateNextPONumberAsync)),
		new MaintenanceAction("Orders", "Update Next Shipper#", nameof(UpdateNextShipperAsync)),
		new MaintenanceAction("Orders", "Update Order Item Types", "UpdateAllOrderItemTypes"),
		new MaintenanceAction("Orders", "Update Order Item Dates", "UpdateAllOrderItemDates"),
		new MaintenanceAction("Search", "Update Search Words", "UpdateSearchFields"),
		new MaintenanceAction("Search", "Update Search Words with Jobs", "UpdateSearchFields2"),
		new MaintenanceAction("Search", "Update Search Words with Bids", "UpdateSearchFieldsBids"),
		new MaintenanceAction("Bids", "Convert Bids to Current", "ConvertBids"),
		new MaintenanceAction("Bids", "Fix priceId property", "FixPriceId"),
		new MaintenanceAction("Bids", "Update Null PriceId", "UpdateNullPriceId"),
		new MaintenanceAction("Timecards", "Update Vacation Pay", "UpdateVacationPay"),
		new MaintenanceAction("Timecards", "Update WC Code", "UpdateWCCode"),
		new MaintenanceAction("Jobs", "Update Prices Estimator", "UpdateJobPriceEstimators"),
		new MaintenanceAction("Jobs", "Update Null Billing Job Number", "UpdateBillingNullJobNumber")
	];

	public DatabaseMaintenanceViewModel(
		POService poService,
		ShipperService shipperService,
		BusyService busy,
		ISnackbar snackbar,
		ILocator locator)
	{
		_poService = poService;
		_shipperService = shipperService;
		_busy = busy;
		_snackbar = snackbar;
		_locator = locator;
		// Subscribing here makes busy-state changes redraw the page; without the unsubscribe in
		// Dispose, the busy service would keep a reference to this view model and keep calling
		// Notify.
		_busy.OnChange += Notify;
	}

	public ILocator Locator => _locator;
	public bool IsBusy => _busy.IsBusy;
	public string Title => "Admin Console";
	public int TaskProgress { get; set; }
	public int TaskMinimum { get; set; }
	public bool SubTaskVisible { get; set; }

	public async Task LoadAsync()
	{
		// The greeting is written only when the log is empty or whitespace, so loading again after
		// a run keeps the existing output.
		if (string.IsNullOrWhiteSpace(ConsoleLog))
		{
			await AppendLogAsync("Admin console ready. Select a maintenance action to run.");
		}

		Notify();
		await Task.CompletedTask;
	}

	public async Task SaveAsync()
	{
		_snackbar.Add("Database maintenance tasks run immediately; nothing to save.", Severity.Info);
		await Task.CompletedTask;
		Notify();
	}

	public async Task ClearLogAsync()
	{
		ConsoleLog = string.Empty;
		TaskProgress = 0;
		TaskMaximum = 100;
		SubTaskVisible = false;
		Notify();
		await Task.CompletedTask;
	}

	public async Task AppendLogAsync(string message)
	{
		// Each message ends with the platform newline, so the log always ends with a line break;
		// after "x" and then "y" it reads "x", newline, "y", newline.
		ConsoleLog = ConsoleLog + message + Environment.NewLine;
		Notify();
		await Task.CompletedTask;
	}

	public async Task RunActionAsync(MaintenanceAction action)
	{
		// A null action is ignored without a log line or snackbar.
		if (action == null)
			return;

		switch (action.MethodName)
		{
			case nameof(UpdateNextPONumberAsync):
				await UpdateNextPONumberAsync();
				break;
			case nameof(UpdateNextShipperAsync):
				await UpdateNextShipperAsync();
				break;
			default:
				await RunNotPortedAsync(action);
				break;
		}
	}

	public async Task UpdateNextPONumberAsync()
	{
		await _busy.While(async () =>
		{
			// The try sits inside the busy wrapper, so a service failure is written to the log and
			// a snackbar instead of escaping to the caller.
			try
			{
				// Resetting first means the log shows only this run, with any error line following
				// the start line.
				await ResetConsoleAsync();
				await AppendLogAsync("Updating next PO number…");
				await _poService.SetNextPONumber();
				await AppendLogAsync("Next PO number updated.");
				_snackbar.Add("Next PO number updated.", Severity.Success);
			}
			catch (Exception ex)
			{
				await AppendLogAsync("Error: " + ex.Message);
				_snackbar.Add("Update failed: " + ex.Message, Severity.Error);
			}
		});
	}

	public async Task UpdateNextShipperAsync()
	{
		await _busy.While(async () =>
		{
			try
			{
				await ResetConsoleAsync();
				await AppendLogAsync("Updating next shipper number…");
				await _shipperService.SetNextShipperNumber();
				await AppendLogAsync("Next shipper number updated.");
				_snackbar.Add("Next shipper number updated.", Severity.Success);
			}
			catch (Exception ex)
			{
				await AppendLogAsync("Error: " + ex.Message);
				_snackbar.Add("Update failed: " + ex.Message, Severity.Error);
			}
		});
	}

	private async Task RunNotPortedAsync(MaintenanceAction action)
	{
		await _busy.While(async () =>
		{
			await ResetConsoleAsync();
			// The category and title are logged so the reader can see which entry was chosen
			// before the fixed notice.
			await AppendLogAsync($"[{action.Category}] {action.Title}");
			await AppendLogAsync("This maintenance action is not yet ported to Blazor.");
			_snackbar.Add($"{action.Title} is not yet available in Blazor.", Severity.Info);
			await Task.CompletedTask;
		});
	}

	/// <summary>
	/// Same reset as ClearLogAsync, called at the start of every run.
	/// </summary>
	private async Task ResetConsoleAsync()
	{
		ConsoleLog = string.Empty;
		TaskProgress = 0;
		TaskMaximum = 100;
		SubTaskVisible = false;
		Notify();
		await Task.CompletedTask;
	}

	private void Notify() => OnChange?.Invoke();
	public void Dispose() => _busy.OnChange -= Notify;
}
