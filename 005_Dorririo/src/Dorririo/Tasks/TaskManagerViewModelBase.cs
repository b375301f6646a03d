/*
 * Abstract task screen that loads task items from the task service into a DynamicData source list,
 * projects each onto the dispatcher as a task view model, and exposes those rows to a workbench
 * view through a quick-search and selection helper. The constructor wires the projection, starts
 * loading users and runs the first query. A query either replaces or merges the source list, then
 * loads any missing glue link targets and refreshes glue text on the UI thread. Selection is kept
 * in step between SelectedItem and the row helper, with a flag that stops the two from re-entering
 * each other.
 */
using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Services;
using Cards.Reports;
using DynamicData;
using DorriRio.Shell;
using DorriRio.Tools;
using Calteto.UI.Tools;
using Dorririo.UI.Tasks;
using Dorririo.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Calteto.Repository;
using Calteto.Tools;
namespace DorriRio.Tasks
{
    /// <summary>
    /// Derived screens can override the query, task creation, removal and release hooks; otherwise
    /// the ShowSave, DesktopCommands, ShowGlueParameter and ParentDocument defaults apply.
    /// </summary>
    public abstract class TaskManagerViewModelBase : CardsSyncViewModelBase, ILoadAttachments, ICreateTasks, ITaskWorkbench
    {
        protected TaskItemService _taskService;
        protected IAttachmentService _attachmentService;
        /// <summary>
        /// The single list of loaded tasks: Tasks is derived from it by SetupTasks, so adds and
        /// removes here reach the UI only through that pipeline.
        /// </summary>
        protected SourceList<TaskItem> _taskSource;
        private DocumentSet<UserLink> _userLinks;
        private IUserLinkService _userService;
        private TaskQueryParameters _parameters;
        /// <summary>
        /// Stays null until RegisterForUpdates runs, and ReleaseOwnedResources uses that to decide
        /// whether a group must be left.
        /// </summary>
        private GroupSync updates;
        private DocumentSet<TaskItemVM> _tasks;
        private DxReportPrint _tasklistprinter;
        /// <summary>
        /// Makes ReleaseOwnedResources run its body once; later calls return at once.
        /// </summary>
        private bool _resourcesReleased;
        /// <summary>
        /// Holds the quick search text, the current selection and the rows left after filtering;
        /// RefreshShownTasks rebuilds it from _tasks.
        /// </summary>
        private readonly TaskShownRows _shown = new TaskShownRows();
        /// <summary>
        /// A newly created task whose view model has not yet appeared in Tasks, because the
        /// projection runs on the dispatcher and can lag behind the add.
        /// </summary>
        private TaskItem _pendingSelect;

        /// <summary>
        /// Order matters: _taskSource must exist before SetupTasks connects to it, and _parameters
        /// must be set before the initial query, which reads Parameters.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("Windows")]
        public TaskManagerViewModelBase(TaskItemService service, TMessenger msgr, IUserLinkService users,
                                           IAttachmentService aservice) : base(msgr.Locator)
        {
            _attachmentService = aservice;
            _userService = users;
            _taskService = service;
            _caller = msgr;
            _taskSource = new();

            SetupTasks();
            LoadUsers();

            _parameters = new TaskQueryParameters();

            Busy(InitActiveTasksAsync);
        }

        public virtual bool ShowSave { get; set; } = true;

        protected virtual async Task InitActiveTasksAsync()
        {
            ClearParameters();
            await FindTasksAsync();
        }

        #region SignalR

        protected override async Task DeleteRegistrations()
        {
            await LeaveGroup(updates);
        }

        internal void InsertTask(TaskItem b)
        {
            _taskSource.Add(b);
        }

        
        protected override async Task RegisterForUpdates()
        {
            // The group object is kept so that DeleteRegistrations leaves the same group that was
            // joined.
            this.updates = new GroupSync() {GroupId = "TaskItems", IncludeCompanyId = true};
            await JoinGroup(updates);
        }

        #endregion

        #region Users
        
        void LoadUsers()
        {
            Busy(LoadUsersAsync);
        }

        public DocumentSet<UserLink> UserLinks
        {
            get { return _userLinks; }
        }
        
        /// <summary>
        /// Disposes in dependency order: the update group is left first, Tasks is unhooked and
        /// disposed before the source list it is built from, then the cache watch is released and
        /// the subclass hook runs.
        /// </summary>
        protected void ReleaseOwnedResources()
        {
            if (_resourcesReleased)
                return;

            _resourcesReleased = true;

            if (updates != null)
                _ = DeleteRegistrations();

            _userLinks?.Dispose();
            _userLinks = null;
            // Unsubscribing before Dispose keeps OnTaskListChanged from running against a disposed
            // set.
            UnwatchTaskList(_tasks);
            _tasks?.Dispose();
            _tasks = null;
            _taskSource.Dispose();
            ReleaseCacheWatch();
            OnReleaseResources();
        }

        /// <summary>
        /// Waits for the service, wraps its links as an observable change set in a new DocumentSet,
        /// and disposes any earlier set so that repeated loads leave no live subscription behind.
        /// </summary>
        async Task LoadUsersAsync()
        {
            // The links stay null in a session where no other screen has loaded them yet.
            await _userService.EnsureUsersLoaded();
            var users = _userService.Links;
            _userLinks?.Dispose();
            _userLinks = IRepositoryEX.DocumentSet(users.AsObservableChangeSet());
            RaisePropertyChanged(nameof(UserLinks));
        }

        #endregion

        public override string DisplayName
        {
            get { return "Task Manager"; }
        }

        #region Commands

        public bool IsEditable
        {
            get { return CanEdit; }
        }

        /// <summary>
        /// IsEditable exposes this same check publicly; CreateTaskAsync uses it to refuse creation.
        /// </summary>
        protected override bool CanEdit
        {
            get
            {
                return ManagerSaveLogic.CanEditTasks(Locator);
            }
        }

        /// <summary>
        /// Picks up all changes
        /// </summary>
        public void FindTasks()
        {
            // Runs the search now and also registers it as the action SetRefresh will use later.
            Busy(FindTasksAsync);
            SetRefresh(FindTasksAsync);
        }

        public override bool BeforeSave()
        {
            {
                return base.BeforeSave();
            }
        }

        public void NewTask()
        {
            // Fire-and-forget wrapper for callers that cannot await.
            _ = CreateTaskAsync();
        }

        public Task CreateTaskAsync()
        {
            // Without edit rights the caller gets a completed task and nothing is created.
            if (!CanEdit)
                return Task.CompletedTask;

            return Busy(NewTaskAsync);
        }

        public virtual async Task NewTaskAsync()
        {
            var b = this.CreateTask(Locator);
            // StoreNew's return value replaces b, so the instance added to the list is the one the
            // repository holds.
            b = Repository.StoreNew(b);
            AddAndSelectNewTask(b);
        }

        protected void AddAndSelectNewTask(TaskItem task)
        {
            _shown.PinUntilSearchChanges(task.Id);
            // Set before the add, so a list change raised during or after Add can complete the
            // selection.
            _pendingSelect = task;
            _taskSource.Add(task);
            RaiseNewTaskAdded(task);
            // The new task is selected once its view model appears in Tasks.
            SelectPendingTask();
        }

        /// <summary>
        /// Matches by reference on doc. While the view model is missing, _pendingSelect is kept so
        /// the next list change retries; once found, it is cleared.
        /// </summary>
        private void SelectPendingTask()
        {
            var pending = _pendingSelect;
            if (pending == null)
                return;
            var t = Tasks.FirstOrDefault(v => v.doc == pending);
            if (t == null)
                return;
            _pendingSelect = null;
            SelectedItem = t;
        }

        protected virtual void RaiseNewTaskAdded(TaskItem ti)
        {
            NewTaskAdded?.Invoke(ti);
        }

        public Action<TaskItem> NewTaskAdded { get; set; }

        /// <summary>
        /// Matches by reference and does nothing when the task has no view model in Tasks.
        /// </summary>
        public void SelectItem(TaskItem item)
        {
            var t = Tasks.FirstOrDefault(v => v.doc == item);
            if (t != null)
                SelectedItem = t;
        }
        #endregion

        #region Tools

        public DxReportPrint TaskListPrinter
        {
            get
            {
                // Created once; its delegate reads Tasks on every call, snapshotting it with
                // ToList, and returns no report when the list is empty.
                return _tasklistprinter ?? (_tasklistprinter =
                    new DxReportPrint(rp =>
                    {
                        if (Tasks.Any())
                        {
                            return new DxReport()
                                .Named("TaskList")
                                .With("Tasks", Tasks.ToList())
                                .With("Filter", this.Parameters.FilterString());
                        }

                        return null;
                    }, _caller, Locator));
            }
        }

        public virtual void ClearParameters()
        {
            Parameters.ClearParameters(true);
        }
        #endregion

        public override bool ReleasesCacheOnClose => true;

        public override bool DropsRepositoryOnClose => false;

        protected override void OnReloadAfterCacheRelease()
        {
            // Reruns the query with the current Parameters after the cache has been released and
            // reloaded.
            Busy(FindTasksAsync);
        }

        #region FindTasks
        async Task FindTasksAsync()
        {
            await FindTasksAsync(this.Parameters);
        }

        /// <summary>
        /// A null result counts as empty, so a normal search that returns null clears every loaded
        /// task, while a refresh merges new items into those already loaded. Glue targets are
        /// resolved only after the source list has been updated.
        /// </summary>
        protected virtual async Task FindTasksAsync(TaskQueryParameters p, bool refresh = false)
        {
            IEnumerable<TaskItem> items;
            var taskItems = await _taskService.FindNonPrivateTasks(p);
            items = taskItems ?? Array.Empty<TaskItem>();
            if (refresh)
                AddTasks(items);
            else
                SetTasks(items);
            await ResolveGlueTargets(items);
        }

        /// <summary>
        /// Load errors are held until the names that did load have been published, then reported.
        /// When called off the UI thread the update is marshalled to the dispatcher; with no
        /// Application it runs on the current thread.
        /// </summary>
        async Task ResolveGlueTargets(IEnumerable<TaskItem> tasks)
        {
            var list = tasks.Where(t => t != null).ToList();

            Exception loadError = null;
            try
            {
                await GlueTargetLoader.LoadMissing(Locator, Repository,
                    list.SelectMany(t => t.Glue ?? new ObservableDocumentCollection<Glue>()).Select(g => g.LinkToId));
            }
            catch (Exception ex)
            {
                loadError = ex;
            }

            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(() => ApplyResolvedGlue(list));
            else
                ApplyResolvedGlue(list);

            if (loadError != null)
                await Locator.SendError(loadError);
        }

        /// <summary>
        /// GlueText change is raised for every task, including those without glue, so bound text is
        /// re-read.
        /// </summary>
        void ApplyResolvedGlue(List<TaskItem> list)
        {
            foreach (var task in list)
            {
                foreach (var g in task.Glue ?? new ObservableDocumentCollection<Glue>())
                    g.PublishLoadedName(Locator);
                task.RaisePropertyChanged(nameof(IGlueableVM.GlueText));
            }
        }

        /// <summary>
        /// Works on a clone so that setting Timestamp does not alter the shared Parameters; the
        /// query then merges rather than replaces.
        /// </summary>
        async Task FindTasksAsync(DateTime stamp)
        {
            var p = ObjectCopier.Clone(Parameters);
            p.Timestamp = stamp;
            await FindTasksAsync(p, true);
        }

        public TaskQueryParameters Parameters
        {
            get { return _parameters; }
            set { Set(ref _parameters, value); }
        }
        #endregion

        #region Domain Helpers
        
        /// <summary>
        /// This method will delete a Task and its attachments
        /// </summary>
        public void DeleteTask()
        {
            // The cast is needed because Tasks on this class is the full DocumentSet, whereas
            // ITaskWorkbench.Tasks is only the rows left after quick search; a selected task
            // hidden by the search is not deleted.
            if (SelectedItem is TaskItemVM taskVm
                && ((ITaskWorkbench)this).Tasks.Contains(taskVm))
            {
                if (DialogService.Ask($"Are you sure you want to delete this Task and it's attachments?"))
                    Busy(DeleteTaskAsync, taskVm.doc);
            }
        }

        async Task DeleteTaskAsync(TaskItem b)
        {
            try
            {
                // Only when the service reports success is the task removed from the repository,
                // the hook called and the row dropped; failures go to Locator.SendError without
                // being awaited.
                if (await _taskService.DeleteAsync(b))
                {
                    Repository.Remove(b);
                    OnTaskRemoved(b);
                    TryRemoveTask(b);
                }
            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
        }

        protected virtual void OnTaskRemoved(TaskItem task)
        {
        }

        protected virtual void OnReleaseResources()
        {
        }

        void TryRemoveTask(TaskItem b)
        {
            try
            {
                _taskSource.Remove(b);
            }
            catch
            {
                //eat it
            }
        }
        #endregion

       

        #region Projection
        void SetupTasks()
        {
            // DistinctValues keeps one downstream entry per equal item, so one view model per
            // task, and ObserveOnDispatcher moves the changes to the UI thread before Locator
            // resolves a TaskItemVM for each item.
            var data = _taskSource.Connect()
                .DistinctValues(j => j)
                .ObserveOnDispatcher();

            var ext = data.Transform(ti => Locator.ResolveVM<TaskItemVM>(ti));

            // Assigning through the property hooks CollectionChanged and builds the first shown
            // rows.
            this.Tasks = IRepositoryEX.DocumentSet(ext);
        }


        public DocumentSet<TaskItemVM> Tasks
        {
            get
            {
                return _tasks;
            }
            set
            {
                // The old set is unhooked and disposed before replacement, and the new one is
                // watched, which also refreshes the shown rows.
                UnwatchTaskList(_tasks);
                _tasks?.Dispose();
                Set(ref _tasks, value);
                WatchTaskList(_tasks);
            }
        }

        /// <summary>
        /// Items are stored in the repository first and the stored instances are used; current
        /// items are copied with ToList before removal so the source is not changed while it is
        /// being read.
        /// </summary>
        protected void SetTasks(IEnumerable<TaskItem> titems)
        {
            titems = Repository.StoreItems(titems);
            var currentItems = _taskSource.Items.ToList();
            SafeClear(currentItems);
            SafeAdd(titems);
        }

        /// <summary>
        /// Re-adding an item equal to one already loaded still gives a single view model because of
        /// DistinctValues in SetupTasks.
        /// </summary>
        protected void AddTasks(IEnumerable<TaskItem> items)
        {
            items = StoreItemsEtag(items);
            SafeAdd(items);
        }

        void SafeClear(IEnumerable<TaskItem> items)
        {
            foreach (var item in items)
                _taskSource.SafeRemove(item);
        }

        void SafeAdd(IEnumerable<TaskItem> items)
        {
            foreach (var item in items)
                _taskSource.SafeAdd(item);
        }

        #endregion

        #region Attachments
        public async Task LoadAttachmentsAsync(IHaveAttachmentsVM b)
        {
            // The view model loads its own attachments through this screen's service while Busy
            // wraps the work.
            await Busy(b.LoadAttachmentsAsync(_attachmentService));
        }
        #endregion

        #region ITaskWorkbench

        public string ColumnOrderUserKey =>
            TaskColumnOrderPreferences.UserKey(Locator.Current.CurrentUser());

        public virtual bool DesktopCommands => true;

        public virtual bool ShowGlueParameter => true;

        public virtual IDocument ParentDocument => null;

        /// <summary>
        /// The full projected set, unlike ITaskWorkbench.Tasks, which returns only the filtered
        /// rows.
        /// </summary>
        public object TaskSource => _tasks;

        public string QuickSearch
        {
            get { return _shown.Search; }
            set
            {
                // When SetSearch returns false, neither a rebuild nor a change notification
                // happens.
                if (!_shown.SetSearch(value))
                    return;
                RefreshShownTasks();
                RaisePropertyChanged(nameof(QuickSearch));
            }
        }

        protected virtual IReadOnlyCollection<ITaskRow> TaskRows() => _shown.Shown;

        IReadOnlyCollection<ITaskRow> ITaskWorkbench.Tasks => TaskRows();

        ITaskRow ITaskWorkbench.SelectedTask
        {
            get { return SelectedItem as ITaskRow; }
            set
            {
                // A non-null row rejected by the helper leaves the selection unchanged; null
                // clears it. SelectedItem is then set from the helper's choice, not from value.
                if (value != null && !_shown.TrySelect(value))
                    return;
                if (value == null)
                    _shown.TrySelect(null);

                AssignSelection(_shown.Selected);
                RefreshShownTasks();
            }
        }


        /// <summary>
        /// AssignSelection sets SelectedItem, which calls SelectedItemChanged; this flag makes that
        /// nested call return at once.
        /// </summary>
        bool _syncingSelection;

        protected override void SelectedItemChanged()
        {
            if (_syncingSelection)
                return;

            if (SelectedItem == null)
            {
                _shown.TrySelect(null);
                RefreshShownTasks();
                return;
            }

            // A selection that is not a row, or that the helper rejects, is reverted to the
            // helper's current selection.
            if (SelectedItem is not ITaskRow row || !_shown.TrySelect(row))
            {
                AssignSelection(_shown.Selected);
                return;
            }

            RefreshShownTasks();
        }

        protected void RefreshShownTasks()
        {
            // With _tasks null, as after release, the helper is rebuilt from null; the selection
            // is then reassigned because filtering may have dropped it, and Tasks is raised so
            // workbench bindings re-read the rows.
            _shown.Rebuild(_tasks?.Cast<ITaskRow>());
            AssignSelection(_shown.Selected);
            RaisePropertyChanged(nameof(Tasks));
        }

        void AssignSelection(ITaskRow row)
        {
            // Same reference means no assignment and no change notification.
            if (SelectedItem == row)
                return;

            _syncingSelection = true;
            try
            {
                SelectedItem = row;
            }
            finally
            {
                _syncingSelection = false;
            }
        }

        protected void WatchTaskList(DocumentSet<TaskItemVM> tasks)
        {
            if (tasks != null)
                ((System.Collections.Specialized.INotifyCollectionChanged)tasks).CollectionChanged += OnTaskListChanged;
            // Refreshes even for a null set so the shown rows match a missing list.
            RefreshShownTasks();
        }

        protected void UnwatchTaskList(DocumentSet<TaskItemVM> tasks)
        {
            if (tasks != null)
                ((System.Collections.Specialized.INotifyCollectionChanged)tasks).CollectionChanged -= OnTaskListChanged;
        }

        void OnTaskListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Rows are rebuilt first so the new view model is already among them when a pending
            // selection is tried.
            RefreshShownTasks();
            SelectPendingTask();
        }

        /// <summary>
        /// Before users are loaded the workbench gets an empty sequence.
        /// </summary>
        IEnumerable<UserLink> ITaskWorkbench.UserLinks => UserLinks ?? Enumerable.Empty<UserLink>();

        public virtual ITaskWorkbench OpenSubTasks(ITaskRow row)
        {
            // Throws when no sub-task screen can be resolved; the one returned shares this
            // Repository, and ParentTask is set only when the row is a TaskItemVM.
            var sub = Locator.Current.Resolve<SubTaskManagerViewModel>()
                      ?? throw new InvalidOperationException("Sub tasks are not available.");
            sub.Repository = Repository;
            if (row is TaskItemVM parent)
                sub.ParentTask = parent;
            return sub;
        }

        Task ITaskWorkbench.LoadAttachmentsAsync(ITaskRow row)
        {
            return row is IHaveAttachmentsVM attachable
                ? LoadAttachmentsAsync(attachable)
                : Task.CompletedTask;
        }

        public Task PreviewListAsync() => TaskListPrinter.Preview();

        public Task PrintListAsync() => TaskListPrinter.Print();

        public Task PdfListAsync() => TaskListPrinter.SaveToPdf();

        public Task DesignListAsync() => TaskListPrinter.Design();

        public Task<bool> SaveRowAsync(ITaskRow row)
        {
            return TaskRowSave.SaveAsync(row, Repository);
        }

        public Task<bool> SavePendingSubtasksAsync()
        {
            // The subtask methods act only when this is a SubTaskManagerViewModel with a
            // ParentTask; otherwise saving reports success, nothing is pending and discard does
            // nothing.
            if (this is SubTaskManagerViewModel sub && sub.ParentTask != null)
                return TaskSubtaskSave.SaveAsync(Repository, sub.ParentTask.Id);

            return Task.FromResult(true);
        }

        public bool HasPendingSubtasks()
        {
            if (this is SubTaskManagerViewModel sub && sub.ParentTask != null)
                return TaskSubtaskSave.HasPending(Repository, sub.ParentTask.Id);

            return false;
        }

        public void DiscardPendingSubtasks()
        {
            if (this is SubTaskManagerViewModel sub && sub.ParentTask != null)
                TaskSubtaskSave.Discard(Repository, sub.ParentTask.Id);
        }
        #endregion
    }

}
