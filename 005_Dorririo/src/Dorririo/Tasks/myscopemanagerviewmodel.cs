/*
 * View model for a scope list pinned to the current user's id. It shares its service wiring with
 * ScopeManagerViewModelBase. The constructor resets the parameters at once, and each later reset
 * re-applies the id filter before FindScopeAsync sends the parameters to the scope service.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    public class MyScopeManagerViewModel : ScopeManagerViewModelBase
    {
        public MyScopeManagerViewModel(WorkScopeService wservice,
                                        oldGlueService gservice,
                                        TMessenger msgr,
                                        IUserLinkService users,
                                        IAttachmentService aservice)
            : base(wservice, gservice, msgr, users, aservice)
        {
            ClearParameters();
        }

        public override string DisplayName
        {
            get { return "My Scope Manager"; }
        }

        public override void ClearParameters()
        {
            base.ClearParameters();
            // The null-forgiving operator means a null User() result throws here, both during
            // construction and on any later reset.
            base.Parameters.UserId = this.User()!.Id;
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
