namespace Cards.Documents;

// Non-flag enum on purpose: multi-source project work is a "bid" (the existing
// barcode assignment path, billed under its base job with a billing_code) and
// anything else is a "task" (its own job number). Not a bit-flag value.
public enum AssignmentKind
{
	/// <summary>
	/// Not a bit-flag enum, so a value cannot be both Task and Bid.
	/// </summary>
	Task = 0,
	Bid = 1
}
