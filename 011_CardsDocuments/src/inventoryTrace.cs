using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Tools;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Pure logic for the inventory traceability model:
/// cut genealogy, shared reports, heat matching, cut weights.
///
/// Every function here is static and side-effect free apart from the explicitly
/// named mutators.
/// </summary>
public static class InventoryTrace
{
    #region Reports -- sharing is by reference

    /// <summary>
    /// The report ids an item carries, dropping blanks and duplicates while
    /// preserving order. Null reads as no reports.
    /// </summary>
    public static List<string> ShareAttachmentIds(inventory source)
    {
        if (source?.mtrAttachmentIds == null)
        {
            return new List<string>();
        }
        return source.mtrAttachmentIds
            .Where(id => id.NotEmpty())
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Links a report to every given item by id, so the items share it
    /// rather than each holding its own copy.
    /// </summary>
    public static void LinkReport(string reportId, IEnumerable<inventory> items)
    {
        if (reportId.IsEmpty())
        {
            throw new ArgumentException("A material test report id is required.", nameof(reportId));
        }
        if (items == null)
        {
            return;
        }
        foreach (inventory item in items)
        {
            if (item == null)
            {
                continue;
            }
            var reports = item.mtrAttachmentIds ?? new List<string>();
            // Ordinal comparison means ids differing only in case are kept as separate reports.
            if (!reports.Contains(reportId, StringComparer.Ordinal))
            {
                // A new list is assigned instead of appending in place, so a list shared with
                // another item or with a caller is never changed underneath it, and the property
                // setter runs.
                item.mtrAttachmentIds = new List<string>(reports) { reportId };
            }
        }
    }

    /// <summary>
    /// Detaches a report from the given items. An empty id or null items does nothing, unlike
    /// LinkReport, which throws on an empty id.
    /// </summary>
    public static void UnlinkReport(string reportId, IEnumerable<inventory> items)
    {
        if (reportId.IsEmpty() || items == null)
        {
            return;
        }
        foreach (inventory item in items)
        {
            if (item?.mtrAttachmentIds == null)
            {
                continue;
            }
            if (item.mtrAttachmentIds.Contains(reportId, StringComparer.Ordinal))
            {
                // Removes every copy of the id, not just the first, and assigns a fresh list for
                // the same reason LinkReport does.
                item.mtrAttachmentIds = item.mtrAttachmentIds
                    .Where(id => !string.Equals(id, reportId, StringComparison.Ordinal))
                    .ToList();
            }
        }
    }

    /// <summary>
    /// Whether a report's heat claim is consistent with the piece it is on.
    /// A report with no heat claims every heat and always matches.
    /// </summary>
    public static bool HeatMatches(materialTestReport report, inventory piece)
    {
        if (report == null || piece == null)
        {
            return false;
        }
        // A blank heat on the report matches any piece, even one with no heat.
        if (report.heatnumber.IsEmpty())
        {
            return true;
        }
        // Both sides are trimmed and compared ignoring case, so " h-1 " matches "H-1". A null
        // piece heat reads as empty and fails against any non-blank report heat.
        return string.Equals(
            report.heatnumber.Trim(),
            (piece.heatnumber ?? string.Empty).Trim(),
            StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Cutting -- one piece parents many remnants

    /// <summary>
    /// Why a set of remnants may not be cut from a piece, or null when they
    /// fit. Total length (quantity times length) is the measure compared.
    /// </summary>
    public static string RemnantFitError(inventory parent, IEnumerable<remnant> remnants)
    {
        if (parent == null)
        {
            return "The piece to cut is missing.";
        }
        List<remnant> parts = (remnants ?? Enumerable.Empty<remnant>()).ToList();
        if (parts.Count == 0)
        {
            return "At least one remnant is required.";
        }
        if (parent.length <= 0 || parent.quan <= 0)
        {
            return "The piece has no length or quantity. Set them before cutting it.";
        }

        foreach (remnant part in parts)
        {
            if (part.quan <= 0 || part.length <= 0)
            {
                return "Each remnant needs a quantity and a length greater than zero.";
            }
            // Each remnant must fit the piece's single length. Fitting the total alone is not
            // enough, because a remnant cannot span two pieces.
            if (part.length > parent.length)
            {
                return $"A {Length.Format(part.length)} remnant is longer than the {Length.Format(parent.length)} piece it is cut from.";
            }
        }

        // Widened to long so quantity times length cannot overflow int. For example, 3 pieces of
        // 240 give 720 available, and 2 × 300 plus 1 × 100 asks for 700, which fits.
        long available = (long)parent.quan * parent.length;
        long requested = parts.Sum(r => (long)r.quan * r.length);
        if (requested > available)
        {
            // The totals are clamped to int.MaxValue only for display, because Length.Format takes
            // an int.
            return $"The remnants total {Length.Format((int)Math.Min(requested, int.MaxValue))} of stock, more than the {Length.Format((int)Math.Min(available, int.MaxValue))} in the piece.";
        }
        return null;
    }

    /// <summary>
    /// Weight of the given length and quantity cut from a stock piece, before
    /// any notches, copes or holes. Prorated from the stock's total weight
    /// when it has one, otherwise from its weight per foot.
    /// </summary>
    public static decimal RawPurchaseWeight(inventory stock, int lengthInches, int quantity)
    {
        if (stock == null || lengthInches <= 0 || quantity <= 0)
        {
            return 0m;
        }
        // Prorated by length. For example, 1000 lb over 2 pieces of 240 in is 1000/480 lb per
        // inch, so 120 in × 1 gives 250.00 lb.
        if (stock.weight > 0m && stock.length > 0 && stock.quan > 0)
        {
            // The division comes first, and decimal division is rounded to about 28 digits. The
            // result is rounded to cents afterwards by RoundPounds.
            decimal total = stock.weight / (stock.quan * stock.length) * lengthInches * quantity;
            return RoundPounds(total);
        }
        if (stock.weightPer <= 0m)
        {
            return 0m;
        }
        // The weight per foot is used only when the stock has no usable total weight, quantity and
        // length.
        decimal feet = Length.New(lengthInches).DecimalFeet;
        return RoundPounds(stock.weightPer * feet * quantity);
    }

    /// <summary>
    /// Weight booked for a part cut from a stock piece. The net weight after
    /// notches, copes and holes is not applied; this is the raw purchase weight.
    /// </summary>
    public static decimal BookedPartWeight(inventory stock, int lengthInches, int quantity, decimal netAfterNotchesCopesHoles)
    {
        // The net weight argument is accepted but not used. The result equals RawPurchaseWeight.
        return RawPurchaseWeight(stock, lengthInches, quantity);
    }

    /// <summary>
    /// Records a cut of a part from a remnant. It appends a CutStatus, adds to the part's cutQuan
    /// and copies the remnant's heat onto the part. It throws on a null part or remnant.
    /// </summary>
    public static CutStatus TracePart(part piece, inventory remnant, int quantity, int lengthInches, decimal netAfterNotchesCopesHoles = 0m)
    {
        if (piece == null)
        {
            throw new ArgumentNullException(nameof(piece));
        }
        if (remnant == null)
        {
            throw new ArgumentNullException(nameof(remnant));
        }

        // The weight is always the raw purchase weight of the remnant, whatever net value is
        // passed.
        decimal weight = BookedPartWeight(remnant, lengthInches, quantity, netAfterNotchesCopesHoles);
        var status = new CutStatus
        {
            remnantInventoryId = remnant.Id,
            poitemId = remnant.poitemId,
            MaterialId = remnant.Id,
            quan = quantity,
            cutQuan = quantity,
            length = lengthInches,
            rawWeight = weight
        };
        // The collection is created lazily with the part as its owner, so the first cut on a fresh
        // part still works.
        piece.CutStatus ??= new ObservableDocumentCollection<CutStatus>(piece, "CutStatus");
        piece.CutStatus.Add(status);
        piece.cutQuan += quantity;
        // A blank remnant heat leaves the part's existing heat in place rather than clearing it.
        if (remnant.heatnumber.NotEmpty())
        {
            piece.heatnumber = remnant.heatnumber;
        }
        return status;
    }

    #endregion

    #region Integrity checks

    /// <summary>
    /// Every way a PO's inventory tree disagrees with the model's invariants:
    /// the PO item and the root point at each other, the root is its own mainId
    /// and was not cut from another piece, and every other piece keeps the
    /// root's PO item and mainId, points at a known parent, and shares the
    /// root's heat and reports. An empty list means the tree is consistent.
    /// </summary>
    public static IReadOnlyList<string> HierarchyErrors(poitem po, inventory received, IEnumerable<inventory> family)
    {
        var errors = new List<string>();
        if (po == null)
        {
            errors.Add("Purchase order item is missing.");
        }
        if (received == null)
        {
            errors.Add("Received inventory is missing.");
            // No other check can run without the root, so this returns early. A missing PO only
            // adds its error and the checks go on.
            return errors;
        }
        if (po != null && received.poitemId != po.Id)
        {
            errors.Add("Received inventory does not point at the purchase order item.");
        }
        if (po != null && po.inventoryId != received.Id)
        {
            errors.Add("Purchase order item does not point at the received inventory.");
        }
        if (received.mainId != received.Id)
        {
            errors.Add("Received inventory mainId is not its own id.");
        }
        if (received.cutFromId.NotEmpty())
        {
            errors.Add("Received inventory should not have been cut from another piece.");
        }

        List<inventory> siblings = (family ?? Enumerable.Empty<inventory>()).Where(i => i != null).ToList();
        // Duplicate ids keep the first piece, so the ContainsKey check below needs no exception
        // handling.
        Dictionary<string, inventory> byId = siblings
            .GroupBy(i => i.Id)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        // The root is added to the lookup so that pieces cut directly from it resolve even when
        // the family omits it.
        if (!byId.ContainsKey(received.Id))
        {
            byId[received.Id] = received;
        }

        foreach (inventory item in siblings.Where(i => i.Id != received.Id))
        {
            if (item.poitemId != received.poitemId)
            {
                errors.Add($"Piece {item.Id} does not point at purchase order item {received.poitemId}.");
            }
            if (item.mainId != received.mainId)
            {
                errors.Add($"Piece {item.Id} does not keep mainId {received.mainId}.");
            }
            // Only the direct parent's presence is checked. Cycles and depth are not.
            if (item.cutFromId.IsEmpty() || !byId.ContainsKey(item.cutFromId))
            {
                errors.Add($"Piece {item.Id} does not point at a known parent piece.");
            }
            // This check is exact and case-sensitive, unlike HeatMatches, which trims and ignores
            // case.
            if (!string.Equals(item.heatnumber, received.heatnumber, StringComparison.Ordinal))
            {
                errors.Add($"Piece {item.Id} heat does not match the received heat.");
            }
            if (!SameReports(received, item))
            {
                errors.Add($"Piece {item.Id} does not share the received piece's material test reports.");
            }
        }
        return errors;
    }

    /// <summary>
    /// Order-insensitive set equality over the non-blank, de-duplicated ids. Two items that both
    /// have no reports compare equal.
    /// </summary>
    public static bool SameReports(inventory left, inventory right)
    {
        List<string> leftIds = ShareAttachmentIds(left);
        List<string> rightIds = ShareAttachmentIds(right);
        // This is safe because ShareAttachmentIds has already removed duplicates, so equal counts
        // plus containment means equal sets.
        return leftIds.Count == rightIds.Count
            && leftIds.All(id => rightIds.Contains(id, StringComparer.Ordinal));
    }

    /// <summary>The chain of parents above an item the caller has loaded, nearest first.</summary>
    public static IReadOnlyList<inventory> Ancestors(inventory item, IReadOnlyDictionary<string, inventory> byId)
    {
        var chain = new List<inventory>();
        if (item == null || byId == null)
        {
            return chain;
        }
        var seen = new HashSet<string>(StringComparer.Ordinal);
        string parentId = item.cutFromId;
        // The seen set stops the walk on a cycle. The walk also ends at the first parent id
        // missing from byId.
        while (parentId.NotEmpty() && seen.Add(parentId) && byId.TryGetValue(parentId, out inventory parent))
        {
            chain.Add(parent);
            parentId = parent.cutFromId;
        }
        return chain;
    }

    /// <summary>Direct remnants of an item among the caller's loaded pieces.</summary>
    public static IReadOnlyList<inventory> Remnants(inventory item, IEnumerable<inventory> family)
    {
        if (item == null || family == null)
        {
            return Array.Empty<inventory>();
        }
        return family.Where(i => i != null && i.cutFromId == item.Id).ToList();
    }

    #endregion

    /// <summary>
    /// Rounds to cents with midpoints away from zero, so 1.005 becomes 1.01 rather than banker's
    /// 1.00.
    /// </summary>
    private static decimal RoundPounds(decimal pounds) => Math.Round(pounds, 2, MidpointRounding.AwayFromZero);
}
