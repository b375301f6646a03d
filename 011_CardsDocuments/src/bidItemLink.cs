/*
 * A link document in the "Bids" sync group that records the bid and price it belongs to, a
 * needs-attention flag, and field and shop hour values for its child; every property raises change
 * notification through Set.
 */
using Cards.Documents;
using Cards.Services;
using Newtonsoft.Json;
using Calteto.Repository;

namespace Cards.Documents
{
    [SyncGroup("Bids", "bidId", true)]
    [CardsAuth(new[] { "Bids" })]
    public class bidItemLink : baseLink, IBidItemLink
    {
        private string _bidId;
        // Stored as given; nothing here derives them from the child, so whoever sets them keeps
        // them current.
        private decimal _childFieldHours;
        private decimal _childShopHours;
        private string _priceId;
        private bool _needsAttention;

        // Written by SetBidId and SetPriceId when FixIds walks a subtree.
        public string bidId
        {
            get { return _bidId; }
            set { this.Set(ref _bidId, value); }
        }

        public string priceId
        {
            get { return _priceId; }
            set { this.Set(ref _priceId, value); }
        }

        public bool NeedsAttention
        {
            get { return _needsAttention; }
            set { Set(ref _needsAttention, value); }
        }

        public decimal childFieldHours
        {
            get => _childFieldHours;
            set { this.Set(ref _childFieldHours, value); }
        }

        public decimal childShopHours
        {
            get => _childShopHours;
            set { this.Set(ref _childShopHours, value); }
        }
    }
}
