/*
 * Backs an editor screen that lists business records of one kind, filters them by name, and edits
 * one selected record along with its contacts and communications. Subclasses supply the kind
 * through BusinessType, CanEditKind, LoadKindAsync and IsThisKind. LoadAsync fills a master list
 * from the repository, ApplyFilter derives the visible list from it, and the selection properties
 * cascade so that choosing a record clears the contact and communication selections. Sync pushes
 * arrive on another thread and change the same master list under a shared lock. Most changes raise
 * OnChange, and Dispose unhooks every handler the constructor attached.
 */
using System.Text.Json;
using Cards.Documents;
using MudBlazor;
using Dorririo.UI;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Implements IShellCloseable so the shell can ask whether to save, discard or stay open before it
/// closes this screen.
/// </summary>
public abstract class ProspectEditorViewModelBase : IDisposable, IShellCloseable
{
	private readonly BusyService _busy;
	private readonly ISnackbar _snackbar;
	private readonly ILocator _locator;
	private readonly ISyncService? _sync;
	/// <summary>
	/// Holds 0 while live and 1 once disposed; it is an int so that Interlocked.Exchange and
	/// Volatile.Read can test it from both the UI and sync threads.
	/// </summary>
	private int _disposed;
	protected readonly BusinessFunctionService ProspectService;

	protected ProspectEditorViewModelBase(
		BusinessFunctionService prospectService,
		BusyService busy,
		ISnackbar snackbar,
		ILocator locator,
		ISyncService? sync = null)
	{
		ProspectService = prospectService;
		_busy = busy;
		_snackbar = snackbar;
		_locator = locator;
		_sync = sync;
		// Repaints when the busy state flips, so the IsBusy-dependent Can properties refresh;
		// Dispose removes this handler.
		_busy.OnChange += Notify;
		// Without a sync service, the list changes only through LoadAsync and local edits.
		if (_sync != null)
		{
			_sync.DocumentUpdated += OnDocumentUpdated;
			_sync.DocumentDeleted += OnDocumentDeleted;
		}
	}

	public ILocator Locator => _locator;

	/// <summary>
	/// Resolved through the locator on each access rather than cached.
	/// </summary>
	protected IRepository Repository => _locator.Repository();
	protected BusyService Busy => _busy;
	protected ISnackbar Snackbar => _snackbar;
	public abstract string Title { get; }
	protected abstract string Noun { get; }

	/// <summary>Kind of business this screen creates: clients are marked as customers, all others as vendors.</summary>
	protected abstract BusinessType BusinessType { get; }

	/// <summary>True when the current user may add and save records of this kind.</summary>
	protected abstract bool CanEditKind { get; }

	/// <summary>Loads the records of this kind.</summary>
	protected abstract Task<IEnumerable<business>> LoadKindAsync();

	/// <summary>True when <paramref name="b"/> belongs to this kind.</summary>
	protected abstract bool IsThisKind(business b);

	/// <summary>Waits until the service has finished its initial load.</summary>
	protected virtual Task WaitForSyncAsync() => ProspectService.Initializing;

	/// <summary>
	/// _all holds every listed record of this kind, sorted by name; _filtered is the snapshot
	/// exposed through Prospects and is rebuilt only by ApplyFilter.
	/// </summary>
	List<business> _all = [];
	List<business> _filtered = [];
	/// <summary>
	/// Guards _all and _ownIds: sync pushes change them on the sync thread while the UI thread
	/// loads, filters or reads them.
	/// </summary>
	readonly object _listGate = new();
	/// <summary>
	/// Ids of records this screen has loaded, added or received by push; HasChanges and
	/// DiscardChanges use it through Owns to confine themselves to those records.
	/// </summary>
	readonly HashSet<string> _ownIds = new(StringComparer.Ordinal);
	string _searchText = String.Empty;
	string _contactFilter = String.Empty;

	public IReadOnlyList<communicationType> CommunicationTypes { get; } = Enum.GetValues<communicationType>();

	public bool IsBusy => _busy.IsBusy;
	public bool HasLoaded { get; private set; }
	/// <summary>
	/// Capitalises only the first letter, so a Noun of "prospect" gives "Prospect"; Noun must be
	/// non-empty or the indexing throws.
	/// </summary>
	public string NounTitle => Char.ToUpperInvariant(Noun[0]) + Noun[1..];
	public virtual string SearchWatermark => "Enter Name to Search";

	/// <summary>
	/// ApplyFilter replaces this list rather than mutating it, so a caller holding an earlier
	/// reference keeps a stable snapshot.
	/// </summary>
	public IReadOnlyList<business> Prospects => _filtered;

	public business? Prospect
	{
		get => _prospect;
		// Any new record clears all three child selections, because they belonged to the previous
		// record.
		private set
		{
			_prospect = value;
			_currentContact = null;
			_selectedContactCommunication = null;
			_selectedCommunication = null;
			Notify();
		}
	}

	business? _prospect;
	contact? _currentContact;
	communication? _selectedContactCommunication;
	communication? _selectedCommunication;

	public contact? CurrentContact
	{
		get => _currentContact;
		// The communication selection belonged to the previous contact, so it is cleared.
		set
		{
			_currentContact = value;
			_selectedContactCommunication = null;
			Notify();
		}
	}

	public communication? SelectedContactCommunication
	{
		get => _selectedContactCommunication;
		set
		{
			_selectedContactCommunication = value;
			Notify();
		}
	}

	public communication? SelectedCommunication
	{
		get => _selectedCommunication;
		set
		{
			_selectedCommunication = value;
			Notify();
		}
	}

	public string SearchText
	{
		get => _searchText;
		set
		{
			// Null becomes empty, which ApplyFilter treats as no search.
			_searchText = value ?? String.Empty;
			ApplyFilter();
		}
	}

	public string ContactFilter
	{
		get => _contactFilter;
		set
		{
			// Contact filtering is computed on demand in CurrentContacts, so only a repaint is
			// needed here.
			_contactFilter = value ?? String.Empty;
			Notify();
		}
	}

	public IEnumerable<contact> CurrentContacts
	{
		get
		{
			if (Prospect is null) return [];
			if (String.IsNullOrWhiteSpace(ContactFilter)) return Prospect.Contacts;
			// Contacts with a blank name always pass, so a freshly added contact stays visible
			// while its name is still empty.
			return Prospect.Contacts.Where(c =>
				c.name.ContainsEX(ContactFilter, StringComparison.InvariantCultureIgnoreCase) ||
				String.IsNullOrWhiteSpace(c.name));
		}
	}

	public IEnumerable<communication> CurrentContactCommunications =>
		CurrentContact?.communications ?? new ObservableDocumentCollection<communication>();

	public IEnumerable<communication> ProspectCommunications =>
		Prospect?.communications ?? new ObservableDocumentCollection<communication>();

	public bool IsEnabled => Prospect is not null && !IsBusy;
	public bool CanAdd => !IsBusy && CanEditKind;

	/// <summary>True when records held by this screen have unsaved changes.</summary>
	public bool HasChanges => ShellDocumentClose.HasUnsavedChanges<business>(_locator.Repository(), Owns);

	public bool CanSave => !IsBusy && HasChanges;
	public bool CanAddContact => IsEnabled;
	public bool CanRemoveContact => IsEnabled && CurrentContact is not null;
	public bool CanAddContactCommunication => IsEnabled && CurrentContact is not null;
	public bool CanRemoveContactCommunication => IsEnabled && SelectedContactCommunication is not null;
	public bool CanAddCommunication => IsEnabled;
	public bool CanRemoveCommunication => IsEnabled && SelectedCommunication is not null;

	public bool CanRunMerge =>
		CanMerge &&
		IsEnabled &&
		CanEditKind &&
		BusinessMerge.HasDualRoleMergeRights(_locator.Current.CurrentUser(), Prospect, null);

	public string Name
	{
		get => Prospect?.name ?? "";
		set
		{
			if (Prospect is not null)
			{
				Prospect.name = value;
				// A name change can move the record into or out of the search results, so the list
				// is refiltered instead of just repainted.
				ApplyFilter();
			}
		}
	}

	public string Nickname
	{
		get => Prospect?.nickname ?? "";
		set
		{
			if (Prospect is not null)
			{
				Prospect.nickname = value;
				Notify();
			}
		}
	}

	public string Abbreviation
	{
		get => Prospect?.abbreviation ?? "";
		set
		{
			if (Prospect is not null)
			{
				Prospect.abbreviation = value;
				Notify();
			}
		}
	}

	public bool IsActive
	{
		get => Prospect?.IsActive ?? false;
		set
		{
			if (Prospect is not null)
			{
				Prospect.IsActive = value;
				Notify();
			}
		}
	}

	public async Task LoadAsync()
	{
		// Errors are caught inside the busy scope and shown in a snackbar rather than thrown to
		// the caller.
		await _busy.While(async () =>
		{
			try
			{
				// Captured before the reload so the same record can be reselected afterwards.
				var selectedId = Prospect?.Id;
				var repository = _locator.Repository();

				// A brand-new record that hasn't been saved may not come back from the query,
				// so hold on to it and keep it in the list.
				repository.AcceptGlobalAddedItems<business>(_ => true);

				// The kind query runs only after the service's initial load has finished.
				await WaitForSyncAsync();
				var items = await LoadKindAsync();
				// Records deleted locally but not yet saved are kept out of the reloaded list.
				var deleted = repository.DeletedItems<business>().Select(b => b.Id).ToHashSet(StringComparer.Ordinal);
				lock (_listGate)
				{
					// StoreItems returns the repository's instances, unsaved new records of this
					// kind are appended, Distinct drops those that appear in both, and the result
					// is sorted by name ignoring case.
					_all = repository.StoreItems(items).Where(b => b is not null)
						.Concat(repository.NewItems<business>().Where(IsThisKind))
						.Distinct()
						.Where(b => !deleted.Contains(b.Id))
						.OrderBy(b => b.name, StringComparer.OrdinalIgnoreCase)
						.ToList();
					// Ids are only ever added here, so records loaded earlier stay owned.
					Own(_all);
					HasLoaded = true;
					ApplyFilter();
					// Reselects by id, not by reference, because the reload may return new instances.
					// The contact and communication selections are kept only when the same instance
					// comes back; otherwise they are cleared. If the id is gone, nothing is selected.
					var reselected = selectedId is null ? null : _all.FirstOrDefault(b => b.Id == selectedId);
					// Assigning through the property clears the child selections, so the
					// assignment is skipped when the same instance is already selected.
					if (!ReferenceEquals(reselected, _prospect)) Prospect = reselected;
				}
			}
			catch (Exception x)
			{
				_snackbar.Add($"Error loading {Noun}s: {HttpUserMessage.ForDisplay(x)}", Severity.Error);
			}
		});
		// Repaints after the busy scope has returned.
		Notify();
	}

	/// <summary>True when <paramref name="b"/> is one of the records this screen holds.</summary>
	protected bool Owns(business? b)
	{
		var id = b?.Id;
		// A null, empty or unknown id is never owned.
		lock (_listGate) return id is { Length: > 0 } && _ownIds.Contains(id);
	}

	void Own(IEnumerable<business> items)
	{
		foreach (var b in items)
		{
			if (!String.IsNullOrEmpty(b?.Id)) _ownIds.Add(b.Id);
		}
	}

	/// <summary>
	/// Clears the selection field directly, without notifying; callers follow with ApplyFilter to
	/// repaint, and ApplyBusinessDeleted also clears the child selections itself.
	/// </summary>
	protected void RemoveFromList(business b)
	{
		lock (_listGate) _all.Remove(b);
		if (ReferenceEquals(_prospect, b)) _prospect = null;
	}

	public void ApplyFilter()
	{
		lock (_listGate)
		{
			IEnumerable<business> query = _all;
			if (!String.IsNullOrWhiteSpace(SearchText))
			{
				// The trimmed search text is passed to ContainsEX with an invariant-culture,
				// ignore-case comparison.
				query = query.Where(b => b.name.ContainsEX(SearchText.Trim(), StringComparison.InvariantCultureIgnoreCase));
			}
			// Materialised inside the lock so the UI never enumerates _all while a sync push is
			// changing it.
			_filtered = query.ToList();
		}
		Notify();
	}

	public void Select(business prospect)
	{
		Prospect = prospect;
	}

	/// <summary>Create a brand-new record and start editing it, saved on Save.</summary>
	public void Add()
	{
		// Does nothing while the screen is busy or when the user lacks edit rights.
		if (!CanAdd) return;
		var prospect = new business();
		prospect.SetAsNew(_locator);
		prospect.SetNewId();
		prospect.CompanyId = _locator.GetCompanyId();
		prospect.Address = new address();
		// Any kind other than Customer becomes a vendor.
		if (BusinessType == BusinessType.Customer) prospect.IsCustomer = true;
		else prospect.IsVendor = true;

		// Stored as new so the next save writes it, and its id is owned so it counts toward
		// HasChanges.
		_locator.Repository().StoreNew(prospect);
		lock (_listGate)
		{
			Own(new[] { prospect });
			_all.Add(prospect);
		}

		// The search is cleared through the field and ApplyFilter then refilters once, which keeps
		// the new unnamed record from being hidden by an old search.
		_searchText = String.Empty;
		ApplyFilter();
		Prospect = prospect;
	}

	public void AddContact()
	{
		if (Prospect is null) return;
		var newContact = new contact();
		newContact.SetNewId();
		Prospect.Contacts.Add(newContact);
		CurrentContact = newContact;
	}

	public void RemoveContact()
	{
		if (Prospect is null || CurrentContact is null) return;
		Prospect.Contacts.Remove(CurrentContact);
		CurrentContact = null;
	}

	public void AddContactCommunication()
	{
		if (CurrentContact is null) return;
		var newCommunication = new communication();
		CurrentContact.communications.Add(newCommunication);
		SelectedContactCommunication = newCommunication;
	}

	public void RemoveContactCommunication()
	{
		if (CurrentContact is null || SelectedContactCommunication is null) return;
		CurrentContact.communications.Remove(SelectedContactCommunication);
		SelectedContactCommunication = null;
	}

	public void AddCommunication()
	{
		if (Prospect is null) return;
		var newCommunication = new communication();
		Prospect.communications.Add(newCommunication);
		SelectedCommunication = newCommunication;
	}

	public void RemoveCommunication()
	{
		if (Prospect is null || SelectedCommunication is null) return;
		Prospect.communications.Remove(SelectedCommunication);
		SelectedCommunication = null;
	}

	public void SetContactName(contact item, string? value) { item.name = value; Notify(); }
	public void SetContactDescription(contact item, string? value) { item.description = value; Notify(); }
	public void SetContactActive(contact item, bool value) { item.active = value; Notify(); }

	public void SetCommunicationType(communication item, communicationType value) { item.type = value; Notify(); }
	/// <summary>
	/// Null is stored as an empty string for value and description, whereas the contact setters
	/// keep null.
	/// </summary>
	public void SetCommunicationValue(communication item, string? value) { item.value = value ?? ""; Notify(); }
	public void SetCommunicationDescription(communication item, string? value) { item.description = value ?? ""; Notify(); }

	public void SetAddress(address? value)
	{
		var p = Prospect;
		// A null address or the same instance is not assigned, but the screen still repaints.
		if (p is not null && value is not null && !ReferenceEquals(p.Address, value))
			p.Address = value;
		Notify();
	}

	public string ListLabel(business b) =>
		String.IsNullOrWhiteSpace(b.name) ? $"(new {Noun})" : b.name!;

	// --- records ---

	public async Task SaveAsync()
	{
		// CanSave already requires that the screen is not busy and has unsaved changes.
		if (!CanSave) return;
		if (!CanEditKind)
		{
			_snackbar.Add($"You are not authorized to save {Noun}s.", Severity.Warning);
			return;
		}
		await _busy.While(async () =>
		{
			try
			{
				await SaveRepositoryAsync();
				// Success is judged by whether changes remain after saving, so a save that leaves
				// records dirty reports failure even without an exception.
				if (!HasChanges) _snackbar.Add("Saved.", Severity.Success);
				else _snackbar.Add("Save failed.", Severity.Error);
			}
			catch (Exception x)
			{
				_snackbar.Add($"Save failed: {x.Message}", Severity.Error);
			}
		});
		Notify();
	}

	protected virtual Task SaveRepositoryAsync() =>
		ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());

	// --- IShellCloseable ---

	bool IShellCloseable.HasUnsavedChanges => HasChanges;
	string IShellCloseable.DisplayName => Title;
	/// <summary>
	/// Lets the shell save without prompting, using the same check-then-save helper as
	/// ConfirmCloseAsync.
	/// </summary>
	Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);

	/// <summary>
	/// The prompt returns true to save, false to discard or null to cancel; the result tells
	/// whether the screen may close, and it closes at once when nothing is unsaved.
	/// </summary>
	public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
	{
		if (!HasChanges) return true;

		var choice = await prompt();
		if (choice == true)
		{
			return await ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);
		}

		if (choice == false)
		{
			DiscardChanges();
			return true;
		}

		return false;
	}

	public void DiscardChanges()
	{
		// Drops pending changes only on owned records, then empties the lists and selection so
		// nothing stale stays shown until LoadAsync runs again.
		ShellDocumentClose.DiscardPending<business>(_locator, _locator.Repository(), Owns);
		lock (_listGate)
		{
			_all = [];
			_filtered = [];
			_prospect = null;
			_currentContact = null;
		}
		Notify();
	}

	protected void Notify() => OnChange?.Invoke();
	public event Action? OnChange;

	public void Dispose()
	{
		// Exchange ensures that a second Dispose, including one racing with the first, returns
		// without unhooking twice.
		if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
		_busy.OnChange -= Notify;
		if (_sync != null)
		{
			_sync.DocumentUpdated -= OnDocumentUpdated;
			_sync.DocumentDeleted -= OnDocumentDeleted;
		}
	}

	void OnDocumentUpdated(JsonDocument doc)
	{
		// A push that arrives after Dispose is ignored.
		if (Volatile.Read(ref _disposed) != 0) return;
		var id = BusinessNoticeId(doc);
		// Applied under the list lock, as the push arrives on the sync thread.
		if (id is not null) lock (_listGate) ApplyBusinessUpdated(doc, id);
	}

	void OnDocumentDeleted(JsonDocument doc)
	{
		if (Volatile.Read(ref _disposed) != 0) return;
		var id = BusinessNoticeId(doc);
		if (id is not null) lock (_listGate) ApplyBusinessDeleted(id);
	}

	static string? BusinessNoticeId(JsonDocument? doc)
	{
		// Only business documents with a non-empty id are handled; anything else yields null and
		// is ignored.
		if (doc is null || GenericsService.DocumentType(doc) != typeof(business)) return null;
		var id = doc.Id;
		return String.IsNullOrEmpty(id) ? null : id;
	}

	/// <summary>
	/// Looked up on each use; it is null when no matching cache is registered, in which case pushed
	/// documents are deserialised directly.
	/// </summary>
	ITypeCache<business>? BusinessCache =>
		_locator.Current.GetService(typeof(ITypeCache<business>)) as ITypeCache<business>;

	/// <summary>
	/// Apply a pushed business doc.  A listed record that no longer belongs to this kind and has
	/// no local changes drops out of the list; a new record of this kind is added.
	/// </summary>
	internal void ApplyBusinessUpdated(JsonDocument doc, string id)
	{
		// Pushes that arrive before the first load are ignored, since _all has not been filled
		// yet.
		if (!HasLoaded) return;
		var cache = BusinessCache;
		var local = _all.FirstOrDefault(b => b.Id == id);
		if (local is not null)
		{
			// A listed record that no longer matches this kind leaves the list only when it has no
			// local edits, so unsaved work stays visible; either way the list is resorted, because
			// the name may have changed.
			if (!IsThisKind(local) && !local.HasChanges())
			{
				RemoveFromList(local);
			}
			Resort();
			return;
		}

		var prospect = cache?.Find(id);
		if (prospect is null)
		{
			// A record the cache reports as evicted is not rebuilt from the push.
			if (cache?.WasEvicted(id) == true) return;
			if (doc.ToObject(typeof(business)) is not business d) return;
			// Marks the deserialised copy as unchanged so it doesn't count as a local edit.
			d.AcceptChanges();
			prospect = d;
		}

		// Records of another kind, and records deleted locally but not yet saved, are not added.
		if (!IsThisKind(prospect) || Repository.DeletedItems<business>().Any(b => b.Id == id))
		{
			return;
		}

		// The instance StoreItem returns is listed when there is one; otherwise the pushed
		// instance is listed.
		var stored = Repository.StoreItem(prospect) ?? prospect;
		Own(new[] { stored });
		if (!_all.Contains(stored)) _all.Add(stored);
		Resort();
	}

	/// <summary>
	/// Handle a delete another computer pushed: the record leaves the list, and when it was
	/// selected the user is told.
	/// </summary>
	internal void ApplyBusinessDeleted(string id)
	{
		// Ids not in the list are ignored.
		var b = _all.FirstOrDefault(x => x.Id == id);
		if (b is null) return;

		var wasSelected = ReferenceEquals(_prospect, b);
		RemoveFromList(b);
		if (wasSelected)
		{
			_currentContact = null;
			_selectedContactCommunication = null;
			_selectedCommunication = null;
			var name = String.IsNullOrWhiteSpace(b.name) ? $"This {Noun}" : b.name!;
			_snackbar.Add($"{name} was deleted or merged on another computer.", Severity.Warning);
		}
		ApplyFilter();
	}

	void Resort()
	{
		// Called under _listGate from the push handlers; Monitor locks are reentrant, so
		// ApplyFilter taking the same lock again does not block.
		_all = _all.OrderBy(b => b.name, StringComparer.OrdinalIgnoreCase).ToList();
		ApplyFilter();
	}

	/// <summary>
	/// Always true at this level; CanRunMerge adds the real conditions.
	/// </summary>
	public bool CanMerge => true;

	/// <summary>All records of this kind other than the kept one.</summary>
	public IEnumerable<business> MergeCandidates =>
		Prospect is null
			? []
			: Prospects.Concat(Repository.Items<business>().Where(IsThisKind))
				.Distinct()
				.Where(b => !ReferenceEquals(b, Prospect))
				.OrderBy(b => b.name, StringComparer.OrdinalIgnoreCase);

	public async Task MergeAsync(business other)
	{
		var keep = Prospect;
		// Nothing happens without merge rights, without a selection, or when both sides are the
		// same record.
		if (!CanRunMerge || keep is null || other is null || ReferenceEquals(keep, other)) return;

		await Busy.While(async () =>
		{
			try
			{
				var result = await ProspectService.MergeAsync(keep, other);
				if (result.Succeeded)
				{
					// On success, the merged-away record leaves both the repository and the list,
					// while the kept record stays selected.
					Repository.Remove(other);
					RemoveFromList(other);
					Snackbar.Add(result.Message, Severity.Success);
				}
				else
				{
					Snackbar.Add(String.IsNullOrWhiteSpace(result.Message) ? "Merge failed." : result.Message, Severity.Error);
				}
			}
			catch (Exception x)
			{
				Snackbar.Add($"Merge failed: {x.Message}", Severity.Error);
			}
		});
		// Refilters after the busy scope so the removed record disappears from the visible list.
		ApplyFilter();
	}
}
