/*
 * Wraps the bid status enum for lists and type conversion. An item holds a nullable status and
 * converts implicitly in both directions.
 */
using Calteto.Tools;

namespace Cards.Documents
{
	public class BidStatusItem
		: EnumValue<BidStatus>
	{
		public BidStatusItem(BidStatus? value) : base(value)
		{
		}

		public static implicit operator BidStatus(BidStatusItem val)
		{
			// An item whose value is null converts to the default status, which is BIDDING.
			return val.Value ?? default;
		}
		public static implicit operator BidStatus?(BidStatusItem? val)
		{
			return val?.Value;
		}
		public static implicit operator BidStatusItem(BidStatus? val)
		{
			return new BidStatusItem(val);
		}
		public static implicit operator BidStatusItem(BidStatus val)
		{
			return new BidStatusItem(val);
		}
	}

	public class BidStatusList
		: EnumItemList<BidStatusItem, BidStatus>
	{
		public BidStatusList() { }
	}

	public class BidStatusConverter
		: System.ComponentModel.EnumConverter
	{
		public BidStatusConverter() : base(typeof(BidStatus))
		{
		}
	}
}
