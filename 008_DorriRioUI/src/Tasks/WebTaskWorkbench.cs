using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Cards.Documents;
using Cards.Services;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.Tasks
{
	/// <summary>
	/// The web task screens, hosted over one query: the current user's
	/// tasks, the follow-up tasks, the subtasks of an open task, a
	/// document's tasks and a single task are modes of one workbench.
	/// It keeps the selected row, deleting with the server, the glue
	/// parameter choices and the dropdown models.
	/// </summary>
	public class WebTaskWorkbench : ITaskWorkbench, INotifyPropertyChanged, IDisposable, IMyTasksLiveTarget, ITaskRowEditHold
	{
		private readonly TaskItemService _taskService;
		private readonly BusyService _busy;
		private readonly MudBlazor.ISnackbar _snackbar;
		private readonly ILocator _locator;
		private readonly WebTaskKind _kind;
		private readonly string _parentId;
		private readonly IRepository _documents;
		private readonly MyTasksLiveFeed _live;

		// Everything loaded, in newest-first order; Rows is the filtered
		// view of it that the grid binds. Quick search filters Rows alone,
		// so clearing the box restores the loaded set without a requery.
		private readonly List<WebTaskRow> _all = new();
		private readonly List<ITaskRow> _checked = new();
		private readonly object _rows = new();
		// Job creation tasks kept beyond the open filter.
		private readonly JobTaskRetention _jobTasks = new();
		// Another client saving a new task changes no row the load could have
		// shown, so its watchdog sweep finds nothing to heed — and the load,
		// returning after, would cut the new row from the grid. Ids it reports
		// between the load's start and its return are live news, and survive
		// the swap.
		private readonly HashSet<string> _liveSinceLoad =
			new(StringComparer.Ordinal);
		// Removals time-stamped against loads: a removal sent while a fetch was
		// in flight must not be undone by that fetch.
		private readonly MyTasksLiveRemovals _liveRemovals = new();

		public ObservableCollection<WebTaskRow> Rows { get; } = new();

		/// <summary>
		/// Whether the screen offers its Save button.
		/// </summary>
		public bool ShowSave { get; set; } = true;

		private string? _quickSearch = string.Empty;

		public TaskQueryParameters Parameters { get; } = new();

		public WebTaskWorkbench(
			TaskItemService taskService,
			BusyService busy,
			MudBlazor.ISnackbar snackbar,
			ILocator locator,
			WebTaskKind kind,
			string? parentId = null,
			IDocument? document = null,
			IRepository? repository = null)
		{
			_taskService = taskService;
			_busy = busy;
			_snackbar = snackbar;
			_locator = locator;
			_kind = kind;
			_parentId = parentId;
			ParentDocument = document;
			_documents = repository;

			ClearParameters();
			// Job-task retention lets go once the document is gone from the
			// repository.
			_jobTasks.WatchRemovals(Repository);

			if (kind == WebTaskKind.Mine)
			{
				// The current user's tasks stay true while the screen is open,
				// not only on its next query: a live feed keeps them current.
				_live = MyTasksLiveFeed.Create(taskService, locator, this);
			}

			_busy.OnChange += OnBusy;

			// Sub tasks have no row until one is selected, and single is
			// given its one; the others load straight away.
			if (kind != WebTaskKind.Sub && kind != WebTaskKind.Single)
				_ = StartAsync();
		}

		internal MyTasksLiveFeed? Live => _live;

		internal Func<string, Task>? BeforeMarkSaved
		{
			get => _jobTasks.Log.BeforeMarkSaved;
			set => _jobTasks.Log.BeforeMarkSaved = value;
		}

		/// <summary>
		/// The document tasks screen, over one document and its glue — the web
		/// counterpart of the desktop's "Document Tasks" editor panel.
		/// </summary>
		public static WebTaskWorkbench ForDocument(
			IServiceProvider services, IDocument document, IRepository repository)
		{
			return new WebTaskWorkbench(
				services.GetRequiredService<TaskItemService>(),
				new BusyService(),
				services.GetRequiredService<MudBlazor.ISnackbar>(),
				services.GetRequiredService<ILocator>(), WebTaskKind.Document,
				document: document, repository: repository);
		}

		/// <summary>
		/// The single task screen: the one task bound as a row, with its
		/// attachments and its subtasks. No query — the screen opens on a task
		/// it already has.
		/// </summary>
		public static async Task<WebTaskWorkbench> ForTaskAsync(IServiceProvider services, TaskItem task)
		{
			var wt = new WebTaskWorkbench(
				services.GetRequiredService<TaskItemService>(), new BusyService(),
				services.GetRequiredService<MudBlazor.ISnackbar>(),
				services.GetRequiredService<ILocator>(), WebTaskKind.Single);
			try
			{
				// StoreItem comes first so the row wraps the repository's copy and not the
				// caller's, and later edits and saves act on the stored document.
				var row = new WebTaskRow(wt.Repository.StoreItem(task), wt._locator);
				wt._all.Add(row);
				wt.Rows.Add(row);
				wt.SelectedTask = row;
				await wt.EnsureUsersAsync();
				return wt;
			}
			catch
			{
				// A failure after construction disposes the workbench so its busy handler and
				// job-task watcher do not outlive it.
				wt.Dispose();
				throw;
			}
		}

		private IRepository Repository => _documents ?? _locator.Repository();

		public event PropertyChangedEventHandler? PropertyChanged;

		public string? ColumnOrderUserKey => TaskColumnOrderPreferences.UserKey(_locator.Current.CurrentUser());

		public bool DesktopCommands => false;

		public bool IsBusy => _busy.IsBusy;

		public bool IsEditable => ManagerSaveLogic.CanEditTasks(_locator);

		public bool CanSave => IsEditable && !IsBusy;

		/// <summary>Everywhere but the document screen, where the glue is the screen's own.</summary>
		public bool ShowGlueParameter => _kind != WebTaskKind.Document;

		public IDocument? ParentDocument { get; }

		public object TaskSource => Rows;

		/// <summary>
		/// Second search criterion, type as you go. Empty shows everything;
		/// non-empty filters the loaded rows.
		/// </summary>
		public string? QuickSearch
		{
			get => _quickSearch;
			set
			{
				// Compared before the null is turned to empty, so setting null when the box is
				// empty still reruns the filter once, and the text is stored as empty from then
				// on.
				if (string.Equals(_quickSearch, value, StringComparison.Ordinal))
					return;
				_quickSearch = value ?? string.Empty;
				ApplyQuickSearch();
			}
		}

		public void NoteSelection(IEnumerable<ITaskRow> rows)
		{
			_checked.Clear();
			_checked.AddRange(rows);
		}

		/// <summary>True while the grid has rows checked.</summary>
		public bool HasSelection => _checked.Count > 0;

		public IEnumerable<UserLink> UserLinks => _userLinks;

		private ITaskRow? _selectedTask;
		public ITaskRow? SelectedTask
		{
			get => _selectedTask;
			set
			{
				if (ReferenceEquals(_selectedTask, value)) return;
				_selectedTask = value;
				Raise(nameof(SelectedTask));
			}
		}

		// The current user's grid: their own tasks first, then the
		// tasks they created for others.
		IReadOnlyCollection<ITaskRow> ITaskWorkbench.Tasks =>
			_kind == WebTaskKind.Mine
				? TaskListGrouping.TopLevel(Rows, ((BaseDocument?)_locator.Current.CurrentUser())?.Id)
				: Rows.Cast<ITaskRow>().ToList();

		public void FindTasks() => _ = FindTasksAsync();

		public void ClearParameters()
		{
			Parameters.ClearParameters(true);

			if (_kind == WebTaskKind.Mine)
			{
				// Open tasks, and those completed since yesterday.
				Parameters.Active = true;
				// ActiveDays of 1 also keeps the tasks completed since midnight yesterday.
				Parameters.ActiveDays = 1;
			}

			if (_kind == WebTaskKind.Document && ParentDocument != null)
				Parameters.GlueId = ParentDocument.Id;

			// The sub-task list has no "Active" toggle — it is always one open
			// task's subtasks, every one under its parent, nothing filtered.
			if (_kind == WebTaskKind.Sub)
				Parameters.Active = false;

			Raise(nameof(Parameters));
		}

		public void NewTask() => _ = NewTaskAsync();

		public Task CreateTaskAsync() => NewTaskAsync();

		public Task<bool> SaveRowAsync(ITaskRow row) => TaskRowSave.SaveAsync(row, Repository);

		public Task<bool> SavePendingSubtasksAsync() =>
			_kind == WebTaskKind.Sub && _parentId != null
				? TaskSubtaskSave.SaveAsync(Repository, _parentId)
				: Task.FromResult(true);

		public bool HasPendingSubtasks() =>
			_kind == WebTaskKind.Sub && _parentId != null &&
			TaskSubtaskSave.HasPending(Repository, _parentId);

		public void DiscardPendingSubtasks()
		{
			if (_kind == WebTaskKind.Sub && _parentId != null)
				TaskSubtaskSave.Discard(Repository, _parentId);
		}

		public async Task Save()
		{
			if (!IsEditable)
			{
				_snackbar.Add("You are not authorized to save tasks.", MudBlazor.Severity.Warning);
				return;
			}

			await _busy.While(async () =>
			{
				try
				{
					await ManagerSaveLogic.SaveRepositoryAsync(Repository);
					_snackbar.Add("Saved.", Severity.Success);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Task save failed: " + ex.Message);
					_snackbar.Add("Could not save tasks.", Severity.Error);
				}
			});
		}

		public void DeleteTask() => _ = DeleteTaskAsync();

		public Task LoadAttachmentsAsync(ITaskRow row) => row.LoadAttachmentsAsync();

		public ITaskWorkbench OpenSubTasks(ITaskRow row)
		{
			var sub = new WebTaskWorkbench(
				_taskService, new BusyService(), _snackbar, _locator, WebTaskKind.Sub, row.Id, repository: _documents)
			{ ShowSave = ShowSave };
			// Unlike Mine or FollowUp, a Sub workbench does not load in its constructor, so it is
			// started here once its parent id is known.
			_ = sub.StartAsync();
			return sub;
		}

		// The web hosts have no list views or list reports: these are
		// pass-throughs.
		public void AttachView(object view) { }
		public void DetachView(object view) { }

		public Task PreviewListAsync() => Task.CompletedTask;
		public Task PrintListAsync() => Task.CompletedTask;
		public Task PdfListAsync() => Task.CompletedTask;
		public Task DesignListAsync() => Task.CompletedTask;

		public void Dispose()
		{
			_busy.OnChange -= OnBusy;
			_jobTasks.Dispose();
			_live?.Dispose();
		}

		private sealed class NoHold : IDisposable
		{
			public static readonly NoHold Instance = new();

			public void Dispose() { }
		}

		public IDisposable HoldRow(ITaskRow row, bool inGrid)
		{
			var id = row is null ? null : row.Id;
			// Without a live feed, or for a row with no id yet, there is nothing to hold, and a
			// shared do-nothing disposable stands in so callers can always dispose the result.
			if (_live is null || id is not { Length: > 0 }) return NoHold.Instance;
			return _live.Hold(id, inGrid);
		}

		bool IMyTasksLiveTarget.HasRow(string id)
		{
			lock (_rows)
				return _all.Any(row => row.Id == id);
		}

		void IMyTasksLiveTarget.UpsertLive(TaskItem task)
		{
			var doc = TaskLiveDocs.Store(Repository, _locator, task);

			var newRow = false;
			lock (_rows)
			{
				// Both marks are taken under the same lock as the row changes, so a load swapping
				// rows at the same moment sees either the whole upsert or none of it.
				_liveSinceLoad.Add(doc.Id);
				_liveRemovals.Added(doc.Id);
				var existing = _all.FirstOrDefault(e => e.Id == doc.Id);
				if (existing is null)
				{
					existing = new WebTaskRow(doc, _locator);
					// A row new to the set is placed by creation time, so the live feed and a
					// later requery put it in the same place.
					_all.Insert(LoadOrderIndex(existing), existing);
					newRow = true;
				}
				// Whether the row shows under the quick search.
				var shows = TaskQuickSearch.Matches(existing, _quickSearch);
				var shown = Rows.Contains(existing);
				// ShownIndex reads _all, so the row must be in _all before this line or its
				// position comes out at the end.
				if (shows && !shown)
					Rows.Insert(ShownIndex(existing), existing);
				else if (!shows && shown)
					HideRow(existing);
			}

			// Glue names are resolved outside the lock because the loader awaits; the row is
			// already shown and its glue text refreshes when the names arrive.
			if (newRow)
				_ = ResolveGlueAsync(new[] { doc });
		}

		void IMyTasksLiveTarget.RemoveLive(string id)
		{
			lock (_rows)
			{
				// A removed id is no longer news; leaving it in the set would let a later swap
				// keep a row that is gone.
				_liveSinceLoad.Remove(id);
				_liveRemovals.Removed(id);
				var existing = _all.FirstOrDefault(e => e.Id == id);
				// Nothing loaded under this id, for example a task outside the current filter: the
				// removal is still recorded above so an in-flight fetch drops it.
				if (existing is null) return;
				_all.Remove(existing);
				HideRow(existing);
			}
		}

		private void HideRow(WebTaskRow row)
		{
			Rows.Remove(row);
			_checked.Remove(row);
			if (ReferenceEquals(SelectedTask, row))
				SelectedTask = null;
		}

		// Newest first: the row goes just above the first loaded row created
		// before it.
		private int LoadOrderIndex(WebTaskRow row)
		{
			// Finds the first row strictly older. A row with the same creation time goes after the
			// existing ones, and a row older than all of them gets _all.Count, the end.
			var before = _all.FindIndex(existing => existing.DateCreated < row.DateCreated);
			return before >= 0 ? before : _all.Count;
		}

		// Rows filtered out by the quick search are not in Rows, so the live
		// position is taken from the full loaded order instead: the row goes
		// just before the first shown row after it. Nothing shown after it
		// appends.
		private int ShownIndex(WebTaskRow row)
		{
			// Starts just after the row's own place in _all; when the row is last, the loop does
			// not run and the row is appended.
			for (var i = _all.IndexOf(row) + 1; i < _all.Count; i++)
			{
				var after = Rows.IndexOf(_all[i]);
				if (after >= 0) return after;
			}
			return Rows.Count;
		}

		private async Task StartAsync()
		{
			await EnsureUsersAsync();
			await FindTasksAsync();
		}

		// The user lists load over the API, so they can land after the grid
		// has bound; raising UserLinks makes it re-bind.
		private IEnumerable<UserLink> _userLinks = Array.Empty<UserLink>();

		private async Task EnsureUsersAsync()
		{
			var users = _locator.Resolve<IUserLinkService>();
			if (users is null) return;
			try
			{
				await users.EnsureUsersLoaded();
				_userLinks = (IEnumerable<UserLink>?)users.Links ?? Array.Empty<UserLink>();
				Raise(nameof(UserLinks));
			}
			catch (Exception ex)
			{
				Console.WriteLine("Task user list failed: " + ex.Message);
			}
		}

		private async Task FindTasksAsync()
		{
			// The marker from MarkLoad is taken before the fetch, so KeepJobCreation can judge a
			// job task against the state the log had when this load began.
			var seen = _jobTasks.Log.MarkLoad();
			// Push the loader's filter to the live feed, so it follows the
			// same criteria the fetch does. Live ids noted before this load
			// are no news to it.
			if (_live is not null)
			{
				_live.SetFilter(Parameters);
				// Cleared here, before the fetch starts, so only ids reported while this load is
				// in flight count as news at the swap; an id from an earlier load is either in the
				// answer or rightly gone.
				lock (_rows) _liveSinceLoad.Clear();
			}

			// Removals that arrive while the fetch is in flight are kept out
			// of its answer.
			var load = _liveRemovals.BeginLoad();

			try
			{
				await _busy.While(async () =>
				{
					try
					{
						var fetched = await FetchAsync(Parameters);
						// Rows removed live while the fetch ran must not
						// reappear under it.
						List<TaskItem> found;
						lock (_rows)
							found = load.Keep(fetched, (TaskItem task) => task.Id);

						await ResolveGlueAsync(found);

						// Put the loaded tasks into the repository's store, so
						// a loaded task carries store identity before any
						// later edit; the rows wrap the store's instance, as
						// one the store already held stays its copy.
						found = found.Select(task => Repository.StoreDocument(task) as TaskItem ?? task).ToList();

						lock (_rows)
						{
							// The second Keep is needed because the glue resolve and the store
							// calls above await or run after the first filter; a removal that
							// lands in that gap would otherwise bring the row back.
							found = load.Keep(found, (TaskItem task) => task.Id);

							var foundIds = found
								.Select(task => task.Id)
								.ToHashSet(StringComparer.Ordinal);

							// Job tasks created on this screen stay while the
							// log keeps them.
							var retained = _all
								.Where(b => KeepJobCreation(b, foundIds, seen))
								.ToList();

							if (_kind == WebTaskKind.Sub)
							{
								// On this screen, subtasks new in the repository
								// or with unsaved changes stay: the fetch cannot
								// know them yet.
								var newIds = Repository.NewItems<TaskItem>()
									.Select(task => task.Id)
									.ToHashSet(StringComparer.Ordinal);

								retained.AddRange(_all.Where(e =>
									!foundIds.Contains(e.Id) &&
									(newIds.Contains(e.Id) ||
									e.doc.HasChanges())));
							}

							// Rows a live event surfaced while the fetch ran
							// survive the swap, at their load position.
							var heeded = _all.Where(b =>
								_liveSinceLoad.Contains(b.Id) &&
								!foundIds.Contains(b.Id)).ToList();

							// The rows are rebuilt from the fetch rather than merged, so a row the
							// query no longer returns drops out unless one of the retention lists
							// below brings it back.
							_all.Clear();
							foreach (var task in found.OrderByDescending(task => task.DateCreated))
								_all.Add(new WebTaskRow(task, _locator));

							// Retained and subtask rows go to the top, the place a new task takes,
							// and the Id check keeps a row listed twice by both retention rules
							// from being inserted twice.
							foreach (var row in retained)
								if (_all.All(existing => existing.Id != row.Id))
									_all.Insert(0, row);

							// Heeded rows go through LoadOrderIndex rather than the top, because a
							// live row can be older than rows already loaded; a row the fetch also
							// returned is skipped, so the fetched copy wins.
							foreach (var row in heeded)
								if (_all.All(existing => existing.Id != row.Id))
									_all.Insert(LoadOrderIndex(row), row);

							ApplyQuickSearch();
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("Task load failed: " + ex.Message);
						_snackbar.Add("Could not load tasks.", Severity.Error);
					}
				});
			}
			finally
			{
				// Ending the load lets later removals stop being matched against this fetch; the
				// finally makes that happen even when the busy wrapper or the fetch throws.
				load?.Dispose();
			}
		}

		// A job task created on this screen survives a requery of its job
		// while the log keeps it. One no longer glued to the job, or gone
		// from the repository, is forgotten.
		private bool KeepJobCreation(WebTaskRow row, HashSet<string> foundIds, int seen)
		{
			if (JobTaskGlue.IsJob(ParentDocument) &&
				row.doc is { } doc && !foundIds.Contains(doc.Id))
			{
				// The retention entry is dropped along with the row, so a task unglued or deleted
				// elsewhere does not come back on a later load.
				if (!JobTaskGlue.IsGluedTo(doc, ParentDocument) ||
					!JobTaskRetention.IsLive(Repository, doc.Id))
				{
					_jobTasks.Forget(doc.Id);
					return false;
				}

				// A job task still new in the repository is kept differently from one already
				// saved, and the log decides with the load marker taken at the start of the load.
				var isNew = Repository.NewItems<TaskItem>().Any(item => item.Id == doc.Id);
				return _jobTasks.Log.Keep(doc.Id, isNew, seen);
			}
			return false;
		}

		// Task rows glued to other documents show their names. Loaded before
		// the rows bind: the glue cell renders the loader's answer in the
		// first frame, and nothing re-binds it when the link loads.
		private async Task ResolveGlueAsync(IReadOnlyList<TaskItem> tasks)
		{
			try
			{
				await GlueTargetLoader.LoadMissing(
					_locator,
					Repository,
					tasks.SelectMany(task => task.Glue ?? new ObservableDocumentCollection<Glue>()).Select(glue => glue.LinkToId));
			}
			catch (Exception ex) when (ex is not OutOfMemoryException)
			{
				// The glue still resolves on demand; the names do not.
				Console.WriteLine("Task glue resolve failed: " + ex.Message);
			}

			foreach (var task in tasks)
			{
				foreach (var glue in task.Glue ?? new ObservableDocumentCollection<Glue>())
					glue.PublishLoadedName(_locator);

				task.RaisePropertyChanged(nameof(IGlueableVM.GlueText));
			}
		}

		private async Task<IEnumerable<TaskItem>> FetchAsync(TaskQueryParameters parameters)
		{
			var user = _locator.Current.CurrentUser();

			return _kind switch
			{
				// Tasks assigned to the current user.
				WebTaskKind.Mine when user != null =>
					await _taskService.FindAssignedTasks(parameters, user.Id),
				WebTaskKind.FollowUp when user != null =>
					await _taskService.FindCreatedByNotAssignedToTasks(parameters, user.Id),
				WebTaskKind.Sub when _parentId != null =>
					await _taskService.FindSubTasks(parameters, _parentId),
				WebTaskKind.Mine or WebTaskKind.FollowUp or WebTaskKind.Sub =>
					Array.Empty<TaskItem>(),
				_ => await _taskService.FindNonPrivateTasks(parameters),
			};
		}

		private async Task NewTaskAsync()
		{
			var user = _locator.Current.CurrentUser();
			if (user == null) return;

			await _busy.While(async () =>
			{
				var task = TaskPriority.CreateNewTask();
				task.SetAsNew();
				task.DateCreated = DateTime.Now;

				// Tasks made on a job's screen are glued to the job and kept
				// past requeries until their own save.
				var jobTask = _kind == WebTaskKind.Document && JobTaskGlue.IsJob(ParentDocument);

				// A document's task starts with no due date; every other
				// screen's is due tomorrow.
				if (_kind == WebTaskKind.Document)
					TaskDue.Clear(task);
				else
					TaskDue.Write(task, DateTime.Now.AddDays(1), true);

				task.Description = "New Task";
				task.CreatedBy = user;
				if (_kind == WebTaskKind.Mine) task.AssignedTo = user;

				if (_kind == WebTaskKind.Document && ParentDocument != null)
				{
					if (jobTask)
						JobTaskGlue.GlueNewTask(task, ParentDocument, _locator);
					else
						task.GlueToDoc(ParentDocument, _locator);
				}

				if (_kind == WebTaskKind.Sub && _parentId != null)
					task.parentId = _parentId;

				// Stored before the grid shows it, so the repository knows it
				// as new.
				Repository.StoreNew(task);
				var row = new WebTaskRow(task, _locator);

				if (jobTask) _jobTasks.Track(task);

				lock (_rows)
				{
					// New tasks go to the top, which is where the requery
					// orders them too.
					_all.Insert(0, row);
					ApplyQuickSearch();
					// The new row can fall outside the current quick search; it is still in _all
					// and appears once the search is cleared.
					if (Rows.Contains(row))   // a task outside the quick search stays unselected
						SelectedTask = row;
				}

				// A job's task saves on creation, so the next save is not its
				// only chance to reach the server. A user who cannot edit
				// sends nothing.
				if (jobTask && IsEditable)
				{
					// BeginSave marks the task as saving before the await; FinishSaveAsync closes
					// it either way on a normal return, and CancelSave closes it when the save
					// throws.
					_jobTasks.Log.BeginSave(task.Id);
					try
					{
						var saved = await TaskRowSave.SaveAsync(row, Repository);
						await _jobTasks.Log.FinishSaveAsync(task.Id, saved);
						if (!saved)
							_snackbar.Add("Could not save the task.", Severity.Error);
					}
					catch (Exception ex)
					{
						// The task stays new for the next save.
						_jobTasks.Log.CancelSave(task.Id);
						Console.WriteLine("Task create save failed: " + ex.Message);
						_snackbar.Add("Could not save the task.", Severity.Error);
					}
				}
			});
		}

		private async Task DeleteTaskAsync()
		{
			var targets = _checked.OfType<WebTaskRow>().ToList();
			if (targets.Count == 0) return;

			await _busy.While(async () =>
			{
				var failed = false;
				try
				{
					foreach (var row in targets)
					{
						// Rows leave the grid and the repository only for a
						// task the server removed — a failed one answers
						// false and the row stays for another try.
						if (!await _taskService.DeleteAsync(row.doc))
						{
							failed = true;
							continue;
						}
						Repository.Remove(row.doc);
						// A deleted job task must not come back in a pending set.
						_jobTasks.Forget(row.Id);
						lock (_rows)
						{
							Rows.Remove(row);
							_all.Remove(row);
						}
					}

					// The checked list is cleared even for rows that failed, so the user checks
					// them again before the next try.
					_checked.Clear();
					if (SelectedTask is WebTaskRow selected && !Rows.Contains(selected))
						SelectedTask = null;

					_snackbar.Add(failed ? "Could not delete the task." : "Task deleted.",
						failed ? Severity.Error : Severity.Success);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Task delete failed: " + ex.Message);
					_snackbar.Add("Could not delete the task.", Severity.Error);
				}
			});
		}

		private void ApplyQuickSearch()
		{
			lock (_rows)
			{
				Rows.Clear();
				foreach (var row in _all)
					if (TaskQuickSearch.Matches(row, _quickSearch))
						Rows.Add(row);

				// A selected row hidden by the filter is unselected, so later actions do not work
				// on a row the grid no longer shows.
				if (SelectedTask is WebTaskRow selected && !Rows.Contains(selected))
					SelectedTask = null;

				Raise(nameof(TaskSource));
			}
		}

		private void OnBusy()
		{
			Raise(nameof(IsBusy));
			Raise(nameof(CanSave));
		}

		private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}
}
