/*
 * One work order line that combines order, material, size, FOB, error, sort, notes and job
 * contracts, and adds a display description.
 */
using Cards.Documents.Docs.material;
using Calteto.Repository;
namespace Cards.Documents
{
    public interface IWorkOrderItem : IOrderItem, IMaterial, ISize, IJustFob, IDataErrorActions, ISortNumber, INotes, IJobMaterial, IJobString
    {
        public string DisplayDescription { get; }
    }
}
