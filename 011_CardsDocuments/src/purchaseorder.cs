/*
 * Purchase order over poitem lines with a vendor link and the Vendor business type. Turning
 * will-call on sets ShipTo to WILL CALL and a new empty address; turning it off changes nothing.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

[SyncGroup("PurchaseOrders", "number", true)]
[SyncGroup("PurchaseOrders", true)]
public class purchaseorder : itemorderbase<poitem>, IPurchaseOrder
{
  public override BusinessType BusinessType() => Cards.Documents.BusinessType.Vendor;

  [JsonIgnore]
  public override string DisplayDescription => $"PO# {number}";

  public businessLink vender
  {
    get => _business;
    set => Set(ref _business, value);
  }

  protected override void willCallChanged(bool willcall)
  {
    if (willcall)
    {
      ShipTo = "WILL CALL";
      ShipToAddress = new address();
    }
  }
}
