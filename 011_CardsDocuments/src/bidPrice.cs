/*
 * Holds one price of a bid, with flags for base pricing, breakout and attention plus totals of
 * child field and shop hours. Each setter goes through Set, so its property change is raised.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
	[CardsAuth("Bids")]
	[SyncGroup("Bids", "bidId", true)]
	[CardsAuth("Bids")]
	public class bidPrice
		: basePrice, IBidPrice
	{
		bool _isBase;
		public bool NeedsAttention { get => _needsAttention; set => Set(ref _needsAttention, value); }
		public bool IncludeInBase
		{
			get => _includeInBase;
			set => Set(ref _includeInBase, value);
		}
		public bool IsBase
		{
			get => _isBase;
			set => Set(ref _isBase, value);
		}

		bool _includeInBase;
		private bool _needsAttention;
		public bool BreakoutPrice { get => _breakoutPrice; set => Set(ref _breakoutPrice, value); }
		private bool _breakoutPrice;

		public string priceId => Id;

		DocumentSet<IBidItem> _children;

		/// <summary>
		/// parentId reads and writes bidId, and BidIdChanged also raises a change for parentId, so
		/// bindings on either name see a new bid id.
		/// </summary>
		public override string parentId { get => bidId; set => bidId = value; }
		string _bidId;

		public string bidId
		{
			get => _bidId; set
			{
				Set(ref _bidId, value, BidIdChanged);
			}
		}

		private void BidIdChanged(string? arg1, object? arg2)
		{
			RaisePropertyChanged(nameof(parentId));
		}

		public decimal childFieldHours { get => _childFieldHours; set => Set(ref _childFieldHours, value); }
		decimal _childFieldHours;
		public decimal childShopHours { get => _childShopHours; set => Set(ref _childShopHours, value); }
		decimal _childShopHours;
	}
}
