/*
 * Drawing document in a job's takeoff, synced in the JobTakeoff group by jobId. It holds the
 * revision fields, a takeoff status with its history, and attachments. Setters that feed derived
 * properties pass those names to Set as well, so parentId, SortMark and hold follow extraId,
 * number and takeoffStatus.
 */
using static Cards.Documents.SyncGroups;
using System;
using System.Collections.Generic;
using Calteto.Repository;
using System.Text.Json.Serialization;

using Calteto.Documents;

namespace Cards.Documents;
[SyncGroup(nameof(JobTakeoff), nameof(jobId))]
public partial class drawing :
    TDocument,
	IDrawing,
	ISortNumber,
    IHaveParent,
    IJobItem,
    IJobId,
    IHaveAttachments
{
    private HistoryCollection<TakeoffStatus> _statusHistory;

    /// <summary>
    /// Creates the status history, bound to takeoffStatus, and the attachments collection before
    /// any property is used.
    /// </summary>
    public drawing() : base()
    {
        _statusHistory = HistoryEX.NewHistory<TakeoffStatus>(this, nameof(takeoffStatus));
        _attachments = new ObservableDocumentCollection<Attachment>(this, nameof(Attachments));

    }

    TakeoffStatus _status;
    string hierarchyId = null;
    public string HierarchyId {
        get => hierarchyId;
        set => Set(ref hierarchyId, value);
    }

    public DateTime date { get => _date; set => Set(ref _date, value); }
    public string drawnBy {
        get => _drawnBy;
        set => Set(ref _drawnBy, value);
    }
    public string jobId {
        get => _jobId;
        set => Set(ref _jobId, value);
    }
    public string extraId {
        get => _extraId;
        // parentId reads this same field, so its name is passed to Set together with extraId.
        set => Set(ref _extraId, value, nameof(parentId), nameof(extraId));
    }

    public string number
    {
        get => _number;
        // SortMark returns number, so its name is passed to Set as well.
        set => Set(ref _number, value, nameof(SortMark), nameof(number));
    }

    public string revision {
        get => _rev;
        set => Set(ref _rev, value);
    }

    public string revision_name
    {
        get => revision_name1;
        set => Set(ref revision_name1, value);
    }

    public string title {
        get => title1;
        set => Set(ref title1, value);
    }

    public bool superseded {
        get => _superseded;
        set => Set(ref _superseded, value);
    }

    public string previousRevisionId {
        get => _previousRevisionId;
        set => Set(ref _previousRevisionId, value);
    }

    [JsonIgnore]
    public string revisionMark => superseded ? "Superseded" : string.Empty;

    [JsonIgnore]
    public string SortMark => number;


    DateTime _date;
    string _drawnBy;
    string _jobId;
    string _extraId;
    string _number;
    string _rev;
    double _sortNumber;
    DocumentSet<assembly> _assemblies;
    DocumentSet<IJobItem> _takeoff;

    public TakeoffStatus? takeoffStatus {
	    get => _status;
	    // A null value is stored as default(TakeoffStatus), and hold is named because it is
	    // derived from this value.
	    set => Set(ref _status, value.GetValueOrDefault(), nameof(hold), nameof(takeoffStatus));
    }

	public HistoryCollection<TakeoffStatus> takeoffStatusHistory { get => _statusHistory;
        set
        {
            HistoryCollection<TakeoffStatus> h = value ?? HistoryEX.NewHistory<TakeoffStatus>(this, nameof(takeoffStatus));
            Set(ref _statusHistory, h);
            h.SetParentDoc(this, nameof(takeoffStatusHistory), nameof(takeoffStatus));
        }
    }

    /// <summary>
    /// True only while the status is HOLD.
    /// </summary>
    public bool hold => takeoffStatus == TakeoffStatus.HOLD;
    public double sortNumber {
	    get => _sortNumber;
	    set => Set(ref _sortNumber, value);
    }

    /// <summary>
    /// The setter goes through extraId, so both names are handled by one Set call.
    /// </summary>
    public string parentId {
	    get => _extraId;
	    set => extraId = value;
    }
    string revision_name1;
    string title1;
    bool _superseded;

    string _previousRevisionId;

    /// <summary>
    /// The drawing is named in paths by its number.
    /// </summary>
    public string PathName => number;
    public ObservableDocumentCollection<Attachment> Attachments {
        get => _attachments;
        set => Set(ref _attachments, value);
    }
}


/// <summary>
/// History of nullable DrawingStatus values, with a parameterless constructor.
/// </summary>
public class DrawingStatusHistory : History<DrawingStatus?>
{
    public DrawingStatusHistory() : base() { }

}
