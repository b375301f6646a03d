/*
 * View model for a jobExtra document; GetTakeoff maps a jobExtra to its drawing children, each
 * wrapped as a DrawingVM.
 */
using Cards.Documents;
using Calteto.Repository;
using DorriRio.Tasks;

namespace DorriRio.Jobs.ViewModels
{
    public class JobExtraVM : DynamicVMBase<jobExtra>, IDynamicTakeoff
    {
        public JobExtraVM(jobExtra doc, IRepository rep) : base(doc, rep)
        {
        }


        private DocumentSet<IDynamicTakeoff>? _takeoff;
        public DocumentSet<IDynamicTakeoff>? Takeoff => _takeoff ?? this.GetTakeoff();

    }
}
