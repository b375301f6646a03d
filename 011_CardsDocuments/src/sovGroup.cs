/*
 * A group node in a schedule of values. It is a baseGroup that also carries its bid item id, job
 * and SOV ids, rates, and a status and a percent complete, each backed by a history collection.
 * SOVName and mark share one value, and a change to either notifies the other. A quantity change
 * is pushed down to the group's parts and subgroups. Writes to Status are gated by
 * StatusChangable.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("JobInfo", "jobId", true)]
public class sovGroup : baseGroup, ISOVGroup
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

    public sovGroup()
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

    public string bidItemId { get => _bidId; set => Set(ref _bidId, value); }

    /// <summary>
    /// SOVName writes the inherited _mark field and then raises mark's change. OnMarkChanged raises
    /// SOVName's change, so bindings to either name update.
    /// </summary>
    public string SOVName { get => _mark; set => Set(ref _mark, value, OnSOVNameChanged); }

    private void OnSOVNameChanged(string arg1, object arg2)
    {
        RaisePropertyChanged(nameof(mark));
    }

    /// <summary>
    /// Skipped during deserialization, so loading a group does not recompute its children. The
    /// foreach casts each element, so every part must be a sovPart and every subgroup a sovGroup.
    /// Each one is awaited in turn.
    /// </summary>
    protected override async Task OnquanChangedAsync(ILocator loc)
    {
        if (!IsDeserializing)
        {
            foreach (sovPart c in this.Parts(loc))
            {
                await c.UpdateQuan(c.quanPer, loc);
            }

            foreach (sovGroup d in this.Groups(loc))
            {
                await d.UpdateTotalQuan(loc);
            }
        }
    }

    protected override void OnMarkChanged(string arg1, object arg2)
    {
        base.OnMarkChanged(arg1, arg2);
        RaisePropertyChanged(nameof(SOVName));
    }

    public string jobId { get => _jobId; set => Set(ref _jobId, value); }

    public string sovId { get => _sovid; set => Set(ref _sovid, value); }

    public SOVStatus Status
    {
        get => _status;
        set
        {
            // When StatusChangable is false a write is dropped without error. Writes made while
            // deserializing or mapping still go through, so stored values still load.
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
}
