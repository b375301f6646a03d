using System.ComponentModel;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.UI.Tasks
{
    /// <summary>
    /// Contract for a task list tab: search, row editing, subtasks, attachments and list printing.
    /// </summary>
    public interface ITaskWorkbench : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Whether the View → Tasks menu and task-list ribbon are drawn.
        /// </summary>
        bool DesktopCommands { get; }

        bool IsBusy { get; }

        bool CanSave { get; }

        /// <summary>Hide the dead ribbon Save button in Tasks search mode (use row Save).</summary>
        bool ShowSave { get; }

        ///<summary>
        /// Search mode with checked rows: show Add, Print, PDF, Design (legacy task tab parity).
        ///</summary>
        bool IsEditable { get; }

        /// <summary>Shipper-only glue row Companion (not All/PO/WO).</summary>
        bool ShowGlueParameter { get; }

        TaskQueryParameters Parameters { get; }

        string QuickSearch { get; set; }

        /// <summary>
        /// Row records the grid and editor bind to — never raw DTOs or template
        /// rows.
        /// </summary>
        IReadOnlyCollection<ITaskRow> Tasks { get; }

        object TaskSource { get; }

        ITaskRow SelectedTask { get; set; }

        IEnumerable<UserLink> UserLinks { get; }

        IDocument ParentDocument { get; }

        void FindTasks();

        void ClearParameters();

        ///<summary>
        /// Queues a new add row from the selected template without clearing
        /// Tasks / SelectedTask (so handlers and row taps stay attached).
        ///</summary>
        void NewTask();

        /// <summary>
        /// Async counterpart of NewTask that creates the task rather than only queueing a row.
        /// </summary>
        Task CreateTaskAsync();

        Task Save();

        /// <summary>Persist one task row; add-only save + same-row revert on failure.</summary>
        Task<bool> SaveRowAsync(ITaskRow row);

        /// <summary>Persist pending subtask rows on Save Sub-Tasks — add-only, no relationship-save.</summary>
        Task<bool> SavePendingSubtasksAsync();

        /// <summary>
        /// Lets Cancel decide whether to prompt before DiscardPendingSubtasks.
        /// </summary>
        bool HasPendingSubtasks();

        /// <summary>Discard unsaved subtask drafts (Cancel on Save Sub-Tasks).</summary>
        void DiscardPendingSubtasks();

        void DeleteTask();

        /// <summary>Lazy-load Document Attachments (files, glue, costing) for the selected task.</summary>
        Task LoadAttachmentsAsync(ITaskRow row);

        /// <summary>Sub-tasks live on the row — Save stages, Revert/Cancel discards.</summary>
        ITaskWorkbench OpenSubTasks(ITaskRow row);

        /// <summary>Register the single visible task panel (editor or grid) for Save Mode CanEdit.</summary>
        void AttachView(object view);

        /// <summary>
        /// Pairs with AttachView; the same view object must be passed to release it.
        /// </summary>
        void DetachView(object view);

        Task PreviewListAsync();

        Task PrintListAsync();

        Task PdfListAsync();

        Task DesignListAsync();

        ///<summary>
        /// Device-local user key (email) for the task-list column order and header
        /// sort, or null to skip per-user persistence.
        ///</summary>
        public string ColumnOrderUserKey => null;
    }
}
