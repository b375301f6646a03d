/*
 * Holds imported job rows for an import page: Data is a list of string dictionaries and
 * OverwriteExisting an option flag. SaveAsync just calls ImportItemsAsync, which warns and returns
 * when Data is empty and otherwise runs under the busy service, sets ImportStatus to a fixed
 * notice and shows it in a snackbar. OnChange follows its own updates and busy-service changes
 * until Dispose.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using System.Linq;
using Dorririo.UI.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class ImportJobViewModel : IDisposable
{
	private readonly JobFunctionService _jobService;
	private readonly BusyService _busy;
	private readonly ISnackbar _snackbar;
	private readonly ILocator _locator;

	public event Action? OnChange;

	public IReadOnlyList<Dictionary<string, string>> Data { get; set; } = Array.Empty<Dictionary<string, string>>();

	public ImportJobViewModel(JobFunctionService jobService, BusyService busy, ISnackbar snackbar, ILocator locator)
	{
		_jobService = jobService;
		_busy = busy;
		_snackbar = snackbar;
		_locator = locator;
		_busy.OnChange += Notify;
	}

	public ILocator Locator => _locator;
	public bool IsBusy => _busy.IsBusy;
	public string Title => "Import Jobs";
	public string? ImportStatus { get; set; }
	public bool OverwriteExisting { get; set; }

	public async Task LoadAsync()
	{
		await Task.CompletedTask;
		Notify();
	}

	public async Task SaveAsync()
	{
		await ImportItemsAsync();
	}

	public async Task ImportItemsAsync()
	{
		// The empty check comes before the busy wrapper, so an empty import neither enters the
		// busy state nor calls Notify.
		if (!Data.Any())
		{
			_snackbar.Add("No import data loaded.", Severity.Warning);
			return;
		}

		await _busy.While(async () =>
		{
			try
			{
				ImportStatus = "Import not yet fully wired in Blazor.";
				_snackbar.Add(ImportStatus, Severity.Info);
				await Task.CompletedTask;
			}
			catch (Exception ex)
			{
				_snackbar.Add("Import failed: " + ex.Message, Severity.Error);
			}
		});
		Notify();
	}

	private void Notify() => OnChange?.Invoke();
	public void Dispose() => _busy.OnChange -= Notify;
}
