/*
 * A calcNest-derived document linked to a job, an sov and a bid item. It holds a status, whether
 * that status can change, a status history and a percent complete. It belongs to the JobInfo sync
 * group keyed by jobId. It never exposes SOVs, and CreateCopy builds a new sovNest from any INest.
 */
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("JobInfo", "jobId", true)]
public class sovNest : calcNest, ISOVNest
{
    private HistoryCollection<SOVStatus> _statusHistory;
    string _jobId;
    string _sovId;
    string _bidItemId;
    SOVStatus _status;
    bool _statusChangable;
    decimal _percentComplete;
    BidRates _rates;
    string _sOVName;

    /// <summary>
    /// SOVName defaults to "Nest". The history collection is created with this object and the
    /// property name StatusHistory.
    /// </summary>
    public sovNest() {
        _sOVName = "Nest";
        _statusHistory = new(this, nameof(StatusHistory));
    }

    public string jobId {
        get => _jobId;
        set => Set(ref _jobId, value);
    }

    public string sovId {
        get => _sovId;
        set => Set(ref _sovId, value);
    }

    public string SOVName {
        get => _sOVName;
        set => Set(ref _sOVName, value);
    }

    public string bidItemId {
        get => _bidItemId;
        set => Set(ref _bidItemId, value);
    }

    public SOVStatus Status {
        get => _status;
        set => Set(ref _status, value);
    }

    public bool StatusChangable {
        get => _statusChangable;
        set => Set(ref _statusChangable, value);
    }

    public HistoryCollection<SOVStatus> StatusHistory {
        get => _statusHistory;
        set => Set(ref _statusHistory, value);
    }

    public decimal PercentComplete {
        get => _percentComplete;
        set => Set(ref _percentComplete, value);
    }

    /// <summary>
    /// Calls Empty on each read, so this nest always reports no SOVs.
    /// </summary>
    public DocumentSet<ISOV> SOVs => DocumentSet<ISOV>.Empty();

    public static sovNest CreateCopy(INest nest)
    {
        // Produces a new sovNest from the INest's values through ObjectCopier rather than casting
        // the argument.
        return ObjectCopier.Transform<INest, sovNest>(nest);
    }
}
