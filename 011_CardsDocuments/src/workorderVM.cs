/*
 * Binds work orders and their workorderitem lines to the item-order view-model, adding only the
 * two usual constructors.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents;

public class workorderVM : itemorderbaseVM<workorder, workorderitem>
{
    [ActivatorUtilitiesConstructor]
    public workorderVM(ILocator loc) : base(loc) { }
    public workorderVM(workorder doc, ILocator loc) : base(doc, loc) { }

}
