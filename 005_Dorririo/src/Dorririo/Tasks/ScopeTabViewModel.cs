/*
 * Shows the work scopes glued to one document, using the shared scope-manager machinery of its
 * base class. The document set through SetDocument is kept in _doc, and its Id is written into
 * Parameters.GlueId, so every search runs against that document only. Until a document is set,
 * startup runs no search.
 */
using Cards.Documents;
using Cards.Services;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using IDocument = Calteto.Repository.IDocument;

namespace DorriRio.Tasks
{
    /// <summary>
    /// The scopes glued to one document (a job's scope tab), shown by the scope manager's view.
    /// </summary>
    [Cards.Micro.View(typeof(ScopeManagerView))]
    public class ScopeTabViewModel : ScopeManagerViewModelBase
    {
        protected IDocument _doc;

        public ScopeTabViewModel(WorkScopeService wservice, oldGlueService gservice, TMessenger msgr,
                                 IUserLinkService users, IAttachmentService aservice)
            : base(wservice, gservice, msgr, users, aservice)
        {
        }

        /// <summary>
        /// Nothing is searched until a document is set.
        /// </summary>
        protected override async Task InitActiveScopesAsync()
        {
            ClearParameters();
            if (_doc != null)
                await FindScopeAsync(Parameters);
        }

        public IDocument SelectorDocument => _doc;

        public override void ClearParameters()
        {
            base.ClearParameters();
            // The base clearing runs first, and then GlueId is restored, so a cleared search stays
            // tied to the document. With no document, GlueId is empty.
            Parameters.GlueId = _doc?.Id ?? string.Empty;
        }

        public void SetDocument(IDocument doc)
        {
            // A null document leaves the current document, GlueId and results unchanged.
            if (doc is null) return;
            _doc = doc;
            Parameters.GlueId = _doc.Id;
            RaisePropertyChanged(nameof(SelectorDocument));
            FindScope();
        }

        public override string DisplayName => "Tab Scope Manager";

        protected override async Task FindScopeAsync(WorkScopeQueryParameters p, bool refresh = false)
        {
            var scope = await _scopeService.FindScope(p);
            // When refresh is true the found scope goes to AddScope; otherwise it goes to
            // SetScope.
            if (refresh)
                AddScope(scope);
            else
                SetScope(scope);
        }
    }
}
