/*
 * View model for a drawing document with attachment support from its base; GetTakeoff maps a
 * drawing to its assembly children as AssemblyVMs.
 */
using Cards.Documents;
using Calteto.Repository;
using DorriRio.Tasks;

namespace DorriRio.Jobs.ViewModels
{
    public class DrawingVM : DynamicAttacmentsVMBase<drawing>, IDynamicTakeoff
    {
        public DrawingVM(drawing doc, IRepository rep) : base(doc, rep)
        {
        }


        private DocumentSet<IDynamicTakeoff>? _takeoff;
        public DocumentSet<IDynamicTakeoff>? Takeoff => _takeoff ?? this.GetTakeoff();

    }
}
