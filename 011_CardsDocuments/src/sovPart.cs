/*
 * A part node in a schedule of values. It is a basePart that carries its bid item id, job and SOV
 * ids, rates, and a status and a percent complete, each backed by a history collection. Its
 * SOVName is computed from mark, type and size, and a change to any of these raises SOVName's
 * change. Writes to Status are gated by StatusChangable.
 */
using System.ComponentModel.DataAnnotations;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("JobInfo", "jobId", true)]
public class sovPart : basePart, ISOVPart
{
    private HistoryCollection<decimal> _percentCompleteHistory;
    private HistoryCollection<SOVStatus> _statusHistory;
    private string _jobId;
    private string _bidId;
    private string _sovid;
    private SOVStatus _status;
    private decimal _percentComplete;
    private BidRates _rates;
    private DocumentSet<ISOV> _sovs;
    private bool _statusChangable;

    public sovPart()
    {
        // A new part starts with status AUTO and changeable, default rates bound to this part, and
        // histories tied to the Status and PercentComplete properties.
        _status = SOVStatus.AUTO;
        _statusChangable = true;
        _rates = DefaultRates();
        _statusHistory = HistoryEX.NewHistory<SOVStatus>(this, nameof(Status));
        _percentCompleteHistory = HistoryEX.NewHistory<decimal>(this, nameof(PercentComplete));
    }

    private BidRates DefaultRates()
    {
        return new BidRates(this, nameof(Rates));
    }

    public string bidItemId { get => _bidId; set => Set(ref _bidId, value); }
    /// <summary>
    /// The values are joined with single spaces: mark "A1", type "W" and size "12" give "A1 W 12".
    /// A null value is written as empty, leaving its spaces in place.
    /// </summary>
    public string SOVName { get => $"{mark} {type} {size}"; }

    protected override void OnMarkChanged(string arg1, object arg2)
    {
        base.OnMarkChanged(arg1, arg2);
        RaisePropertyChanged(nameof(SOVName));
    }

    protected override void OntypeChanged()
    {
        base.OntypeChanged();
        RaisePropertyChanged(nameof(SOVName));
    }

    protected override void OnsizeChanged()
    {
        base.OnsizeChanged();
        RaisePropertyChanged(nameof(SOVName));
    }

    public string jobId { get => _jobId; set => Set(ref _jobId, value); }

    public string sovId { get => _sovid; set => Set(ref _sovid, value); }

    public SOVStatus Status
    {
        get => _status;
        set
        {
            // With StatusChangable false a write is dropped silently, unless the part is
            // deserializing or mapping.
            if (_statusChangable || IsDeserializing || IsMapping)
            {
                Set(ref _status, value);
            }
        }
    }

    public bool StatusChangable
    {
        get => _statusChangable;
        set => Set(ref _statusChangable, value);
    }

    public decimal PercentComplete { get => _percentComplete; set => Set(ref _percentComplete, value); }

    public HistoryCollection<SOVStatus> StatusHistory { get => _statusHistory; set => _statusHistory = value; }

    public HistoryCollection<decimal> PercentCompleteHistory { get => _percentCompleteHistory; set => _percentCompleteHistory = value; }

    /// <summary>
    /// Recomputes the part's quantity from its current quanPer.
    /// </summary>
    public void OnquanPerChanged(ILocator loc)
    {
        this.UpdateQuan(quanPer, loc);
    }
}
