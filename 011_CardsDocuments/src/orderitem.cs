/*
 * Base class for an order line: material plus order number, description, job, mark, notes, dates,
 * taxable flag, sort number and a collection of material receipts. The constructors copy type,
 * grade, size, length, job and mark from a part, or from an assembly's main member, and keep the
 * source id in linkId. Split divides a line's quantity between two lines.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public class orderitem : material, IOrderItem, IJustFob, INotes, ISortNumber
{
    private ObservableDocumentCollection<materialReceipt> _receipts;

  public orderitem()
  {
    _taxable = true;
    _receipts = new ObservableDocumentCollection<materialReceipt>(this, nameof(Receipts));
  }

  /// <summary>
  /// Splits a line: it keeps <paramref name="keep"/>, and the new line returned, of the same order,
  /// material, job and notes, takes the rest of the quantity.
  /// </summary>
  public static T Split<T>(T item, int keep) where T : orderitem, new()
  {
    // Create copies the material fields; number, job and notes are copied here. Example: quan 10
    // and keep 4 leave item at 4 and return a line of 6. A keep above quan gives the new line a
    // negative quantity.
    var rest = Create<T>((material)item);
    rest.number = item.number;
    rest.quan = item.quan - keep;
    rest.job = item.job;
    rest.notes = item.notes;
    item.quan = keep;
    return rest;
  }

  protected override void OntypeChanged()
  {
    // SetIsAncillary runs on the new type before the base type-change handling.
    this.SetIsAncillary();
    base.OntypeChanged();
  }

  public virtual long number
  {
    get => _number;
    set => Set(ref _number, value);
  }

  public ObservableDocumentCollection<materialReceipt> Receipts
  {
    get => _receipts;
    set => SetCollection(ref _receipts, value);
  }

  public bool AllReceived
  {
    get => _allReceived;
    set => Set(ref _allReceived, value);
  }

  [JsonIgnore]
  protected string DispayMark => _desc ?? $"{type} {size} {grade}";

  public string description
  {
    get { return _desc; }
    set => Set(ref _desc, value);
  }

  public bool taxable
  {
    get => _taxable;
    set => Set(ref _taxable, value);
  }

  public string job
  {
    get { return _job; }
    set => Set(ref _job, value);
  }

  public string linkId
  {
    get { return _linkId; }
    set => Set(ref _linkId, value);
  }

  /// <summary>
  /// Left out of JSON when null, as are notes and receivedOn below.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string mark
  {
    get { return _mark; }
    set => Set(ref _mark, value);
  }

  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string notes
  {
    get { return _notes; }
    set => Set(ref _notes, value);
  }

  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public DateTime? receivedOn
  {
    get { return _receivedon; }
    set => Set(ref _receivedon, value);
  }

  public DateTime orderedOn
  {
    get { return _orderedOn; }
    set => Set(ref _orderedOn, value);
  }

  public orderitem(part item) : this()
  {
    // The line gets its own new id, and the part's Id is kept in linkId.
    this.SetNewId();
    quan = item.quan;
    type = item.type;
    grade = item.grade;
    size = item.size;
    length = item.length;
    job = item.jobId;
    mark = item.mark;
    linkId = item.Id;
  }

  public orderitem(assemblyVM item) : this()
  {
    this.SetNewId();
    quan = item.quan;
    var member = item.mainmember();
    if (member != null)
    {
      type = member.type;
      grade = member.grade;
      size = member.size;
      length = member.length;
    }
    else
    {
      size = item.name;
    }

    job = item.jobId;
    mark = item.mark;
    linkId = item.Id;
  }

  [JsonIgnore]
  public override string Description => !string.IsNullOrWhiteSpace(description) ? description : base.Description;

  public double sortNumber
  {
    get => _sortNumber;
    set => Set(ref _sortNumber, value);
  }

  private string _linkId;
  private string _desc;
  private string _job;
  private string _mark;
  private string _notes;
  private bool _taxable;
  private DateTime? _receivedon;
  private double _sortNumber;
  protected long _number;
  private DateTime _orderedOn;
  private bool _allReceived;
}
