/*
 * Holds the shipping and work-order ShippingTracker histories for an item, with its quantity and
 * its read-only ship and galv weights.
 */
using Cards.Documents;
using System.Collections.ObjectModel;
using Calteto.Repository;
namespace Cards.Documents
{
    public interface IShippingHistory
    {
        public ObservableCollection<ShippingTracker> ShippingHistory { get; set; }
        public ObservableCollection<ShippingTracker> WorkOrderHistory { get; set; }
        public int quan { get; set; }
        public double shipweight { get; }
        public double galvweight { get; }
    }
}
