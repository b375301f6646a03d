/*
 * Holds one part of a bid: its bid and price links, an attention flag, child field and shop hours,
 * and a weight basis. When quanPer changes, the base class recalculates the quantity. After
 * deserialization, a manual-weight part that has no weight basis gets one from
 * BidPartWeight.InputKey.
 */
using System;




using System.Threading.Tasks;



namespace Cards.Documents {
	[CardsAuth("Bids")]
	[SyncGroup("Bids","bidId")]
	[CardsAuth("Bids")]
	public class bidPart : basePart, IBidPart, IManualWeightBasis {

		private String _bidId;
		private decimal _childFieldHours;
		private decimal _childShopHours;
		private String _priceId;
		private bool _needsAttention;

		public String bidId {
			get { return _bidId; }
			set { Set(ref _bidId, value, nameof(bidId)); }
		}
		public String priceId {
			get { return _priceId; }
			set { Set(ref _priceId, value, nameof(priceId)); }
		}
		public bool NeedsAttention {
			get { return _needsAttention; }
			set { Set(ref _needsAttention, value, nameof(NeedsAttention)); }
		}
		protected override async Task OnquanPerChangedAsync() {
			await base.RecalculateQuan();
		}

		public decimal childFieldHours {
			get { return _childFieldHours; }
			set { Set(ref _childFieldHours, value, nameof(childFieldHours)); }
		}
		public decimal childShopHours {
			get { return _childShopHours; }
			set { Set(ref _childShopHours, value, nameof(childShopHours)); }
		}

		private string _weightBasis;
		public string weightBasis {
			get { return _weightBasis; }
			set { Set(ref _weightBasis, value, nameof(weightBasis)); }
		}

		protected override void InternalOnDeserialized() {
			base.InternalOnDeserialized();
			// A manual-weight part with no stored basis gets one derived from the part, and the
			// field is written directly, bypassing Set and whatever Set does on change.
			if (manualWeight && string.IsNullOrEmpty(_weightBasis))
				_weightBasis = BidPartWeight.InputKey(this);
		}
	}
}
