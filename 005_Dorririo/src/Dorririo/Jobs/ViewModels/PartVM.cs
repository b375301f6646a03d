/*
 * View model for a part document; GetTakeoff's switch has no arm for part, so it returns an empty
 * set.
 */
using Cards.Documents;
using Calteto.Repository;
using DorriRio.Tasks;

namespace DorriRio.Jobs.ViewModels
{
    public class PartVM : DynamicVMBase<part>, IDynamicTakeoff
    {
        public PartVM(part doc, IRepository rep) : base(doc, rep)
        {
        }

        private DocumentSet<IDynamicTakeoff>? _takeoff;
        public DocumentSet<IDynamicTakeoff>? Takeoff => _takeoff ?? this.GetTakeoff();

    }
}
