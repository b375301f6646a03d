/*
 * View model for an assembly document; in GetTakeoff's switch an assembly maps to its part
 * children, each wrapped as a PartVM.
 */
using Cards.Documents;
using Calteto.Repository;
using DorriRio.Tasks;

namespace DorriRio.Jobs.ViewModels
{
    public class AssemblyVM : DynamicVMBase<assembly>, IDynamicTakeoff
    {
        public AssemblyVM(assembly doc, IRepository rep) : base(doc, rep)
        {
        }


        private DocumentSet<IDynamicTakeoff>? _takeoff;
        /// <summary>
        /// Falls back to GetTakeoff whenever _takeoff is null.
        /// </summary>
        public DocumentSet<IDynamicTakeoff>? Takeoff => _takeoff ?? this.GetTakeoff();

    }
}
