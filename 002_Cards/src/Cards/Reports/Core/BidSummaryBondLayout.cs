/*
 * Rewrites a report's saved XML layout to add Bonds detail bands. Any Bands collection that has a
 * detail report bound to Profits or Taxes, but none bound to Bonds, gets a copy of the deepest
 * such band bound to the matching Bonds member. Ensure serializes the report to XML and lets
 * TryInsertBondBands edit that document in place. It then test-loads the result into a throwaway
 * report before reloading it into the real one. New Ref numbers and suffixed Names keep each
 * copy's controls distinct from the rest of the layout.
 */
using System.Globalization;
using System.Xml.Linq;
using Cards.Documents;
using DevExpress.XtraReports.UI;

namespace Cards.Reports.Core;

internal static class BidSummaryBondLayout
{
	/// <summary>
	/// True for a BidSummaryData or any sequence of BidPriceData; a null argument matches neither
	/// pattern.
	/// </summary>
	public static bool IsSummaryData(object data) =>
		data is BidSummaryData || data is IEnumerable<BidPriceData>;

	// Adds a bond detail band next to the deepest Profits/Taxes detail band of the report layout.
	public static void Ensure(XtraReport report)
	{
		using var before = new MemoryStream();
		report.SaveLayoutToXml(before);
		before.Position = 0;
		var document = XDocument.Load(before);
		// When no Bands collection changed, the report is neither rewritten nor reloaded.
		if (!TryInsertBondBands(document)) return;

		// A layout that cannot be loaded leaves the original report intact.
		using var candidateOutput = new MemoryStream();
		document.Save(candidateOutput);
		var candidate = candidateOutput.ToArray();
		try
		{
			using var validator = new XtraReport();
			// Loading into a separate report first means an exception from a bad layout is caught
			// here instead of surfacing from the live report.
			validator.LoadLayoutFromXml(new MemoryStream(candidate), false);
		}
		catch (Exception)
		{
			return;
		}

		report.LoadLayoutFromXml(new MemoryStream(candidate), false);
	}

	private static bool TryInsertBondBands(XDocument doc)
	{
		var changed = false;
		// The next Ref is one above the highest numeric Ref in the layout; missing or non-numeric
		// values count as 0, so a layout with no Refs starts numbering at 1.
		var nextRef = doc.Descendants().Select(e => e.Attribute("Ref")?.Value)
			.Select(v => int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0)
			.DefaultIfEmpty(0).Max() + 1;
		// Every existing Name seeds the set, so renamed copies cannot collide with controls
		// anywhere in the layout, not only in this band.
		var names = new HashSet<string>(doc.Descendants().Select(e => e.Attribute("Name")?.Value)
			.Where(v => !string.IsNullOrEmpty(v))!);

		foreach (var bands in doc.Descendants().Where(e => e.Name.LocalName == "Bands").ToList())
		{
			var bandElements = bands.Elements().ToList();
			var detailBands = bandElements.Where(IsDetailReport).ToList();
			// A collection that already holds a Bonds detail band is skipped, so calling Ensure
			// again adds no second copy.
			if (detailBands.Any(e => IsBondMember(e.Attribute("DataMember")?.Value))) continue;
			// Picks the Profits/Taxes band with the highest Level and breaks ties by later
			// position; for example, Profits at level 1 index 0 and Taxes at level 1 index 2
			// selects Taxes.
			var deepest = detailBands
				.Select((element, index) => new { element, index, level = Level(element), DataMember = BondMember(element.Attribute("DataMember")?.Value) })
				.Where(x => x.DataMember is not null)
				.OrderBy(x => x.level).ThenBy(x => x.index).LastOrDefault();
			if (deepest?.element is null || deepest.DataMember is null) continue;
			// The new band sits one level below the chosen band, and bands at that level or deeper
			// move down by one. For example, levels 0,1,2 with level 1 chosen become 0,1,3, and
			// the copy takes level 2.
			var bondLevel = deepest.level + 1;

			// Shift deeper detail bands down one level to make room for the new band.
			foreach (var child in detailBands.Where(e => Level(e) >= bondLevel)) child.SetAttributeValue("Level", (Level(child) + 1).ToString(CultureInfo.InvariantCulture));
			// Deep copy of the chosen band with all its child controls, each of which gets a new
			// Ref and Name in the loop below.
			var clone = new XElement(deepest.element);
			clone.SetAttributeValue("DataMember", deepest.DataMember);
			clone.SetAttributeValue("Level", bondLevel.ToString(CultureInfo.InvariantCulture));
			foreach (var e in clone.DescendantsAndSelf())
			{
				var r = e.Attribute("Ref"); if (r is not null) r.Value = (nextRef++).ToString(CultureInfo.InvariantCulture);
				var n = e.Attribute("Name");
				if (n is null) continue;
				// For example, Detail1 becomes Detail1Bond, or Detail1Bond2 if that name is taken,
				// then Detail1Bond22, and so on.
				var name = n.Value + "Bond";
				// Keep every control name unique.
				while (!names.Add(name)) name += "2";
				n.Value = name;
			}
			deepest.element.AddAfterSelf(clone);

			// Renumber the band items in document order.
			var itemNumber = 1;
			// Element names of the form ItemN encode position, so after the insert every child is
			// renamed Item1, Item2, … in its current order, keeping its XML namespace.
			foreach (var child in bands.Elements().ToList()) { child.Name = child.Name.Namespace + $"Item{itemNumber}"; itemNumber++; }
			changed = true;
		}

		return changed;
	}

	private static bool IsDetailReport(XElement element) =>
		(element.Attribute("ControlType")?.Value ?? "").Contains("DetailReportBand", StringComparison.Ordinal);

	/// <summary>
	/// A missing or non-integer Level counts as 0, the top detail level.
	/// </summary>
	private static int Level(XElement element) =>
		int.TryParse(element.Attribute("Level")?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

	private static bool IsBondMember(string? member) =>
		member == "Bonds" || member?.EndsWith(".Bonds", StringComparison.Ordinal) == true;

	/// <summary>
	/// Maps a member path ending in Profits or Taxes to the same path ending in Bonds, for example
	/// A.Taxes to A.Bonds; any other value, including null, yields null.
	/// </summary>
	private static string? BondMember(string? member)
	{
		if (member == "Profits" || member?.EndsWith(".Profits", StringComparison.Ordinal) == true)
			return string.Concat(member.AsSpan(0, member.Length - "Profits".Length), "Bonds");
		if (member == "Taxes" || member?.EndsWith(".Taxes", StringComparison.Ordinal) == true)
			return string.Concat(member.AsSpan(0, member.Length - "Taxes".Length), "Bonds");
		return null;
	}
}
