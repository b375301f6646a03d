/*
 * Presents an ISOV item for display as formatted description, hours and cost strings, with percent
 * complete and status reading and writing the item directly.
 */
namespace DorriRio.Jobs.SOV;

using Cards.Documents;

public class SOVItemViewModel
{
  ISOV _item;
  public SOVItemViewModel(ISOV item) => _item = item;

  /// <summary>
  /// The first matching interface wins, and anything unmatched shows an empty string.
  /// </summary>
  public string Description =>
    _item switch
    {
      IJob x => $"{x.number} - {x.name}",
      IJobExtra e => e.Number ?? "",
      IJobSOV s => s.SOVName ?? "",
      ISOVPrice p => p.Name ?? "",
      ISOVGroup g => $"{g.totalquan:#} {g.name}",
      ISOVPart p => p.Description,
      _ => ""
    };
  /// <summary>
  /// N2 keeps two decimals, so 3.456 shows as 3.46.
  /// </summary>
  public string ShopHours => $"{_item.Calculation.ShopTotalHours:N2}";
  public string FieldHours => $"{_item.Calculation.FieldTotalHours:N2}";
  public string TotalCost => $"{_item.Calculation.Total:C}";

  public decimal PercentCompelte { get => _item.PercentComplete; set =>_item.PercentComplete = value ; }
  public SOVStatus Status { get => _item.Status; set => _item.Status = value; }
}
