/*
 * Gives shipper records an item-order view-model with shipperitem lines. It adds the customer
 * link, the FOB flag and two display strings, all forwarded to the record.
 */
using Microsoft.Extensions.DependencyInjection;
using Cards.Documents.Extensions;
using Calteto.Repository;

namespace Cards.Documents;

public class shipperVM : itemorderbaseVM<shipper, shipperitem>, IShipperVM
{
    [ActivatorUtilitiesConstructor]
    public shipperVM(ILocator loc) : base(loc) { }
    public shipperVM(shipper doc, ILocator loc) : base(doc, loc) { }

    public businessLink? customer
    {
        get => doc.customer;
        set => doc.customer = value;
    }

    /// <summary>
    /// Read-only text produced by the record.
    /// </summary>
    public string DisplayDescription => doc.DisplayDescription;

    public bool FOB
    {
        get => doc.FOB;
        set => doc.FOB = value;
    }

    /// <summary>
    /// Read-only; the record supplies this text, and the view-model does not derive it from FOB.
    /// </summary>
    public string FOBString => doc.FOBString;

}
