/*
 * Sub-document tying a shipped quantity to one shipper, by its Guid id and shipper type, each
 * written through the base Set helper.
 */
using Calteto.Documents;

namespace Cards.Documents;

public class ShippingTracker : SubDocument
{
  public Guid ShipperId
  {
    get => _shipperId;
    set => Set(ref _shipperId, value);
  }

  public ShipperType ShipperType
  {
    get => _shipperType;
    set => Set(ref _shipperType, value);
  }

  public int shipQuan
  {
    get => _shipQuan;
    set => Set(ref _shipQuan, value);
  }

  private Guid _shipperId;
  private ShipperType _shipperType;
  private int _shipQuan;
}
