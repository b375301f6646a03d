/*
 * Holds a parsed job and price number pair, and a backfill plan made of an action, numbers and a
 * reason.
 */
using System;




namespace Cards.Documents {
	public readonly record struct ParsedJobLink (string JobNumber, string JobPriceNumber);

	public sealed record BidJobBackfillPlan (BidJobBackfillAction Action, string JobNumber, string JobPriceNumber, string Reason) {
		/// <summary>
		/// Leave and Review plans carry null numbers and fill in only the reason.
		/// </summary>
		public static BidJobBackfillPlan Leave(string reason) => new BidJobBackfillPlan(BidJobBackfillAction.Leave, null, null, reason);
		public static BidJobBackfillPlan Review(string reason) => new BidJobBackfillPlan(BidJobBackfillAction.Review, null, null, reason);
	}
}
