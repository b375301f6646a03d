/*
 * Passes its five services unchanged to ScopeTabViewModel and overrides only ClearParameters,
 * which calls Parameters.ClearParameters with false.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    public class ScopeQuickViewModel : ScopeTabViewModel
    {
        public ScopeQuickViewModel(WorkScopeService wservice, oldGlueService gservice, TMessenger msgr,
                                   IUserLinkService users, IAttachmentService aservice)
            : base(wservice, gservice, msgr, users, aservice)
        {
        }

        public override void ClearParameters() => Parameters.ClearParameters(false);
    }
}
