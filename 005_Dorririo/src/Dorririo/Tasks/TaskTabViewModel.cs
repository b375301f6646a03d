/*
 * Shows the tasks glued to one selected document, filtering each query by that document's id as
 * the glue id. For job documents, a retention helper tracks tasks created here and records their
 * saves. After every load it re-adds the tracked tasks that the query did not return. SetDocument
 * must supply a document before initialization, or no search runs.
 */
using Cards.Documents;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Cards.Services;
using DynamicData;
using Dorririo.UI.Tasks;
using System;
using System.Linq;
using System.Net.Mime;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using IDocument = Calteto.Repository.IDocument;

namespace DorriRio.Tasks
{
    /// <summary>
    /// The tasks glued to one document (a job's or a bid's task tab), shown by the task page in
    /// TasksHybridView.
    /// </summary>
    [Cards.Micro.View(typeof(DorriRio.Blazor.TasksHybridView))]
    public class TaskTabViewModel : TaskManagerViewModelBase, ISelectorDocumentViewModel
    {
        /// <summary>
        /// Stays null until SetDocument receives a non-null document.
        /// </summary>
        protected IDocument _doc;
        private readonly JobTaskRetention _jobTasks = new JobTaskRetention();

        [SupportedOSPlatform("Windows")]
        public TaskTabViewModel(TaskItemService service, TMessenger msgr,
                                IUserLinkService users, IAttachmentService aservice)
            : base(service, msgr, users, aservice)
        {
            // Repository removals are watched from construction until OnReleaseResources disposes
            // the helper.
            _jobTasks.WatchRemovals(Repository);
        }

        protected override async Task InitActiveTasksAsync()
        {
            // Each initialization starts from a fresh parameter object, and the virtual
            // ClearParameters then sets its filters, including the glue id here.
            Parameters = new TaskQueryParameters();
            ClearParameters();
            if (_doc != null)
                await FindTasksAsync(Parameters, false);
        }

        public IDocument SelectorDocument => _doc;

        public override bool ShowGlueParameter => false;


        public override IDocument? ParentDocument => SelectorDocument;

        public override void ClearParameters()
        {
            base.ClearParameters();
            Parameters.GlueId = _doc?.Id ?? string.Empty;
        }

        public void SetDocument(IDocument doc)
        {
            if (doc is null) return;

            // Retained tasks are kept only when the new and current documents resolve to the same
            // job id. For example, moving between two documents of job J1 keeps them, while moving
            // to job J2 or to a document with no job clears them.
            if (JobTaskGlue.Job(doc)?.Id is not { } jobId || jobId != JobTaskGlue.Job(_doc)?.Id)
                _jobTasks.Clear();

            _doc = doc;
            Parameters.GlueId = _doc.Id;
            RaisePropertyChanged(nameof(SelectorDocument));

        }

        public override string DisplayName => "Tab Task Manager";


        protected override void RaiseNewTaskAdded(TaskItem ti)
        {
            base.RaiseNewTaskAdded(ti);
        }

        protected override async Task FindTasksAsync(TaskQueryParameters p, bool refresh = false)
        {
            // The marker is taken before the query runs and handed to RestoreJobCreations
            // afterwards.
            int seen = _jobTasks.Log.MarkLoad();
            await base.FindTasksAsync(p, refresh);
            RestoreJobCreations(seen);
        }

        public override async Task NewTaskAsync()
        {
            // A read-only tab creates nothing.
            if (!IsEditable) return;

            var t = TaskPriority.CreateNewTask();
            t.SetAsNew();
            t.DateCreated = DateTime.Now;
            TaskDue.Clear(t);
            t.Description = "New Task";
            t.CreatedBy = User();

            if (_doc is not null)
            {
                // Job documents glue through JobTaskGlue and other documents through the task
                // itself. With no document, the task is stored unglued.
                if (JobTaskGlue.IsJob(_doc)) 
                    JobTaskGlue.GlueNewTask(t, _doc, Locator);
                else
                    t.GlueToDoc(_doc, Locator);
            }

            TaskItem? nt = Repository.StoreNew(t);

            // Only tasks created under a job document are tracked and save-logged.
            if (JobTaskGlue.IsJob(_doc) && nt is not null) _jobTasks.Track(nt);

            AddAndSelectNewTask(nt);

            if (JobTaskGlue.IsJob(_doc) && nt is not null)
            {
                _jobTasks.Log.BeginSave(nt.Id);
                try
                {
                    await Repository.SaveChanges(new IDocument[] { nt });

                    // This is true when, after the save, the task no longer appears among the
                    // repository's new items.
                    bool wasCreatingJob = !Repository.NewItems<TaskItem>()
                        .Any(item => item.Id == nt.Id);
                    await _jobTasks.Log.FinishSaveAsync(nt.Id, wasCreatingJob);
                }
                catch
                {
                    // The failed save is unlogged and the exception is rethrown. The task stays in
                    // the list because it was added before saving.
                    _jobTasks.Log.CancelSave(nt.Id);
                    throw;
                }
            }
        }

        /// <summary>
        /// A null task passes a null id to Forget.
        /// </summary>
        protected override void OnTaskRemoved(TaskItem task)
            => _jobTasks.Forget(task?.Id);

        protected override void OnReleaseResources()
        {
            _jobTasks.Dispose();
            base.OnReleaseResources();
        }

        private void RestoreJobCreations(int seen)
        {
            if (!JobTaskGlue.IsJob(_doc)) return;

            // Restore gets the ids already listed, and each task it yields is appended to the
            // list.
            var loadedIds = _taskSource.Items.Select(t => t.Id);
            foreach (TaskItem restored in _jobTasks.Restore(Repository, _doc, seen, loadedIds))
                _taskSource.Add(restored);

        }

    }

}
