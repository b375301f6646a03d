/*
 * Holds one audit finding as a category, message and optional path, plus options giving an
 * expected tax rate and a lookup note.
 */
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// One thing wrong with a bid or price.
/// </summary>
public sealed class BidAuditIssue {
	public BidAuditIssue(string category, string message, string? path = null) {
		Category = category;
		Message = message;
		Path = path;
	}

	public string Category { get; }
	public string Message { get; }
	public string? Path { get; }

	/// <summary>
	/// The path is left out of the text whenever IsEmpty reports it empty.
	/// </summary>
	public override string ToString() =>
		Path.IsEmpty() ? $"{Category}: {Message}" : $"{Category}: {Path} — {Message}";
}

public sealed class BidAuditOptions {
	public decimal? ExpectedTaxRate { get; init; }

	public string? TaxLookupNote { get; init; }
}
