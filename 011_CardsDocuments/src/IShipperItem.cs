/*
 * One shipper line that combines material, size, quantity, FOB, error, sort, job, order and notes
 * contracts, and adds a display description.
 */
using Cards.Documents.Docs.material;
using Calteto.Repository;
namespace Cards.Documents
{
    public interface IShipperItem : IJobMaterial, ISize, IQuan, IJustFob, IDataErrorActions, ISortNumber, IJobString, IOrderItem, INotes
    {
        public string DisplayDescription { get; }
    }

}
