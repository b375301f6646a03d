/*
 * Carries the Id, number and altnumber fields and turns them into a bid.
 */
namespace Cards.Documents {
	public sealed class BidAltnumberClaim {
		public string Id { get; set; } = string.Empty;
		public string number { get; set; } = string.Empty;
		public string altnumber { get; set; } = string.Empty;
		/// <summary>
		/// Any null property is passed to the new bid as an empty string.
		/// </summary>
		public bid ToBid() => new bid() { Id = Id ?? string.Empty, number = number ?? string.Empty, altnumber = altnumber ?? string.Empty };
	}
}
