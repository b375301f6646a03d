using System.ComponentModel;
using System.Text.Json;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Bell popover surface: notification rows, unread state, and Mark read/all.</summary>
public sealed class NotificationsViewModel : INotifyPropertyChanged, IDisposable {
	public const string LoadFailedMessage = "Couldn't load notifications.";
	public const string SaveFailedMessage = "Couldn't update notifications. Try again.";

	public TimeProvider Clock { get; set; } = TimeProvider.System;
	readonly INotificationService _service;
	readonly ISyncService _sync;
	readonly ActiveData _active;
	readonly object _gate = new();
	readonly Dictionary<string, bool> _pending = new(StringComparer.Ordinal);

	HashSet<string>? _changedDuringLoad;
	IReadOnlyList<NotificationItem> _items = Array.Empty<NotificationItem>();
	string? _userId;
	GroupSync? _group;
	bool _syncHooked;
	int _loadVersion;
	int _disposed;

	public NotificationsViewModel(INotificationService service, ISyncService sync, ActiveData active) {
		_service = service;
		_sync = sync;
		_active = active;
		_active.EffectiveUserChanged += OnUserChanged;
	}

	public event PropertyChangedEventHandler? PropertyChanged;
	public event Action? HomeRequested;

	public bool IsOpen { get; private set; }
	public int OpenCount { get; private set; }
	public bool IsLoading { get; private set; }
	public bool HasLoaded { get; private set; }
	public string? LoadError { get; private set; }
	public string? SaveError { get; private set; }
	public IReadOnlyList<NotificationItem> Items => _items;
	public int UnreadCount { get; private set; }
	public bool HasUnread => UnreadCount > 0;
	public string ToggleLabel => HasUnread ? $"Notifications, {UnreadCount} unread" : "Notifications";

	/// <summary>First load. Safe to call repeatedly: in-flight and finished loads are skipped,
	/// so the shell can call it on sign-in while the drawer open does the same.</summary>
	public async Task InitializeAsync() {
		if (HasLoaded || IsLoading) return;
		try {
			await RefreshAsync();
		}
		catch (Exception ex) {
			// The VM owns its data; RefreshAsync reports fetch failures itself.
			Console.WriteLine("Notification load failed: " + ex.Message);
		}
	}

	/// <summary>Mark all enabled only for loaded rows that are unread and not mid-save.</summary>
	public bool CanMarkAllRead {
		get {
			lock (_gate)
				return _items.Any(i => !i.Read && !_pending.ContainsKey(i.Id));
		}
	}

	public bool IsSaving(string id) { lock (_gate) return _pending.ContainsKey(id); }
	bool HasUser => !string.IsNullOrEmpty(_active.AuthenticatedUser?.Id);

	public Task ToggleAsync() => IsOpen ? CloseAndComplete() : OpenAsync();

	/// <summary>Open and refresh. A failed refresh keeps the rows already shown.
	/// No-op when disposed or with no signed-in user.</summary>
	public Task OpenAsync() {
		if (IsDisposed || !HasUser) return Task.CompletedTask;
		if (!IsOpen) {
			IsOpen = true;
			OpenCount++;
			Raise(nameof(IsOpen), nameof(OpenCount));
		}
		return RefreshAsync();
	}

	/// <summary>Close the drawer and clear any save error.</summary>
	public void Close() {
		if (!IsOpen) return;
		IsOpen = false;
		SaveError = null;
		Raise(nameof(IsOpen), nameof(SaveError));
	}

	Task CloseAndComplete() {
		Close();
		return Task.CompletedTask;
	}

	/// <summary>Close the drawer and ask the shell to navigate home.</summary>
	public void RequestHome() {
		Close();
		HomeRequested?.Invoke();
	}

	public void DismissSaveError() {
		if (SaveError is null) return;
		SaveError = null;
		Raise(nameof(SaveError));
	}

	/// <summary>Fetch, newest first, top 100. A failed load keeps the current list visible.</summary>
	public async Task RefreshAsync() {
		var u = _active.AuthenticatedUser;
		if (IsDisposed || string.IsNullOrEmpty(u?.Id)) return;
		int version;
		lock (_gate) {
			// Reset the surface if the signed-in user changed since the last load.
			ResetIfUserChanged(u.Id);
			// Each fetch takes a new version; a reply whose version or user no longer matches is
			// discarded.
			version = ++_loadVersion;
			// Ids changed during this fetch win over its reply. A user change bumps the version
			// and nulls the set, so a reply for the old user is discarded.
			_changedDuringLoad = new(StringComparer.Ordinal);
		}

		IsLoading = true;
		LoadError = null;
		Raise(nameof(IsLoading), nameof(LoadError));

		// Live pushes for this user's own feed, registered without waiting for it.
		_ = EnsureSyncAsync(u);

		try {
			var docs = await _service.Last100();
			lock (_gate) {
				// A newer load or a user switch during the await makes this reply stale, so it
				// neither replaces the list nor sets HasLoaded.
				if (!IsCurrent(version, u.Id)) return;
				SetItems(MergeReply(docs));
				HasLoaded = true;
			}
		}
		catch (Exception) {
			lock (_gate) {
				if (!IsCurrent(version, u.Id)) return;
				// Only the error message is set; the rows already shown stay in place.
				LoadError = LoadFailedMessage;
			}
		}
		finally {
			bool current;
			lock (_gate) {
				current = IsCurrent(version, u.Id);
				// Only the current load ends change tracking and the loading state.
				if (current) _changedDuringLoad = null;
			}
			if (current) {
				IsLoading = false;
				RaiseAll();
			}
		}
	}

	public Task ToggleReadAsync(NotificationItem item) => SetReadAsync([item.Id], !item.Read);
	public Task MarkAllReadAsync() {
		string[] ids;
		lock (_gate) ids = _items.Where(i => !i.Read).Select(i => i.Id).ToArray();
		return SetReadAsync(ids, true);
	}

	/// <summary>Single-doc toggle and Mark all, one optimistic pass. A failed save reverts the rows
	/// the service did not store and reports an error.</summary>
	public async Task SetReadAsync(IReadOnlyCollection<string> ids, bool read) {
		if (IsDisposed || !HasUser) return;

		Dictionary<string, bool> previous;
		string? userId;
		lock (_gate) {
			// Mark all picks up any unread row not mid-save; the single-doc path always has one id.
			userId = _userId;
			// Only rows still held, not already mid-save and not already in the target state are
			// changed, so an empty or stale id list or a repeat click finds nothing and returns
			// before any save starts.
			previous = _items.Where(i => ids.Contains(i.Id) && !_pending.ContainsKey(i.Id) && i.Read != read)
				.ToDictionary(i => i.Id, i => i.Read, StringComparer.Ordinal);
			if (previous.Count == 0) return;
			// Recording the target state here makes IsSaving true, makes live pushes for these ids
			// get ignored, and makes a reply merged later keep this optimistic read state.
			foreach (var id in previous.Keys) _pending[id] = read;
			SetItems(_items.Select(i => previous.ContainsKey(i.Id) ? i with { Read = read } : i));
			SaveError = null;
		}
		RaiseAll();

		try {
			var stored = await _service.SetRead(previous.Keys.ToArray(), read);
			lock (_gate) {
				foreach (var id in previous.Keys) _pending.Remove(id);
				// Capturing the user before the await means a save that finishes after a user
				// switch only clears its pending marks and does not write rows into the new user's
				// list.
				if (userId == _userId) Upsert(stored);
			}
		}
		catch (Exception ex) {
			// The service may have written some rows before failing; keep those it reports.
			var saved = (ex as NotificationsPartlySavedException)?.Saved ?? Array.Empty<CardsNotification>();
			lock (_gate) {
				foreach (var id in previous.Keys) _pending.Remove(id);
				if (userId == _userId) {
					var stored = saved.Select(n => n.Id).ToHashSet(StringComparer.Ordinal);
					// A row is reverted only if the service did not report it stored, it was part
					// of this save, and it still shows the optimistic state; a newer change that
					// arrived meanwhile is kept.
					SetItems(_items.Select(i => stored.Contains(i.Id) || !previous.TryGetValue(i.Id, out var state) || i.Read != read
						? i : i with { Read = state }));
					Upsert(saved);
					SaveError = SaveFailedMessage;
				}
			}
		}
		RaiseAll();
	}

	// ---- Live updates ------------------------------------------------------------------

	async Task EnsureSyncAsync(user u) {
		GroupSync group;
		lock (_gate) {
			// Already registered for this user: nothing to do, so repeated refreshes do not
			// register again.
			if (_group?.GroupId == u.Id) return;
			group = NotificationService.GroupFor(u);
			_group = group;
			if (!_syncHooked) {
				_sync.DocumentUpdated += OnDocumentUpdated;
				_sync.DocumentDeleted += OnDocumentDeleted;
				_syncHooked = true;
			}
		}
		try {
			await _sync.Initializing;
			await _sync.RegisterUpdatesFor(group);
		}
		catch (Exception) {
			lock (_gate) { 
				// Clearing the group only if it is still this one lets the next refresh retry,
				// without dropping a newer registration made for a different user.
				if (ReferenceEquals(_group, group)) _group = null;
			}
		}
	}

	void OnDocumentUpdated(JsonDocument doc) {
		var n = ReadNotification(doc);
		if (n is null) return;
		lock (_gate) {
			// Accept only this owner's rows, once loaded or while a fetch is in flight,
			// and never over a save still pending.
			if ((!HasLoaded && _changedDuringLoad is null) || n.NotifyUserId != _userId || _pending.ContainsKey(n.Id)) return;
			Upsert([n]);
		}
		RaiseAll();
	}

	void OnDocumentDeleted(JsonDocument doc) {
		var n = ReadNotification(doc);
		if (n is null || string.IsNullOrEmpty(n.Id)) return;
		lock (_gate) {
			// Record the deletion even when the row is not held: a fetch already in flight may
			// have captured it, and reconcile must drop it rather than resurrect it.
			_changedDuringLoad?.Add(n.Id);
			if (!_items.Any(i => i.Id == n.Id)) return;
			SetItems(_items.Where(i => i.Id != n.Id));
		}
		RaiseAll();
	}

	/// <summary>Parse a sync payload as a notification; anything else yields null.</summary>
	static CardsNotification? ReadNotification(JsonDocument? doc) {
		try {
			if (doc is null || doc.RootElement.ValueKind != JsonValueKind.Object
				|| doc.RootElement.GetProperty("docType").GetString() != nameof(CardsNotification)) return null;
			return new[] { doc }.ConvertMany<CardsNotification>().FirstOrDefault();
		}
		catch (Exception) { return null; }
	}

	/// <summary>New owner: refresh. No-op for activations that change nothing.</summary>
	void OnUserChanged() {
		var id = _active.AuthenticatedUser?.Id;
		lock (_gate) {
			// Activations that keep the same user leave the list, open state and any fetch
			// untouched.
			if (id == _userId) return;
			ResetIfUserChanged(id);
		}
		IsOpen = false;
		IsLoading = false;
		RaiseAll();
		// Closing and clearing the loading flag first means InitializeAsync does not skip the load
		// because of a fetch that belonged to the previous user.
		if (!string.IsNullOrEmpty(id)) _ = InitializeAsync();
	}

	/// <summary>Empty the surface and advance the load version when the owner changes.
	/// Always called under _gate; the old group registration is left fire-and-forget.</summary>
	void ResetIfUserChanged(string? id) {
		if (id == _userId) return;
		_userId = id;
		// Bumping the version here makes every fetch in flight for the old user fail IsCurrent.
		_loadVersion++;
		_changedDuringLoad = null;
		_pending.Clear();
		SetItems(Array.Empty<NotificationItem>());
		HasLoaded = false;
		LoadError = null;
		SaveError = null;
		if (_group is { } g) {
			_group = null;
			_ = LeaveAsync(g);
		}
	}

	async Task LeaveAsync(GroupSync group) {
		try {
			await _sync.RemoveGroupRegistration(group);
		}
		catch (Exception) {
			// Best effort; a failed unregister is ignored.
		}
	}

	bool IsCurrent(int version, string userId) => !IsDisposed && version == _loadVersion && userId == _userId;

	/// <summary>Add or replace rows by document id and mark them changed for any fetch in flight.</summary>
	void Upsert(IEnumerable<CardsNotification> docs) {
		var map = _items.ToDictionary(i => i.Id, StringComparer.Ordinal);
		foreach (var n in docs) {
			if (string.IsNullOrEmpty(n.Id)) continue;
			map[n.Id] = NotificationItem.FromDocument(n);
			// Marking the id changed makes a fetch already in flight keep this newer row rather
			// than its own copy.
			_changedDuringLoad?.Add(n.Id);
		}
		SetItems(map.Values);
	}

	/// <summary>Fold a fetch with anything changed while it was in flight, per document id.
	/// A changed id keeps the row currently held, or is dropped if no row is held (a deletion);
	/// every other id keeps its reply row. Rows with a pending save keep their optimistic read state.</summary>
	/// <param name="docs">Fetched notification documents.</param>
	IEnumerable<NotificationItem> MergeReply(IEnumerable<CardsNotification> docs) {
		var reply = new Dictionary<string, NotificationItem>(StringComparer.Ordinal);
		foreach (var n in docs) {
			if (!string.IsNullOrEmpty(n.Id)) reply.TryAdd(n.Id, NotificationItem.FromDocument(n));
		}
		if (_changedDuringLoad is { } stored) {
			var current = _items.ToDictionary(i => i.Id, StringComparer.Ordinal);
			foreach (var id in stored) {
				// A changed id with no row held was deleted during the fetch, so the reply copy is
				// removed instead of brought back.
				if (current.TryGetValue(id, out var row)) reply[id] = row;
				else reply.Remove(id);
			}
		}
		// Rows still saving keep their optimistic state, so the toggle does not flicker back
		// before the save completes.
		return reply.Values.Select(i => _pending.TryGetValue(i.Id, out var read) ? i with { Read = read } : i);
	}

	void SetItems(IEnumerable<NotificationItem> items) {
		// Sorting newest first with id as a tie-break gives a stable order, and the 100 cap
		// matches the fetch size; upserts past the cap drop the oldest rows.
		_items = items.OrderByDescending(i => i.SortUtc).ThenBy(i => i.Id, StringComparer.Ordinal).Take(100).ToArray();
		UnreadCount = _items.Count(i => !i.Read);
	}

	void RaiseAll() => Raise(nameof(IsOpen), nameof(IsLoading), nameof(HasLoaded), nameof(LoadError),
		nameof(SaveError), nameof(Items), nameof(UnreadCount), nameof(HasUnread), nameof(ToggleLabel),
		nameof(CanMarkAllRead));
	void Raise(params string[] names) {
		var h = PropertyChanged;
		if (h is null) return;
		foreach (var n in names) h(this, new PropertyChangedEventArgs(n));
	}

	bool IsDisposed => Volatile.Read(ref _disposed) == 1;

	// ---- Disposal ----------------------------------------------------------------------

	/// <summary>Unhook from the user and sync events and leave the group registration.</summary>
	public void Dispose() {
		// Exchange makes Dispose run once even if called twice or from two threads.
		if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
		_active.EffectiveUserChanged -= OnUserChanged;
		GroupSync? g;
		lock (_gate) {
			if (_syncHooked) {
				_sync.DocumentUpdated -= OnDocumentUpdated;
				_sync.DocumentDeleted -= OnDocumentDeleted;
				_syncHooked = false;
			}
			g = _group;
			_group = null;
		}
		if (g is not null) _ = LeaveAsync(g);
	}
}
