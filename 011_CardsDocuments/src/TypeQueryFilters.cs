/*
 * Fixed lists of document type names used as query filters for bid and job records. The shared
 * collections are read-only, and BidPriceHierarchyTypeFilters builds a new list on each call.
 */
using System.Collections.ObjectModel;

namespace Cards.Documents;

public static class TypeQueryFilters
{
	/// <summary>All bid row types — root + every child-tables entry.</summary>
	public static readonly ReadOnlyCollection<string> BidTypeFilters =
		new List<string>
		{
			"bid",
			"bidPrice",
			"bidGroup",
			"bidNest",
			"bidItemLink",
			"bidPart",
		}.AsReadOnly();

	public static IReadOnlyList<string> BidPriceHierarchyTypeFilters() =>
		[
			"bidPrice",
			"bidGroup",
			"bidNest",
			"bidItemLink",
			"bidLink",
			"bidPart",
			"bidDrawing",
			"bidAssembly",
			"bidAlternate",
		];

	/// <summary>
	/// Holds the same entries as BidPriceHierarchyTypeFilters, as one shared read-only instance.
	/// </summary>
	public static readonly ReadOnlyCollection<string> BidChildTypeFilters =
		new List<string>
		{
			"bidPrice",
			"bidGroup",
			"bidNest",
			"bidItemLink",
			"bidLink",
			"bidPart",
			"bidDrawing",
			"bidAssembly",
			"bidAlternate",
		}.AsReadOnly();

	/// <summary>
	/// Must stay declared after BidChildTypeFilters, because static fields initialize in textual
	/// order and it would otherwise read null. Distinct drops names that appear in both lists, such
	/// as bidPrice.
	/// </summary>
	public static readonly ReadOnlyCollection<string> BidDeleteTypeFilters =
		BidChildTypeFilters
			.Concat(["bid", "bidPin", "bidNote", "bidSOV", "bidGroupTemplate", "bidTemplate", "bidLineItem"])
			.Distinct(StringComparer.Ordinal)
			.ToList()
			.AsReadOnly();

	public static readonly ReadOnlyCollection<string> JobInfoTypeFiltes =
		new List<string>
		{
			"job",
			"jobExtra",
			"jobBilling",
			"jobChangeOrder",
		}.AsReadOnly();
}
