/*
 * Presents an assembly document to the UI and keeps its parts consistent with it. The base class
 * looks up per-property actions through the two overrides: a change to quan rescales every part's
 * quantity, a change to mark renames the parts that carried the old mark, and a change to jobId is
 * copied onto every part. The parts set is built on first use, cached, and disposed with the view
 * model. The weight figures are summed from the parts on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents {
    public class assemblyVM : DocumentVM<assembly>, IAssemblyVM {
        public assemblyVM(assembly asm, ILocator loc) : base(asm, loc) {
            

        }
        /// <summary>
        /// Because parentId wraps drawingId and hold is derived from takeoffStatus, changes to
        /// those fields re-raise the derived names.
        /// </summary>
        protected override Action<ILocator> PropertyChangedAction(string property) {
            switch (property) {
            case "jobId":
                return OnJobIdChanged;
            case "mark":
                return OnmarkChanged;
            case "drawingId":
                return (ILocator _) => RaisePropertyChanged(nameof(parentId));
            case "takeoffStatus":
                return (ILocator _) => RaisePropertyChanged(nameof(hold));
            default:
                return base.PropertyChangedAction(property);
            }
        }
        /// <summary>
        /// Only mark and quan have changing actions. Every other property gets null rather than a
        /// base lookup.
        /// </summary>
        protected override Action<ILocator, object?>? PropertyChangingAction(string property, object? newvalue) {
            switch (property) {
            case "mark":
                return OnmarkChanging;
            case "quan":
                return DoQuanChanging;
            default:
                return null;
            }
        }
        /// <summary>
        /// Scales each part by new quantity divided by old quantity; for example, going from 2 to 6
        /// gives a factor of 3. An old quantity of 0 returns early because there is no ratio, and a
        /// factor of exactly 1 changes nothing. newvalue must be a boxed int, or the unboxing
        /// throws.
        /// </summary>
        internal void DoQuanChanging(ILocator loc, object? newvalue) {
            //adjust partschanged
            var x = (decimal)(int)newvalue!;
            var y = (decimal)doc.quan;
            if (y == 0M) {
                return;
            }
            // Works on its own parts set, which is disposed at the end of the using block, rather
            // than on the cached _parts.
            using (var parts = doc.Parts(loc)) {
                foreach (var p in parts) {
                    var f = x / y;
                    if (f != 1.0M) {
                        p.ChangeQuan(f);
                    }
                }
            }
        }

        DocumentSet<partVM>? _parts;
        /// <summary>
        /// Holds the mark as it was before a change. OnmarkChanging writes it and OnmarkChanged
        /// reads it.
        /// </summary>
        string? oldmark;

        public DocumentSet<partVM> parts => _parts ?? (_parts = AssemblyEX.Parts(this, Locator));
        public DocumentSet<partVM> Takeoff => parts;
        /// <summary>
        /// Excludes parts that are loose for either galvanizing or shipping.
        /// </summary>
        public decimal galvweight => parts.Where(p => !(p.galvLoose || p.shipLoose))
            .Sum(p => p.weight);
        public string mark {
            get => doc.mark;
            set => doc.mark = value;
        }
        /// <summary>
        /// A null takeoffStatus is compared as the default TakeoffStatus value.
        /// </summary>
        public bool hold => doc.takeoffStatus.GetValueOrDefault() == TakeoffStatus.HOLD;

        public IEnumerable<partVM> shiploose => parts.Where(p => p.shipLoose);

        private void OnmarkChanging(ILocator loc, object? newvalue) {
            oldmark = doc.mark;
        }
        /// <summary>
        /// Disposes the parts set only if it was ever built.
        /// </summary>
        public override void Dispose() {
            _parts?.Dispose();
        }
        protected void OnJobIdChanged(ILocator loc) {
            parts.PostNow(p => p.jobId = doc.jobId);
        }
        private void OnmarkChanged(ILocator loc) {
            // Renaming happens only when both the old and the new mark are non-blank; for example,
            // changing A1 to A2 renames every part marked A1, and clearing the mark renames
            // nothing.
            if (!string.IsNullOrWhiteSpace(oldmark) &&
                !string.IsNullOrWhiteSpace(doc.mark)) {
                parts.Where(p => p.mark == oldmark).PostNow(p => p.RenameMark(doc.mark));
                RaisePropertyChanged(nameof(SortMark));
            }
        }
        /// <summary>
        /// Excludes only the parts flagged as ship loose.
        /// </summary>
        public decimal shipweight => parts.Where(p => !p.shipLoose)
            .Sum(p => p.weight);
        public decimal weight => parts.Sum(p => p.weight);
        public IEnumerable<partVM> workloose => parts.Where(p => p.shipLoose || p.galvLoose);
        public string parentId {
            get => doc.drawingId;
            set => doc.drawingId = value;
        }

        // Implementation from IAssembly
        public int quan {
            get => doc.quan; set => doc.quan = value;
        }
        public string name {
            get => doc.name; set => doc.name = value;
        }
        public string jobId {
            get => doc.jobId; set => doc.jobId = value;
        }
        public string drawingId {
            get => doc.drawingId; set => doc.drawingId = value;
        }
        public bool fob {
            get => doc.fob; set => doc.fob = value;
        }
        public bool superseded {
            get => doc.superseded; set => doc.superseded = value;
        }
        public string revisionMark => doc.revisionMark;
        public string phase {
            get => doc.phase; set => doc.phase = value;
        }
        public ObservableDocumentCollection<ShippingTracker> WorkOrderHistory {
            get => doc.WorkOrderHistory; set => doc.WorkOrderHistory = value;
        }
        public TakeoffStatus? takeoffStatus {
            get => doc.takeoffStatus; set => doc.takeoffStatus = value;
        }
        public HistoryCollection<TakeoffStatus> takeoffStatusHistory => doc.takeoffStatusHistory;
        public string SortMark => doc.SortMark;
        public double sortNumber {
            get => doc.sortNumber; set => doc.sortNumber = value;
        }

        public string PathName => doc.PathName;
        public string HierarchyId { get => doc.HierarchyId; set => doc.HierarchyId = value; }

        // Implementation from IDocument
        public string docType => doc.docType;
        public bool IsDeserializing => doc.IsDeserializing;
        public IEnumerable<string> Repositories => doc.Repositories;

        /// <summary>
        /// weight is computed from the parts and does not raise a notification by itself, so
        /// callers use this after part weights change.
        /// </summary>
        public void UpdateWeight() {
            RaisePropertyChanged("weight");
        }
    }
}
