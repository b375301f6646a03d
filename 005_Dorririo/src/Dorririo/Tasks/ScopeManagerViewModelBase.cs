using Cards.Documents;
using Cards.Services;
using DynamicData;
using DorriRio.Shell;
using DorriRio.Tools;
using Dorririo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    /// <summary>
    /// Work-scope lists: find, new, delete, attachments and the scope editor, with live updates
    /// from the "WorkScopes" group. The subclasses pick which scopes a search returns.
    /// </summary>
    public abstract class ScopeManagerViewModelBase : CardsSyncViewModelBase, ILoadAttachments
    {
        protected WorkScopeService _scopeService;
        protected oldGlueService _glueService;
        protected IAttachmentService _attachmentService;
        protected SourceList<WorkScope> _scopeSource = new();
        private readonly IUserLinkService _userService;
        private WorkScopeQueryParameters _parameters = new WorkScopeQueryParameters();
        private DocumentSet<WorkScopeVM> _scopes;
        private GroupSync updates;

        protected ScopeManagerViewModelBase(WorkScopeService wservice, oldGlueService gservice, TMessenger msgr,
                                            IUserLinkService users, IAttachmentService aservice) : base(msgr.Locator)
        {
            _scopeService = wservice;
            _glueService = gservice;
            _userService = users;
            _attachmentService = aservice;
            _caller = msgr;

            // Duplicates are dropped and the row view models are built on the dispatcher thread.
            Scopes = IRepositoryEX.DocumentSet(_scopeSource.Connect()
                .DistinctValues(s => s)
                .ObserveOnDispatcher()
                .Transform(s => new WorkScopeVM(s, Locator)));

            Busy(InitActiveScopesAsync);
        }

        protected virtual async Task InitActiveScopesAsync()
        {
            ClearParameters();
            await FindScopeAsync(Parameters);
        }

        public DocumentSet<UserLink> UserLinks => _userService.Links;

        public DocumentSet<WorkScopeVM> Scopes
        {
            get { return _scopes; }
            set { Set(ref _scopes, value); }
        }

        public WorkScopeQueryParameters Parameters
        {
            get { return _parameters; }
            set { Set(ref _parameters, value); }
        }

        protected override bool CanEdit => ManagerSaveLogic.CanEditJobs(Locator);

        #region SignalR

        protected override async Task RegisterForUpdates()
        {
            updates = new GroupSync() { GroupId = "WorkScopes", IncludeCompanyId = true };
            await JoinGroup(updates);
        }

        protected override async Task DeleteRegistrations()
        {
            await LeaveGroup(updates);
        }

        #endregion

        #region Find

        public virtual void ClearParameters()
        {
            Parameters.ClearParameters(true);
        }

        public void FindScope()
        {
            Busy(FindScopeAsync);
            SetRefresh(FindScopeAsync);
        }

        Task FindScopeAsync() => FindScopeAsync(Parameters);

        /// <summary>
        /// The refresh: scopes changed since the stamp are merged into the list. It works on a copy,
        /// so the shared Parameters keep no timestamp.
        /// </summary>
        Task FindScopeAsync(DateTime stamp)
        {
            var p = ObjectCopier.Clone(Parameters);
            p.Timestamp = stamp;
            return FindScopeAsync(p, true);
        }

        protected abstract Task FindScopeAsync(WorkScopeQueryParameters p, bool refresh = false);

        /// <summary>
        /// Replaces the list with the given scopes, after they pass through the repository.
        /// </summary>
        protected void SetScope(IEnumerable<WorkScope> scopes)
        {
            scopes = Repository.StoreItems(scopes ?? Array.Empty<WorkScope>());
            foreach (var s in _scopeSource.Items.ToList())
                _scopeSource.SafeRemove(s);
            foreach (var s in scopes)
                _scopeSource.SafeAdd(s);
        }

        /// <summary>
        /// Adds the given scopes to the list, keeping the ones already shown.
        /// </summary>
        protected void AddScope(IEnumerable<WorkScope> scopes)
        {
            foreach (var s in StoreItemsEtag(scopes ?? Array.Empty<WorkScope>()))
                _scopeSource.SafeAdd(s);
        }

        #endregion

        #region Edit

        public void NewScope()
        {
            if (CanEdit)
                Busy(NewScopeAsync);
        }

        protected virtual async Task NewScopeAsync()
        {
            var s = Repository.StoreNew(await _scopeService.GetNewScope());
            _scopeSource.Add(s);
        }

        public void DeleteScope()
        {
            if (SelectedItem is WorkScopeVM vm
                && DialogService.Ask("Are you sure you want to delete this Scope and it's attachments?"))
                Busy(DeleteScopeAsync, vm.doc);
        }

        async Task DeleteScopeAsync(WorkScope s)
        {
            try
            {
                // The scope leaves the list only when the service reports the delete succeeded.
                if (await _scopeService.DeleteAsync(s))
                {
                    Repository.Remove(s);
                    _scopeSource.SafeRemove(s);
                }
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
        }

        /// <summary>
        /// Opens the scope in its own editor tab.
        /// </summary>
        public void OpenEditor(WorkScopeVM item)
        {
            Busy(() => item.doc.OpenWorkScopeEditorAsync(_caller));
        }

        public async Task LoadAttachmentsAsync(IHaveAttachmentsVM b)
        {
            await Busy(b.LoadAttachmentsAsync(_attachmentService));
        }

        #endregion
    }
}
