/*
 * Assembly document in a job's takeoff, synced within the JobTakeoff group by jobId. Each setter
 * goes through Set, and the status history collection is bound to takeoffStatus by NewHistory and
 * SetParentDoc. parentId and drawingId share one field, so the drawing is the assembly's parent.
 */
using static Cards.Documents.SyncGroups;
using System.Collections.Generic;
using Calteto.Repository;
using Cards.Tools;
using System.Text.Json.Serialization;

namespace Cards.Documents
{
    [SyncGroup(nameof(JobTakeoff), nameof(jobId))]
    public partial class assembly :
        TDocument,
        IAssembly,
        IJobId,
        ISortNumber,
        IJobItem,
        IHaveParent,
        IFob,
        IJustFob
    {
        private HistoryCollection<TakeoffStatus> _statusHistory;
        private ObservableDocumentCollection<ShippingTracker> _workOrderHistory;
        /// <summary>
        /// Creates the status history, bound to takeoffStatus, and the work order collection, so
        /// neither is null after construction.
        /// </summary>
        public assembly()
        {
            _statusHistory = HistoryEX.NewHistory<TakeoffStatus>(this, nameof(takeoffStatus));
            _workOrderHistory = new(this, "workorder");
        }
        string _drawingId;
        string hierarchyId = null;
        public string HierarchyId {
            get => hierarchyId;
            set => Set(ref hierarchyId, value);
        }
        public string drawingId {
            get => _drawingId;
            set => Set(ref _drawingId, value);
        }

        /// <summary>
        /// Reads and writes the same field as drawingId, so setting either one changes both.
        /// </summary>
        public string parentId {
            get => _drawingId;
            set => Set(ref _drawingId, value);
        }

        bool _fob;
        public bool fob {
            get => _fob;
            set => Set(ref _fob, value);
        }

        bool _superseded;
        public bool superseded
        {
            get => _superseded;
            set => Set(ref _superseded, value);

        }

        /// <summary>
        /// Derived from superseded and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public string revisionMark => superseded ? "Superseded" : string.Empty;

        string _jobId;
        public string jobId
        {
            get => _jobId;
            set => Set(ref _jobId, value);
        }

        [JsonIgnore]
        public string SortMark => mark;

        string _mark;
        public string mark
        {
            get => _mark;
            set => Set(ref _mark, value);
        }
        public string name
        {
            get => _name;
            set => Set(ref _name, value);
        }
        string _name;

        public string phase
        {
            get => _phase;
            set => Set(ref _phase, value);
        }
        string _phase;

        int _quan;
        public int quan
        {
            get => _quan;
            set => Set(ref _quan, value);
        }
        /// <summary>
        /// Writes the field directly and raises the quan notification on every call, whether or not
        /// q differs; internal, so it can only be used within this assembly.
        /// </summary>
        internal void SetQuan(int q)
        {
            _quan = q;
            RaisePropertyChanged(nameof(quan));
        }

        TakeoffStatus _status;
        /// <summary>
        /// Assigning null stores default(TakeoffStatus), so the getter never returns null.
        /// </summary>
        public TakeoffStatus? takeoffStatus
        {
            get => _status;
            set => Set(ref _status, value.GetValueOrDefault());
        }

        public HistoryCollection<TakeoffStatus> takeoffStatusHistory
        {
            get => _statusHistory;
            // A null value is replaced with a new history, and SetParentDoc binds whichever
            // history is assigned back to this document and takeoffStatus.
            set
            {
                HistoryCollection<TakeoffStatus> h = value ?? HistoryEX.NewHistory<TakeoffStatus>(this, nameof(takeoffStatus));
                Set(ref _statusHistory, h);
                h.SetParentDoc(this, nameof(takeoffStatusHistory), nameof(takeoffStatus));
            }
        }

        public ObservableDocumentCollection<ShippingTracker> WorkOrderHistory
        {
            get => _workOrderHistory;
            set => Set(ref _workOrderHistory, value);
        }

        double _sortNumber;
        public double sortNumber
        {
            get => _sortNumber;
            set => Set(ref _sortNumber, value);
        }

        /// <summary>
        /// The assembly is named in paths by its mark.
        /// </summary>
        public string PathName => mark;
        DocumentSet<part> _parts;
        DocumentSet<IJobItem> _takeoff;
    }

    /// <summary>
    /// History of nullable AssemblyStatus values, with a parameterless constructor.
    /// </summary>
    public class AssemblyStatusHistory : History<AssemblyStatus?>
    {
        public AssemblyStatusHistory() : base() { }
    }


}
