using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cards.Documents;
using DevExpress.XtraReports.UI;
using DorriRio.Bids;

namespace Cards.Reports.Core;

/// <summary>
/// Upgrades the packaged Summary layout for the bond projection. For each band
/// collection without a bond band, a copy of the last Profits/Taxes detail band is
/// inserted after it and bound to Bonds; deeper detail bands shift down one level.
/// </summary>
public static class BidSummaryBondLayout
{
    /// <summary>
    /// Summary data arrives either as a single BidSummaryData or as a sequence of BidPriceData.
    /// </summary>
    public static bool IsSummaryData(object? data) =>
        data is BidSummaryData || data is IEnumerable<BidPriceData>;

    /// <summary>
    /// Saves the live layout to XML, patches it, and reloads it only if the patched layout loads in
    /// a separate report; when nothing needs inserting, the report is left untouched.
    /// </summary>
    public static void Ensure(XtraReport report)
    {
        using var export = new MemoryStream();
        report.SaveLayoutToXml(export);
        export.Position = 0;

        var doc = XDocument.Load(export);
        if (!TryInsertBondBands(doc))
        {
            return;
        }

        using var rebuilt = new MemoryStream();
        doc.Save(rebuilt);
        var bytes = rebuilt.ToArray();

        // Validate against an independent report instance before touching the live
        // report. Loading a failed layout into the input report can leave it in a
        // partially initialized state, which would then leak into export even if the
        // caller catches the original exception.
        try
        {
            using var validation = new XtraReport();
            validation.LoadLayoutFromXml(new MemoryStream(bytes), false);
        }
        catch (Exception)
        {
            // If the upgraded layout does not load, keep the original.
            // Rendering still succeeds; only the bond projection is missing.
            return;
        }

        report.LoadLayoutFromXml(new MemoryStream(bytes), false);
    }

    private static bool TryInsertBondBands(XDocument doc)
    {
        var changed = false;
        // New Ref values start above the largest numeric Ref anywhere in the document; non-numeric
        // or missing Refs count as 0, so an empty layout starts at 1.
        var nextBandRef = (doc.Descendants().Select(e => e.Attribute("Ref")?.Value)
            .Select(v => int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : 0)
            .DefaultIfEmpty(0).Max()) + 1;
        // Seeded with every existing Name so that renamed copies never collide with a control
        // already in the layout.
        var bondNames = new HashSet<string>(doc.Descendants()
            .Select(e => e.Attribute("Name")?.Value)
            .Where(v => !string.IsNullOrEmpty(v))!);

        foreach (var bands in doc.Descendants().Where(e => e.Name.LocalName == "Bands").ToList())
        {
            var detail = bands.Elements().ToList().Where(IsDetailReport).ToList();
            // A collection that already has a Bonds band is skipped, which keeps the upgrade
            // idempotent across repeated loads.
            if (detail.Any(e => IsBondMember(e.Attribute("DataMember")?.Value)))
            {
                continue;
            }

            // Picks the deepest Profits/Taxes band and, among equal levels, the last in document
            // order; the Index comes from the detail-band list, not from all elements.
            var priced = detail
                .Select((e, i) => (Band: e, Index: i, Level: Level(e), DataMember: BondMember(e.Attribute("DataMember")?.Value)))
                .Where(x => x.DataMember != null)
                .OrderBy(x => x.Level)
                .ThenBy(x => x.Index)
                .LastOrDefault();
            if (priced.Band == null || priced.DataMember == null)
            {
                continue;
            }

            var bondLevel = priced.Level + 1;

            // Bands at or below the new level move down one before the copy is inserted, so the
            // bond band takes the level right after the priced band without sharing it. For
            // example, with priced at 1, a band at 2 becomes 3 and the bond band takes 2.
            foreach (var deeper in detail.Where(e => Level(e) >= bondLevel))
            {
                deeper.SetAttributeValue("Level", (Level(deeper) + 1).ToString(CultureInfo.InvariantCulture));
            }
            // A deep copy, so every nested control needs a new Ref and Name below.
            var bond = new XElement(priced.Band);
            bond.SetAttributeValue("DataMember", priced.DataMember);
            bond.SetAttributeValue("Level", bondLevel.ToString(CultureInfo.InvariantCulture));

            // Keep the derived band's identity unique.
            foreach (var element in bond.DescendantsAndSelf())
            {
                if (element.Attribute("Ref") is { } refAttr)
                {
                    refAttr.Value = (nextBandRef++).ToString(CultureInfo.InvariantCulture);
                }
                if (element.Attribute("Name") is { } nameAttr)
                {
                    var name = nameAttr.Value + "Bond";
                    // For example, "Detail1" becomes "Detail1Bond", then "Detail1Bond2", then
                    // "Detail1Bond22" until the name is unused.
                    while (!bondNames.Add(name))
                    {
                        name += "2";
                    }
                    nameAttr.Value = name;
                }
            }

            priced.Band.AddAfterSelf(bond);

            var index = 1;
            // The serializer names the children of a collection Item1..ItemN by position, so after
            // the insert every sibling is renumbered.
            foreach (var element in bands.Elements().ToList())
            {
                element.Name = element.Name.Namespace + ("Item" + index.ToString(CultureInfo.InvariantCulture));
                index++;
            }

            changed = true;
        }
        return changed;
    }

    private static bool IsDetailReport(XElement element) =>
        (element.Attribute("ControlType")?.Value ?? "").Contains("DetailReportBand", StringComparison.Ordinal);

    private static int Level(XElement element) =>
        int.TryParse(element.Attribute("Level")?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var level) ? level : 0;

    private static bool IsBondMember(string? member) =>
        member == "Bonds" || (member?.EndsWith(".Bonds", StringComparison.Ordinal) ?? false);

    /// <summary>
    /// Swaps only the final segment, so "Bid.Profits" becomes "Bid.Bonds" and "Taxes" becomes
    /// "Bonds"; any other member gives null.
    /// </summary>
    private static string? BondMember(string? member) =>
        member == "Profits" || (member?.EndsWith(".Profits", StringComparison.Ordinal) ?? false) ? string.Concat(member!.AsSpan(0, member.Length - "Profits".Length), "Bonds")
            : member == "Taxes" || (member?.EndsWith(".Taxes", StringComparison.Ordinal) ?? false) ? string.Concat(member!.AsSpan(0, member.Length - "Taxes".Length), "Bonds")
            : null;
}
