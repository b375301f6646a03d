/*
 * Purchase-order line that adds a heat number, an inventory id and per-part nesting status to an
 * order line. After deserialization, a ponumber value in the additional data fills number when
 * number is zero and is then removed. Display joins type, size and grade and is re-announced
 * whenever one of them changes. The constructors build lines from nested stock, another line or a
 * part.
 */
using Cards.Documents.Docs.material;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("PurchaseOrders","number", true)]
public class poitem : orderitem, IPoItem, IJobMaterial
{
  /// <summary>
  /// Per-instance lock around the ponumber handling after deserialization.
  /// </summary>
  private readonly object deserializeLock = new object();

  protected override void InternalOnDeserialized()
  {
    base.InternalOnDeserialized();
    lock (deserializeLock)
    {
      const string pon = "ponumber";
      // ponumber is read only while number is still zero; in every case the key is then removed
      // from the additional data.
      if (number == 0 && ContainsAdditionalData(pon))
      {
        number = AdditionalData<long>(pon);
        RemoveAdditionalData(pon);
      }
      if (ContainsAdditionalData(pon)) RemoveAdditionalData(pon);
    }
  }

  [JsonIgnore]
  public string Display => $"{type} {size} {grade}";

  /// <summary>
  /// Puts the PO number before the description or the type, size and grade text from orderitem.
  /// </summary>
  public override string DisplayDescription => $"PO# {number} {DispayMark}";

  protected override void OntypeChanged()
  {
    base.OntypeChanged();
    RaisePropertyChanged(nameof(Display));
  }

  protected override void OnsizeChanged()
  {
    base.OnsizeChanged();
    RaisePropertyChanged(nameof(Display));
  }

  protected override void GradeChanged(string arg1, object arg2)
  {
    base.GradeChanged(arg1, arg2);
    RaisePropertyChanged(nameof(Display));
  }

  public string heatnumber
  {
    get { return _heatnumber; }
    set => Set(ref _heatnumber, value);
  }

  public string inventoryId { get; set; }

  public ObservableCollection<PartNesting> NestingStatus
  {
    get => _nestingStatus;
    set => Set(ref _nestingStatus, value);
  }

  public poitem()
  {
    // New lines default to the EA cost designation and an empty nesting list.
    _costdesig = Cards.Documents.costdesig.EA;
    _nestingStatus = new ObservableCollection<PartNesting>();
  }

  public poitem(NestedStock item) : this()
  {
    quan = item.quan;
    type = item.type;
    grade = item.grade;
    size = item.size;
    length = item.length;

    if (item.Parts.Count > 0)
    {
      NestingStatus ??= new ObservableCollection<PartNesting>();

      foreach (var n in item.Parts)
      {
                        // Parts whose Id fails NotEmpty are skipped; each other part adds a
                        // PartNesting with its quantity and id.
                        if (!n.Id.NotEmpty()) continue;
                        var pn = new PartNesting{quan =n.quan,PartId=n.Id};
        NestingStatus.Add(pn);
      }
    }
  }

  public poitem(poitem item) : this()
  {
    // Copies only the material fields and sets quantity to one; order number, job and nesting
    // status are not carried over.
    quan = 1;
    type = item.type;
    grade = item.grade;
    size = item.size;
    length = item.length;
  }

  public poitem(part item) : this()
  {
    quan = item.quan;
    type = item.type;
    grade = item.grade;
    size = item.size;
    length = item.length;
    job = item.jobId;
    // The part's mark goes into notes, and the nesting list is replaced by one entry for the whole
    // part quantity.
    notes = item.mark;
    NestingStatus = new ObservableCollection<PartNesting>();
    NestingStatus.Add(new PartNesting{quan = item.quan, PartId =item.Id});
  }

  private ObservableCollection<PartNesting> _nestingStatus;
  private string _heatnumber;
}
