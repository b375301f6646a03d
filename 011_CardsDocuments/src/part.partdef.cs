/*
 * Defines the per-job material definition that takeoff parts point to. It records the mark it was
 * made for, notes, a total quantity recalculated through partEX, and a takeoff status with its
 * history. Its own quan is always 1, so its material figures are per piece. The history collection
 * is bound back to this document and its takeoffStatus property whenever it is assigned.
 */
using Calteto.Documents;
using Calteto.Repository;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("JobTakeoff", "jobId", true)]
public partial class partdef : material,
                  IPartDef
{
    private HistoryCollection<TakeoffStatus> _statusHistory;
    /// <summary>
    /// Starts the history bound to this def's takeoffStatus.
    /// </summary>
    public partdef() => _statusHistory = HistoryEX.NewHistory<TakeoffStatus>(this, "takeoffStatus");

 
    public string jobId { get => _jobId; set => Set(ref _jobId, value); }
    string _jobId;

    string _mark;
    public string mark { get => _mark; set => Set(ref _mark, value); }   // Mark on the take off this def was made for.
    

    string _notes;
    public string notes { get => _notes; set => Set(ref _notes, value); }
    public void RecalculateTotalQuantity(ILocator loc)
    {
        partEX.UpdateTotalQuantity(this, loc);     
    }

    [JsonIgnore]
    public override int quan => 1;

    int totalquan1;
    public int totalquan { get => totalquan1; set => Set(ref totalquan1, value); }

    TakeoffStatus? takeoffStatus1;

    public TakeoffStatus? takeoffStatus { get => takeoffStatus1; set => Set(ref takeoffStatus1, value); }

    public HistoryCollection<TakeoffStatus> takeoffStatusHistory
    {
        get => _statusHistory;        
        set
        {
            // A null assignment is replaced with a new empty history, so the collection is never
            // null. It is then rebound to this def and its status property.
            var hist = value ?? HistoryEX.NewHistory<TakeoffStatus>(this, "takeoffStatus");
            Set(ref _statusHistory, hist);
            hist.SetParentDoc(this, nameof(takeoffStatusHistory), nameof(takeoffStatus));
        }
    }

    public string SortMark => mark;

    double sortNumber1;
    public double sortNumber { get => sortNumber1; set => Set(ref sortNumber1, value); }

    string parentId1;

    public string parentId { get => parentId1; set => Set(ref parentId1, value); }

    [JsonIgnore]
    public string PathName => mark;

    /// <summary>
    /// Alias of parentId. Writes go through parentId's Set, so they raise a notification for
    /// parentId.
    /// </summary>
    [JsonIgnore]
    public string HierarchyId
    {
        get => parentId1;
        set => parentId = value;
    }

    protected void SetSquareFeet(decimal value)
    {
        // Zero or negative areas are stored as null rather than as a value.
        if (value <= 0.0m)
        {
            squarefeet = null;
            return;
        }

        // Positive areas are rounded with RoundTo(2), for example 3.14159 becomes 3.14.
        squarefeet = value.RoundTo(2);
    }




 
    /// <summary>
    /// Sets the field and then explicitly notifies manualWeight.
    /// </summary>
    internal void SetManualWeight(bool value)
    {
        manualWeight = value;
        RaisePropertyChanged(nameof(manualWeight));
    }
}
