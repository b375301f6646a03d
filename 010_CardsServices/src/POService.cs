/*
 * Creates, finds and numbers purchase orders. New orders come from the function service and are
 * saved before they are returned. Item and order lookups post parameters to server endpoints and
 * convert each response.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public class POService : OrderServiceBase<purchaseorder> {
  readonly string FindPOItemsURL = BaseURL + "FindPOItems";
  readonly string GetPOURL = BaseURL + "GetPO";

  public POService(ITokenProviderFactory factory, ILocator loc, IFunctionService funcs, SearchService search) : base(factory, loc, search) {
    _funcs = funcs;
  }

  IFunctionService _funcs;

  /// <summary>
  /// Copies the highest existing PO number into the NextPONumber document; nothing changes when
  /// there are no orders or no such document.
  /// </summary>
  public async Task SetNextPONumber() {
    var pos = await Query().OrderByDescending("number").Take(1).Execute();
    var po = pos.FirstOrDefault();
    if (po != null) {
      var np = (await Query<NextPONumber>().Execute()).FirstOrDefault();
      if (np != null) {
        np.number = po.number;
        await SaveDocument(np);
      }
    }
  }

  public async Task<purchaseorder> NewPurchaseOrder() {
    var np = await _funcs.GetNewPurchaseOrder();
    if (np != null) {
      np.date = DateTime.Now;
      np.dueDate = DateTime.Now.NextWorkDay();
      // Returns the saved copy from the tuple's second element; null comes back when the function
      // service gives no order.
      var (_, p, _) = await SaveDocument(np);
      return p;
    }

    return null;
  }

  public async Task<IEnumerable<poitem>> FindPoItems(MaterialQueryParameters p) =>
    await (await PostFindAsync(FindPOItemsURL, p)).SafeConvertMany<poitem>();

  public virtual async Task<IEnumerable<poitem>> LoadPOItems(long num) {
    // The number travels as its decimal string, so 42 is sent as "42".
    var qq = new MaterialQueryParameters { Number = $"{num}" };
    var response = await PostAsync(FindPOItemsURL, qq);
    return await response.SafeConvertMany<poitem>();
  }

  public virtual async Task<IEnumerable<purchaseorder>> GetPO(long num) {
    var qq = new MaterialQueryParameters { Number = $"{num}" };
    var response = await PostAsync(GetPOURL, qq);
    return await response.SafeConvertMany<purchaseorder>();
  }
}
