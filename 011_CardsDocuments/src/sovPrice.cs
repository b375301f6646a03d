/*
 * A price node in a schedule of values. It is a basePrice with its bid item id, job and SOV ids,
 * and a status and a percent complete, each backed by a history collection. SOVName is another
 * name for Name and also serves as PathName, and description changes raise SOVName's change. Its
 * Rates are never null and are always serialized; the refresh paths in SOV_EX store per-price
 * rates there.
 */
using System.ComponentModel.DataAnnotations;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("JobInfo", "jobId", true)]
public class sovPrice : basePrice, ISOVPrice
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

    public sovPrice()
    {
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

    public override string PathName => SOVName;

    public string bidItemId { get => _bidId; set => Set(ref _bidId, value); }

    public string SOVName { get => Name; set => Name = value; }

    public string jobId { get => _jobId; set => Set(ref _jobId, value); }

    public string sovId { get => _sovid; set => Set(ref _sovid, value); }

    public SOVStatus Status
    {
        get => _status;
        set
        {
            // With StatusChangable false a write is dropped silently, unless the price is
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

    protected override void RaiseDescriptionChanged(string prop, object value)
    {
        base.RaiseDescriptionChanged(prop, value);
        RaisePropertyChanged(nameof(SOVName));
    }

    public override BidRates Rates
    {
        get => _rates;
        // Assigning null installs a fresh default BidRates bound to this price, so readers never
        // see null Rates.
        set => Set(ref _rates, value ?? DefaultRates());
    }

    public override string parentId
    {
        get => base.parentId;
        set => base.parentId = value;
    }

    /// <summary>
    /// Overrides the base decision so that Rates are always serialized.
    /// </summary>
    public override bool ShouldSerializeRates()
    {
        return true;
    }
}
