/*
 * Presents a schedule-of-values link to the UI by forwarding each of its fields to the document.
 * SOVs does not look anything up: it returns DocumentSet<ISOVVM>.Empty(). One constructor wraps a
 * given document, and the other is marked for dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents {
    public class sovLinkVM : baseLinkVM<sovLink>, ISOVLinkVM {
        public sovLinkVM(sovLink doc, ILocator loc) : base(doc, loc) { }
        [ActivatorUtilitiesConstructor]
        public sovLinkVM(ILocator loc) : base(loc) {
        }

        public string SOVName {
            get => doc.SOVName;
            set => doc.SOVName = value;
        }

        public string bidItemId {
            get => doc.bidItemId;
            set => doc.bidItemId = value;
        }

        public string jobId {
            get => doc.jobId;
            set => doc.jobId = value;
        }

        public string sovId {
            get => doc.sovId;
            set => doc.sovId = value;
        }

        public SOVStatus Status {
            get => doc.Status;
            set => doc.Status = value;
        }

        public bool StatusChangable {
            get => doc.StatusChangable;
            set => doc.StatusChangable = value;
        }
        /// <summary>
        /// The setter replaces the whole history collection on the document instead of adding
        /// entries to it.
        /// </summary>
        public HistoryCollection<SOVStatus> StatusHistory {
            get => doc.StatusHistory;
            set => doc.StatusHistory = value;
        }
        public decimal PercentComplete {
            get => doc.PercentComplete;
            set => doc.PercentComplete = value;
        }
        /// <summary>
        /// Each read calls DocumentSet&lt;ISOVVM&gt;.Empty() and returns that result.
        /// </summary>
        public IDocumentSet<ISOVVM> SOVs => DocumentSet<ISOVVM>.Empty();
    }
}
