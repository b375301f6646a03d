/*
 * Task tab view model whose only change is how the query parameters are cleared. Its override
 * replaces the base one, so clearing skips the step that re-applies the document's glue id.
 */
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    public class TaskQuickViewModel : TaskTabViewModel
    {
        public TaskQuickViewModel(TaskItemService service, TMessenger msgr,
                                  IUserLinkService users, IAttachmentService aservice)
            : base(service, msgr, users, aservice)
        {

        }

        public override void ClearParameters() => Parameters.ClearParameters(false);


    }
}
