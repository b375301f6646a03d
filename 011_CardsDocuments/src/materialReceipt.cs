/*
 * One receipt of material against an order line: arrival date, quantity, heat number, notes,
 * shipper and inventory id. poitemEX sums the quan of an item's receipts to find how much of the
 * line is unreceived or over-received.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public class materialReceipt : SubDocument
{

  public DateTime ReceivedOn
  {
    get { return _receivedOn; }
    set => Set(ref _receivedOn, value);
  }

  public int quan
  {
    get { return _quan; }
    set => Set(ref _quan, value);
  }
  public string heatnumber
  {
    get { return _heatnumber; }
    set => Set(ref _heatnumber, value);
  }
  public string notes
  {
    get { return _notes; }
    set => Set(ref _notes, value);
  }
  public string shipper
  {
    get { return _shipper; }
    set => Set(ref _shipper, value);
  }
  public string inventoryId
  {
    get => _inventoryId;
    set => Set(ref _inventoryId, value);
  }

  private DateTime _receivedOn;
  private int _quan;
  private string _heatnumber;
  private string _notes;
  private string _shipper;
  private string _inventoryId;
}
