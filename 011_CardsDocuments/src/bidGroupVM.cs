/*
 * A view model for a bidGroup that exposes the group's bid and price ids and the child bid-item
 * view models.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Calteto.Repository;

namespace Cards.Documents;

public class bidGroupVM : baseGroupVM<bidGroup>, IBidGroupVM
{
  public bidGroupVM(bidGroup doc, ILocator loc)
      : base(doc, loc)
  {
  }

  /// <summary>
  /// ActivatorUtilities picks this constructor when creating the type through dependency injection.
  /// </summary>
  [ActivatorUtilitiesConstructor]
  public bidGroupVM(ILocator loc)
      : base(loc)
  {
  }

  public string bidId => doc.bidId;
  public string priceId => doc.priceId;

  DocumentSet<IBidItemVM> _children;
  /// <summary>
  /// Built by bidPartEX.VMChildren on first read and cached. A null result is rebuilt on the next
  /// read.
  /// </summary>
  public DocumentSet<IBidItemVM> children => _children ?? (_children = bidPartEX.VMChildren(this));
}
