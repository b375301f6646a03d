/*
 * Extends the calculated nest with bid and price identifiers, an attention flag and child field
 * and shop hour totals, each kept in a private backing field and written through Set.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents
{
    [SyncGroup("Bids", "bidId", true)]
    [CardsAuth("Bids")]
    public class bidNest : calcNest, IBidNest
    {
        string _priceId;
        string _bidId;
        public string bidId { get => _bidId; set { Set(ref _bidId, value); } }
        public string priceId { get => _priceId; set { Set(ref _priceId, value); } }
        bool _needsAttention;
        public bool NeedsAttention { get => _needsAttention; set { Set(ref _needsAttention, value); } }

        #region overcommit
        /// <summary>
        /// These totals are only stored here; nothing in this class computes them, so whoever fills
        /// the bid must assign them.
        /// </summary>
        decimal _childFieldHours;
        decimal _childShopHours;
        public decimal childFieldHours { get => _childFieldHours; set { Set(ref _childFieldHours, value); } }
        public decimal childShopHours { get => _childShopHours; set { Set(ref _childShopHours, value); } }

        #endregion
    }
}
