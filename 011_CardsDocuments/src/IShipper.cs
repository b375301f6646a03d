/*
 * A shipper order of IShipperItem lines that can take part in glue links. It adds a customer link,
 * an FOB flag with its text form, and a BusinessType lookup.
 */
using Calteto.Tools;
using Calteto.Repository;
using System.Collections.Concurrent;
namespace Cards.Documents
{
    public interface IShipper : IItemOrderBase<IShipperItem>, IGlueable, IGlueTarget
    {
        businessLink customer { get; set; }
        string DisplayDescription { get; }
        bool FOB { get; set; }
        string FOBString { get; }
        BusinessType BusinessType();
    }
}
