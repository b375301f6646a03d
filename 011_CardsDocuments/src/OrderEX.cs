/*
 * Extension methods that give an order its line items as a document set, selecting items whose
 * number equals the order's number, with number also passed as the key. The generic overload
 * queries raw items through a locator passed in. The view-model overloads use the order's own
 * Locator and wrap each item with the supplied create function.
 */
using Calteto.Repository;

namespace Cards.Documents;

public static class OrderEX
{
  public static DocumentSet<T> Items<T>(this itemorderbase<T> order, ILocator loc) where T : orderitem
  {
    var query = loc.RefreshQuery<T, long>(p => p.number, p => p.number == order.number);
    return query;
  }
  public static DocumentSet<poitemVM> Items(this purchaseorderVM order, Func<poitem, poitemVM> create)
  {
    var query = order.Locator.VMQuery<poitem, long, poitemVM>(p => p.number, p => p.number == order.number, create);
    return query;
  }

  public static DocumentSet<workorderitemVM> Items(this workorderVM order, Func<workorderitem, workorderitemVM> create)
  {
    var query = order.Locator.VMQuery<workorderitem, long, workorderitemVM>(p => p.number, p => p.number == order.number, create);
    return query;
  }
  public static DocumentSet<shipperitemVM> Items(this shipperVM order, Func<shipperitem, shipperitemVM> create)
  {
    var query = order.Locator.VMQuery<shipperitem, long, shipperitemVM>(p => p.number, p => p.number == order.number, create);
    return query;
  }
}
