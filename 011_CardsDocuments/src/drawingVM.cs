/*
 * Presents a drawing document to the UI by forwarding its fields, and adds a takeoff set of job
 * items built by jobEX.TakeoffVMs. That set is created on first read, cached, and disposed before
 * the base view model in Dispose. hold, revisionMark, SortMark and PathName are read-only views of
 * the document.
 */
using System;
using Calteto.Repository;

namespace Cards.Documents {
    public class drawingVM : DocumentVM<drawing>, IDrawingVM {
        public drawingVM(drawing dwg, ILocator loc) : base(dwg, loc) {
        }
        /// <summary>
        /// Null until Takeoff is first read, so a drawing whose takeoff is never opened never
        /// builds the set.
        /// </summary>
        DocumentSet<IJobItem>? _takeoff;
        public DocumentSet<IJobItem> Takeoff => _takeoff ?? (_takeoff = jobEX.TakeoffVMs(doc, Locator));

        public DateTime date { get => doc.date; set => doc.date = value; }
        public string drawnBy { get => doc.drawnBy; set => doc.drawnBy = value; }
        public string extraId { get => doc.extraId; set => doc.extraId = value; }
        public bool hold => doc.hold;
        public string number { get => doc.number; set => doc.number = value; }
        public string revision { get => doc.revision; set => doc.revision = value; }
        public string revision_name { get => doc.revision_name; set => doc.revision_name = value; }
        public string title { get => doc.title; set => doc.title = value; }
        public bool superseded { get => doc.superseded; set => doc.superseded = value; }
        public string previousRevisionId { get => doc.previousRevisionId; set => doc.previousRevisionId = value; }
        public string revisionMark => doc.revisionMark;
        
        public ObservableDocumentCollection<Attachment> Attachments { get => doc.Attachments; set => doc.Attachments = value; }
        public TakeoffStatus? takeoffStatus { get => doc.takeoffStatus; set => doc.takeoffStatus = value; }
        public HistoryCollection<TakeoffStatus> takeoffStatusHistory => doc.takeoffStatusHistory;
        public string SortMark => doc.SortMark;
        public double sortNumber { get => doc.sortNumber; set => doc.sortNumber = value; }

        public string parentId { get => doc.parentId; set => doc.parentId = value; }
        public string PathName => doc.PathName;
        public string HierarchyId { get => doc.HierarchyId; set => doc.HierarchyId = value; }
        public string jobId { get => doc.jobId; set => doc.jobId = value; }

        /// <summary>
        /// The cached takeoff set is disposed before base.Dispose, and only if it was created.
        /// </summary>
        public override void Dispose() {
            _takeoff?.Dispose();
            base.Dispose();
        }
    }

}
