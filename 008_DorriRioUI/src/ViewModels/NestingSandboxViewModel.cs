/*
 * Drives the nesting sandbox page: a paged list of nests loaded through the repository, the
 * selected nest with its stock and part lists, and run and print commands routed to the host. The
 * page registers an edit-commit callback and uses ConfirmCloseAsync to save or discard unsaved
 * repository changes. Paging state remembers the filter it was built with, so ShowMoreAsync
 * restarts the query when CurrentFilter has changed. Long operations run inside the busy scope and
 * failures become snackbars; Dispose removes the busy subscription.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Hosting;
using Dorririo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// State and commands for the web nesting sandbox. Run and print route through
/// <see cref="INestingSandboxHost"/>.
/// </summary>
public class NestingSandboxViewModel : IDisposable
{
	private readonly SandboxNest2Service _service;
	private readonly BusyService _busy;
	private readonly ISnackbar _snackbar;
	private readonly ILocator _locator;
	private readonly IMTypeMSizeCache _sizeCache;
	private readonly INestingSandboxHost _host;

	/// <summary>
	/// The live paged query and the filter it was built with; together they decide whether
	/// ShowMoreAsync continues paging or reloads.
	/// </summary>
	private Cards.Services.PagedQuery<SandboxNest2>? _pagedQuery;
	private string? _queryFilter;
	private List<SandboxNest2> _nests = new();

	public event Action? OnChange;

	public string CurrentFilter { get; set; } = string.Empty;

	public NestingSandboxViewModel(
		SandboxNest2Service service,
		BusyService busy,
		ISnackbar snackbar,
		ILocator locator,
		IMTypeMSizeCache sizeCache,
		INestingSandboxHost host)
	{
		_service = service;
		_busy = busy;
		_snackbar = snackbar;
		_locator = locator;
		_sizeCache = sizeCache;
		_host = host;
		_busy.OnChange += Notify;
	}

	public ILocator Locator => _locator;
	public IMTypeMSizeCache SizeCache => _sizeCache;
	public bool IsBusy => _busy.IsBusy;
	public string Title => "Nesting Sandbox";

	public IReadOnlyList<SandboxNest2> Nests => _nests;

	public SandboxNest2? CurrentNest
	{
		get => _currentNest;
		set
		{
			// Reassigning the same nest keeps the current stock and part selections and raises
			// nothing.
			if (ReferenceEquals(_currentNest, value))
				return;
			_currentNest = value;
			// Selections belong to the previous nest, so they are cleared when the nest changes.
			CurrentStockItem = null;
			CurrentPartItem = null;
			Notify();
		}
	}

	private SandboxNest2? _currentNest;

	public int TabIndex { get; set; }

	public NestingItem? CurrentStockItem { get; set; }

	public NestingItem? CurrentPartItem { get; set; }

	public bool CanEdit => CurrentNest != null;

	public IRepository? Repository => _locator.Repository();

	public bool HasChanges => Repository?.HasChanges() ?? false;

	public bool CanSave => HasChanges && !IsBusy;

	public void NotifyChanged() => Notify();

	private Func<Task<FocusedCommitOutcome>>? _commitEdit;

	/// <summary>Registered by the page; commits any open focused edit.</summary>
	public void AttachEditCommit(Func<Task<FocusedCommitOutcome>>? commit)
	{
		_commitEdit = commit;
	}

	/// <summary>Commit the in-progress edit panel.</summary>
	public Task<FocusedCommitOutcome> CommitOpenEditAsync()
	{
		// With no registered callback the edit counts as committed.
		return _commitEdit?.Invoke() ?? Task.FromResult(FocusedCommitOutcome.Committed);
	}

	/// <summary>
	/// The prompt answers true to save, false to discard and null to cancel. Saving allows the
	/// close only if no changes remain afterwards, so a failed save keeps the page open; discard
	/// allows it; cancel refuses it.
	/// </summary>
	public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
	{
		if (!HasChanges)
			return true;
		var save = await prompt();
		if (save == true)
		{
			await SaveAsync();
			return !HasChanges;
		}
		if (save == false)
			return true;
		return false;
	}

	public bool HostAvailable => _host.IsAvailable;

	public bool CanRunNest => HostAvailable && CurrentNest != null && !IsBusy;

	public bool CanPrint => CanRunNest;

	/// <summary>Bumped after a successful Run so the grid repaints.</summary>
	public int ResultsRevision { get; private set; }

	public async Task LoadAsync()
	{
		await _busy.While(async () =>
		{
			try
			{
				// Cleared before the query runs, so a failed load leaves an empty list.
				_nests = new();
				_queryFilter = CurrentFilter;
				// Pages of 20; the filter is recorded first so ShowMoreAsync can detect a change.
				_pagedQuery = _service.PagedQuery(CurrentFilter, 20);
				var items = await _pagedQuery.ExecuteNext();
				_nests = _locator.Repository().StoreItems(items).ToList();
				Notify();
			}
			catch (Exception ex)
			{
				_snackbar.Add("Error loading nests: " + Cards.Services.HttpUserMessage.ForDisplay(ex), Severity.Error);
			}
		});
	}

	public async Task ShowMoreAsync()
	{
		// For example, after loading with filter "A" and then typing "B", this reloads from the
		// first page of "B" instead of appending.
		if (_pagedQuery == null || !string.Equals(_queryFilter, CurrentFilter, StringComparison.Ordinal))
		{
			await LoadAsync();
			return;
		}
		await _busy.While(async () =>
		{
			try
			{
				var items = await _pagedQuery.ExecuteNext();
				// Nests already in the list are skipped so overlapping pages do not add
				// duplicates.
				var newly = _locator.Repository().StoreItems(items).Where(n => !_nests.Contains(n));
				_nests = _nests.Concat(newly).ToList();
				Notify();
			}
			catch (Exception ex)
			{
				_snackbar.Add("Error loading nests: " + Cards.Services.HttpUserMessage.ForDisplay(ex), Severity.Error);
			}
		});
	}

	public void NewNest()
	{
		var nest = new SandboxNest2();
		nest.SetNewId();
		nest.Name = "New Nest";
		// The nest is added to the repository first and the returned instance is listed and
		// selected.
		var stored = _locator.Repository().StoreItem(nest);
		_nests = _nests.Append(stored).ToList();
		// Setting CurrentNest also clears the stock and part selections.
		CurrentNest = stored;
		TabIndex = 0;
		Notify();
	}

	public NestingItem? NewStockItem()
	{
		if (CurrentNest == null)
			return null;
		var item = NewItem();
		CurrentNest.Stock.Add(item);
		CurrentStockItem = item;
		Notify();
		return item;
	}

	public void DeleteStockItem()
	{
		var nest = CurrentNest;
		if (nest == null || CurrentStockItem == null)
			return;
		// Deletes only when the selected item is in this nest's stock list; otherwise nothing
		// changes and no event is raised.
		if (nest.Stock.Contains(CurrentStockItem))
		{
			nest.Stock.Remove(CurrentStockItem);
			CurrentStockItem = null;
			Notify();
		}
	}

	public NestingItem? NewPartItem()
	{
		if (CurrentNest == null)
			return null;
		var item = NewItem();
		CurrentNest.Parts.Add(item);
		CurrentPartItem = item;
		Notify();
		return item;
	}

	public void DeletePartItem()
	{
		var nest = CurrentNest;
		if (nest == null || CurrentPartItem == null)
			return;
		if (nest.Parts.Contains(CurrentPartItem))
		{
			nest.Parts.Remove(CurrentPartItem);
			CurrentPartItem = null;
			Notify();
		}
	}

	public async Task RunNestAsync()
	{
		if (CurrentNest == null || !_host.IsAvailable)
			return;
		// Captured before the busy scope so the run uses this nest even if the selection changes
		// while it waits.
		var nest = CurrentNest;
		await _busy.While(async () =>
		{
			try
			{
				await _host.RunAsync(nest, _sizeCache);
				// Incremented only on success, so the results grid repaints only after a completed
				// run.
				ResultsRevision++;
			}
			catch (Exception ex)
			{
				_snackbar.Add("Run Nest failed: " + Cards.Services.HttpUserMessage.ForDisplay(ex), Severity.Error);
			}
		});
		Notify();
	}

	public async Task PrintAsync(NestingPrintKind kind)
	{
		if (CurrentNest == null || !_host.IsAvailable)
			return;
		// Printing runs outside the busy scope, so IsBusy does not change while it prints.
		try
		{
			await _host.PrintAsync(CurrentNest, kind);
		}
		catch (Exception ex)
		{
			_snackbar.Add("Print failed: " + Cards.Services.HttpUserMessage.ForDisplay(ex), Severity.Error);
		}
	}

	public async Task SaveAsync()
	{
		await _busy.While(async () =>
		{
			try
			{
				await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
				_snackbar.Add("Saved.", Severity.Success);
			}
			catch (Exception ex)
			{
				_snackbar.Add("Save failed: " + ex.Message, Severity.Error);
			}
		});
		Notify();
	}

	private static NestingItem NewItem()
	{
		var item = new NestingItem();
		item.SetNewId();
		// New stock and part items start with a quantity of 1.
		item.quan = 1;
		return item;
	}

	private void Notify() => OnChange?.Invoke();

	public void Dispose() => _busy.OnChange -= Notify;
}
