/*
 * Scope manager view model that passes its services to ScopeManagerViewModelBase and keeps the
 * parameters the base sets up. On a search it sends them to the scope service. A refresh passes
 * the results to AddScope, and a plain search passes them to SetScope.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    public class ScopeManagerViewModel : ScopeManagerViewModelBase
    {
        public ScopeManagerViewModel(WorkScopeService wservice,
                                        oldGlueService gservice,
                                        TMessenger msgr,
                                        IUserLinkService users,
                                        IAttachmentService aservice)
            : base(wservice, gservice, msgr, users, aservice)
        { }

        public override string DisplayName
        {
            get { return "Scope Manager"; }
        }

        protected override async Task FindScopeAsync(WorkScopeQueryParameters p, bool refresh = false)
        {
            IEnumerable<WorkScope> scope = await _scopeService.FindScope(p);
            if (refresh)
            {
                AddScope(scope);
            }
            else
            {
                SetScope(scope);
            }
        }
    }

}
