/*
 * Presents a bid price to the UI by forwarding its flags and hours to the document, and builds a
 * set of child bid-item view models the first time they are read. One constructor wraps a given
 * document; the other is the one that ActivatorUtilitiesConstructor marks for dependency
 * injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

namespace Cards.Documents {
    public class bidPriceVM : basePriceVM<bidPrice>, IBidPriceVM {

        /// <summary>
        /// Stays null until children is first read, then is reused.
        /// </summary>
        private DocumentSet<IBidItemVM> _children;        public bidPriceVM(bidPrice doc, ILocator loc) : base(doc, loc) {

        }
        [ActivatorUtilitiesConstructor]
        public bidPriceVM(ILocator loc) : base(loc) {
        }

        public DocumentSet<IBidItemVM> children => _children ?? (_children = this.VMChildren());
        public bool NeedsAttention { get => doc.NeedsAttention; set => doc.NeedsAttention = value; }
        public bool IncludeInBase { get => doc.IncludeInBase; set => doc.IncludeInBase = value; }
        public bool IsBase { get => doc.IsBase; set => doc.IsBase = value; }
        /// <summary>
        /// Raises its own change notification after writing, unlike the plain forwarding setters.
        /// </summary>
        public bool BreakoutPrice { get => doc.BreakoutPrice; set { doc.BreakoutPrice = value; RaisePropertyChanged(); } }
        public string priceId => doc.priceId;

        public string bidId {
            get => doc.bidId;
            // parentId is raised because it reflects bidId.
            set {
                doc.bidId = value;
                RaisePropertyChanged(nameof(parentId));
            }
        }

        public decimal childFieldHours { get => doc.childFieldHours; set => doc.childFieldHours = value; }
        public decimal childShopHours { get => doc.childShopHours; set => doc.childShopHours = value; }
    }
}
