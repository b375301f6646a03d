/*
 * Binds purchase orders and their poitem lines to the item-order view-model, adding only the two
 * usual constructors.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents;

public class purchaseorderVM : itemorderbaseVM<purchaseorder, poitem>
{
    [ActivatorUtilitiesConstructor]
    public purchaseorderVM(ILocator loc) : base(loc) { }
    public purchaseorderVM(purchaseorder doc, ILocator loc) : base(doc, loc) { }

}
