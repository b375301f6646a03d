/*
 * Specializes the calculated-nest view-model for SOV records. It adds job, bid item and SOV
 * identifiers, a status with its history, and a percent complete, each forwarded through _sovNest
 * to the wrapped record. The static CreateCopy makes a new sovNest from any INest by calling the
 * record type's own CreateCopy.
 */
using Microsoft.Extensions.DependencyInjection;
using Cards.Documents.Extensions;
using Calteto.Repository;

namespace Cards.Documents;

public class sovNestVM : calcNestVM<sovNest>, ISOVNestVM
{
    /// <summary>
    /// Reads the record currently attached to this view-model, so the SOV fields below work for
    /// either constructor once a record is attached.
    /// </summary>
    private sovNest _sovNest => doc;

    [ActivatorUtilitiesConstructor]
    public sovNestVM(ILocator loc) : base(loc)
    {
    }

    public sovNestVM(sovNest s, ILocator loc) : base(s, loc)
    {
    }

    public string? jobId
    {
        get => _sovNest.jobId;
        set => _sovNest.jobId = value;
    }

    public string? sovId
    {
        get => _sovNest.sovId;
        set => _sovNest.sovId = value;
    }

    public string SOVName
    {
        get => _sovNest.SOVName;
        set => _sovNest.SOVName = value;
    }

    public string? bidItemId
    {
        get => _sovNest.bidItemId;
        set => _sovNest.bidItemId = value;
    }

    public SOVStatus Status
    {
        get => _sovNest.Status;
        set => _sovNest.Status = value;
    }

    /// <summary>
    /// A stored flag with its own setter; nothing here links it to Status.
    /// </summary>
    public bool StatusChangable
    {
        get => _sovNest.StatusChangable;
        set => _sovNest.StatusChangable = value;
    }

    /// <summary>
    /// The setter replaces the whole history collection on the record, not single entries.
    /// </summary>
    public HistoryCollection<SOVStatus> StatusHistory
    {
        get => _sovNest.StatusHistory;
        set => _sovNest.StatusHistory = value;
    }

    /// <summary>
    /// Stored as a decimal on the record; the view-model does not compute it.
    /// </summary>
    public decimal PercentComplete
    {
        get => _sovNest.PercentComplete;
        set => _sovNest.PercentComplete = value;
    }

    /// <summary>
    /// Static, so it needs no view-model instance. It returns a plain sovNest record, which a
    /// caller can wrap with the second constructor.
    /// </summary>
    public static sovNest CreateCopy(INest nest)
        => sovNest.CreateCopy(nest);
}
