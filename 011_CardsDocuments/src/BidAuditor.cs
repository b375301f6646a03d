/*
 * Runs a fixed series of checks over a bid and its prices, groups and parts, and turns the
 * findings into a text report. The locator-based Audit overload loads the three item lists once
 * and passes them to the list-based overload. That overload runs each check in a set order, and
 * every check appends to one shared issue list. FormatReport then groups that list by category.
 * Label gives each issue a readable path, using the locator path when one is available.
 */
using System.Text;

using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Checks a bid against the common quality-control checklist and reports every problem
/// found. Checks only: it never changes the bid, so it is safe to call on whatever
/// changes are pending in the editor.
/// </summary>
public static class BidAuditor
{
    /// <summary>Material types priced automatically (taxes, profit, detailing), excluded from cost checks.</summary>
    private static readonly HashSet<string> AutoPricedTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Tax", "Profit", "Adjustment", "Detailing", "Manual Detailing"
    };

    /// <summary>Runs every check against the bid using its locator to initialize the item tree.</summary>
    /// <param name="bid">The bid to audit.</param>
    /// <param name="loc">The locator used to initialize prices, groups and parts.</param>
    /// <param name="options">Optional environment-specific settings (e.g. tax-table lookups).</param>
    /// <returns>Every problem found, in checklist order.</returns>
    public static IReadOnlyList<BidAuditIssue> Audit(IBid bid, ILocator loc, BidAuditOptions? options = null)
    {
        // Null arguments throw here, before any item lists are loaded through the locator.
        ArgumentNullException.ThrowIfNull(bid);
        ArgumentNullException.ThrowIfNull(loc);

        // ToList snapshots each sequence once, so every check works over the same fixed set of
        // items.
        List<bidPrice> prices = bidEX.Prices(bid, loc).ToList();
        List<bidGroup> groups = bidEX.AllGroups(bid, loc).ToList();
        List<bidPart> parts = bidEX.AllParts(bid, loc).ToList();

        // The locator is passed on so that later checks can put locator paths into their issues.
        return Audit(bid, prices, groups, parts, loc, options);
    }

    /// <summary>Runs every check against an already-initialized list of prices, groups and parts.</summary>
    /// <param name="bid">The bid to audit.</param>
    /// <param name="prices">The bid's prices.</param>
    /// <param name="groups">Every group in the bid tree.</param>
    /// <param name="parts">Every part in the bid tree.</param>
    /// <param name="loc">An optional locator, used to write readable paths into each issue.</param>
    /// <param name="options">Optional environment-specific settings (e.g. tax-table lookups).</param>
    /// <returns>Every problem found, in checklist order.</returns>
    public static IReadOnlyList<BidAuditIssue> Audit(IBid bid, IReadOnlyList<bidPrice> prices, IReadOnlyList<bidGroup> groups, IReadOnlyList<bidPart> parts, ILocator? loc = null, BidAuditOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(bid);
        ArgumentNullException.ThrowIfNull(prices);
        ArgumentNullException.ThrowIfNull(groups);
        ArgumentNullException.ThrowIfNull(parts);
        // A null options object becomes a default instance, so CheckSalesTax can read its settings
        // without null checks.
        options ??= new BidAuditOptions();

        // Every check appends to this one list, so the order of issues follows the order of the
        // calls below.
        List<BidAuditIssue> issues = [];

        // The order of these calls sets the order of sections in FormatReport, because grouping
        // keeps each category where it first appears.
        CheckCustomer(bid, issues);
        CheckPrices(prices, issues);
        CheckEmptyRates(bid, prices, issues);
        CheckRatesMatch(bid, prices, issues);
        CheckSalesTax(bid, prices, options, issues);
        CheckZeroCost(parts, loc, issues);
        CheckFob(bid, prices, groups, parts, loc, issues);
        CheckNeedsAttention(bid, prices, groups, parts, loc, issues);
        CheckHierarchy(bid, prices, groups, parts, loc, issues);
        CheckOrphans(groups, parts, loc, issues);
        CheckPartTypes(parts, loc, issues);

        return issues;
    }

    /// <summary>Formats issues into a plain-text report, grouped by category.</summary>
    /// <param name="bid">The audited bid (its number labels the report).</param>
    /// <param name="issues">The issues returned from <see cref="Audit(IBid, ILocator, BidAuditOptions)"/>.</param>
    /// <returns>A human-readable report.</returns>
    public static string FormatReport(IBid bid, IReadOnlyList<BidAuditIssue> issues)
    {
        // Falls back to a generic subject when the bid has no number, e.g. "Audit of the current
        // bid found no problems."
        string subject = bid.number.IsEmpty() ? "the current bid" : $"bid {bid.number}";
        StringBuilder sb = new();

        if (issues.Count == 0)
        {
            sb.AppendLine($"Audit of {subject} found no problems.");
            return sb.ToString();
        }

        sb.AppendLine($"Audit of {subject} found {issues.Count} problem(s):");
        sb.AppendLine();

        // LINQ GroupBy keeps groups in first-appearance order and keeps items in their original
        // order within each group.
        foreach (var group in issues.GroupBy(i => i.Category))
        {
            sb.AppendLine(group.Key);
            foreach (BidAuditIssue issue in group)
            {
                // Bid-wide issues such as a missing customer carry no path and print without the
                // "path:" prefix.
                if (issue.Path.IsEmpty())
                    sb.AppendLine($"  • {issue.Message}");
                else
                    sb.AppendLine($"  • {issue.Path}: {issue.Message}");
            }
            // A blank line separates one category section from the next.
            sb.AppendLine();
        }

        return sb.ToString();
    }

    #region Checks

    private static void CheckCustomer(IBid bid, List<BidAuditIssue> issues)
    {
        // Only an empty customer Id is reported; the issue has no path because it applies to the
        // whole bid.
        if (bid.customer.Id.IsEmpty())
            issues.Add(new BidAuditIssue("Customer", "Bid has no customer."));
    }

    private static void CheckPrices(IReadOnlyList<bidPrice> prices, List<BidAuditIssue> issues)
    {
        // Returns early on an empty list, so the missing-base check below does not add a second
        // issue about the same cause.
        if (prices.Count == 0)
        {
            issues.Add(new BidAuditIssue("Prices", "Bid has no prices."));
            return;
        }

        // A single price flagged as base or include-in-base is enough to pass this check.
        bool hasBase = prices.Any(p => p.IsBase || p.IncludeInBase);
        if (!hasBase)
            issues.Add(new BidAuditIssue("Prices", "Bid has no base or include-in-base price."));
    }

    private static void CheckEmptyRates(IBid bid, IReadOnlyList<bidPrice> prices, List<BidAuditIssue> issues)
    {
        // A null locator is passed, so the bid is labelled "Bid {number}" or "Bid" rather than
        // given a locator path.
        ReportEmptyRates(bid, Label(bid, null), issues);

        foreach (bidPrice price in prices)
        {
            ReportEmptyRates(price, Label(price, null), issues);
        }
    }

    /// <summary>
    /// Only the shop and field base rates are tested, and each item gets at most one issue. For
    /// example, shop 0 and field 85 give "Rate(s) are empty: shop."
    /// </summary>
    private static void ReportEmptyRates(IBidRates rates, string path, List<BidAuditIssue> issues)
    {
        List<string> empty = [];
        if (rates.shopRate == 0) empty.Add("shop");
        if (rates.fieldRate == 0) empty.Add("field");

        if (empty.Count == 0)
            return;

        issues.Add(new BidAuditIssue("Empty rates", $"Rate(s) are empty: {string.Join(", ", empty)}.", path));
    }

    private static void CheckRatesMatch(IBid bid, IReadOnlyList<bidPrice> prices, List<BidAuditIssue> issues)
    {
        foreach (bidPrice price in prices)
        {
            // Prices whose rate set compares equal to the bid's rate set are skipped without
            // building a description.
            if (BidRatesEX.Rates(bid) == BidRatesEX.Rates(price))
                continue;

            List<string> differences = DescribeRateDifferences(bid, price);
            // When the rate sets differ but none of the thirteen fields compared below differ, no
            // issue is added.
            if (differences.Count == 0)
                continue;

            // The suffix only labels the message; prices with custom rates enabled are still
            // reported.
            string mode = price.useDifferentRates ? " (custom rates enabled)" : string.Empty;
            issues.Add(new BidAuditIssue("Bid rates", $"Rates do not match the bid{mode}: {string.Join("; ", differences)}.", Label(price, null)));
        }
    }

    /// <summary>
    /// Fields are compared in a fixed order, with percentages and money formatted differently. For
    /// example, a tax of 0.0825 against 0.07 reads "tax 8.25% vs 7.00%" under an en-US culture.
    /// </summary>
    private static List<string> DescribeRateDifferences(IBidRates expected, IBidRates actual)
    {
        List<string> diffs = [];
        Add(diffs, "shop", expected.shopRate, actual.shopRate);
        Add(diffs, "shop OT", expected.shopOTRate, actual.shopOTRate);
        Add(diffs, "shop DT", expected.shopDTRate, actual.shopDTRate);
        Add(diffs, "field", expected.fieldRate, actual.fieldRate);
        Add(diffs, "field OT", expected.fieldOTRate, actual.fieldOTRate);
        Add(diffs, "field DT", expected.fieldDTRate, actual.fieldDTRate);
        Add(diffs, "field Night", expected.fieldNightRate, actual.fieldNightRate);
        Add(diffs, "tax", expected.taxRate, actual.taxRate, percent: true);
        Add(diffs, "profit", expected.profitPercent, actual.profitPercent, percent: true);
        Add(diffs, "detailing %", expected.detailingPercent, actual.detailingPercent, percent: true);
        Add(diffs, "bond", expected.bondPercent, actual.bondPercent, percent: true);
        Add(diffs, "detailing rate", expected.detailingRate, actual.detailingRate);
        Add(diffs, "galvanize", expected.galvRate, actual.galvRate);

        return diffs;
    }

    /// <summary>
    /// Uses exact decimal equality, unlike the tolerance used for the tax check.
    /// </summary>
    private static void Add(List<string> diffs, string name, decimal expected, decimal actual, bool percent = false)
    {
        if (expected == actual)
            return;

        diffs.Add(percent ? $"{name} {expected:P2} vs {actual:P2}" : $"{name} {expected:C} vs {actual:C}");
    }

    private static void CheckSalesTax(IBid bid, IReadOnlyList<bidPrice> prices, BidAuditOptions options, List<BidAuditIssue> issues)
    {
        // On a resale bid, any nonzero tax on the bid or on a price is reported. The return then
        // skips the lookup note and the expected-rate comparison.
        if (bid.resale)
        {
            if (bid.taxRate != 0)
                issues.Add(new BidAuditIssue("Sales tax", "Resale bid should have a 0% tax rate."));

            foreach (bidPrice price in prices.Where(p => p.taxRate != 0))
            {
                issues.Add(new BidAuditIssue("Sales tax", "Resale price should have a 0% tax rate.", Label(price, null)));
            }

            return;
        }

        // A non-empty lookup note from the options becomes its own bid-wide issue, whatever the
        // rates are.
        if (!options.TaxLookupNote.IsEmpty())
            issues.Add(new BidAuditIssue("Sales tax", options.TaxLookupNote));

        // With an expected rate, the bid and every price are compared within tolerance. Without
        // one, only a zero bid rate is reported and prices go unchecked.
        if (options.ExpectedTaxRate is decimal expected)
        {
            if (!TaxRatesEqual(bid.taxRate, expected))
                issues.Add(new BidAuditIssue("Sales tax", $"Bid tax rate is {bid.taxRate:P2}; expected {expected:P2} for the bid address."));

            foreach (bidPrice price in prices)
            {
                if (TaxRatesEqual(price.taxRate, expected))
                    continue;

                issues.Add(new BidAuditIssue("Sales tax", $"Tax rate is {price.taxRate:P2}; expected {expected:P2} for the bid address.", Label(price, null)));
            }
        }
        else if (bid.taxRate == 0)
        {
            issues.Add(new BidAuditIssue("Sales tax", "Sales tax rate is empty."));
        }
    }

    /// <summary>
    /// Rates are fractions, so 0.0001 is one hundredth of a percentage point. For example, 0.0825
    /// and 0.08255 differ by 0.00005 and count as equal.
    /// </summary>
    private const decimal TaxTolerance = 0.0001M;

    private static bool TaxRatesEqual(decimal a, decimal b)
    {
        return Math.Abs(a - b) <= TaxTolerance;
    }

    private static void CheckZeroCost(IReadOnlyList<bidPart> parts, ILocator? loc, List<BidAuditIssue> issues)
    {
        foreach (bidPart part in parts)
        {
            // Inactive parts and zero-quantity parts are never reported as zero cost.
            if (!part.IsActive || part.quan == 0)
                continue;

            // Parts of an auto-priced type are exempt, matched without regard to case. Any other
            // part with a total cost of zero is reported.
            if (IsAutoPriced(part) || part.totalcost != 0)
                continue;

            issues.Add(new BidAuditIssue("Zero cost", "Part has zero cost.", Label(part, loc)));
        }
    }

    private static bool IsAutoPriced(bidPart part)
    {
        // A part with an empty type never counts as auto-priced.
        return !part.type.IsEmpty() && AutoPricedTypes.Contains(part.type);
    }

    private static void CheckFob(IBid bid, IReadOnlyList<bidPrice> prices, IReadOnlyList<bidGroup> groups, IReadOnlyList<bidPart> parts, ILocator? loc, List<BidAuditIssue> issues)
    {
        // The bid, each price, each group and each part all go through the same FOB test.
        CheckFobItem(bid, loc, issues);
        foreach (bidPrice price in prices) CheckFobItem(price, loc, issues);
        foreach (bidGroup group in groups) CheckFobItem(group, loc, issues);
        foreach (bidPart part in parts) CheckFobItem(part, loc, issues);
    }

    private static void CheckFobItem(IJobScope item, ILocator? loc, List<BidAuditIssue> issues)
    {
        // Items that do not implement IJustFob are skipped even when their scope text mentions
        // FOB.
        if (item is not IJustFob fobItem)
            return;

        // Only a scope mention without the checkbox is reported; a checked box with no mention
        // produces nothing.
        if (ScopeMentionsFob(item) && !fobItem.fob)
            issues.Add(new BidAuditIssue("FOB", "Scope mentions FOB but the FOB checkbox is not checked.", Label(item, loc)));
    }

    private static bool ScopeMentionsFob(IJobScope item)
    {
        // A mention in any one of the pre-scope, scope or post-scope texts is enough.
        return MentionsFob(item.PreScope) || MentionsFob(item.Scope) || MentionsFob(item.PostScope);
    }

    private static bool MentionsFob(string? text)
    {
        return StringExtensions.ContainsEX(text, "FOB", StringComparison.InvariantCultureIgnoreCase);
    }

    private static void CheckNeedsAttention(IBid bid, IReadOnlyList<bidPrice> prices, IReadOnlyList<bidGroup> groups, IReadOnlyList<bidPart> parts, ILocator? loc, List<BidAuditIssue> issues)
    {
        // This check passes the locator, so labels here may be locator paths, unlike those in the
        // rate and tax checks.
        if (bid.NeedsAttention)
            issues.Add(new BidAuditIssue("Needs attention", "Item is marked needs attention.", Label(bid, loc)));

        foreach (bidPrice price in prices.Where(p => p.NeedsAttention))
        {
            issues.Add(new BidAuditIssue("Needs attention", "Item is marked needs attention.", Label(price, loc)));
        }

        foreach (bidGroup group in groups.Where(g => g.NeedsAttention))
        {
            issues.Add(new BidAuditIssue("Needs attention", "Item is marked needs attention.", Label(group, loc)));
        }

        foreach (bidPart part in parts.Where(p => p.NeedsAttention))
        {
            issues.Add(new BidAuditIssue("Needs attention", "Item is marked needs attention.", Label(part, loc)));
        }
    }

    private static void CheckHierarchy(IBid bid, IReadOnlyList<bidPrice> prices, IReadOnlyList<bidGroup> groups, IReadOnlyList<bidPart> parts, ILocator? loc, List<BidAuditIssue> issues)
    {
        // Each item with an empty hierarchy id gets its own issue.
        if (bid.HierarchyId.IsEmpty())
            issues.Add(new BidAuditIssue("Hierarchy", "Hierarchy id is missing.", Label(bid, loc)));

        foreach (bidPrice price in prices.Where(p => p.HierarchyId.IsEmpty()))
        {
            issues.Add(new BidAuditIssue("Hierarchy", "Hierarchy id is missing.", Label(price, loc)));
        }

        foreach (bidGroup group in groups.Where(g => g.HierarchyId.IsEmpty()))
        {
            issues.Add(new BidAuditIssue("Hierarchy", "Hierarchy id is missing.", Label(group, loc)));
        }

        foreach (bidPart part in parts.Where(p => p.HierarchyId.IsEmpty()))
        {
            issues.Add(new BidAuditIssue("Hierarchy", "Hierarchy id is missing.", Label(part, loc)));
        }
    }

    private static void CheckOrphans(IReadOnlyList<bidGroup> groups, IReadOnlyList<bidPart> parts, ILocator? loc, List<BidAuditIssue> issues)
    {
        // Groups are tested on their own parentId field, while parts get their parent id through
        // bidEX.ParentId.
        foreach (bidGroup group in groups.Where(g => g.parentId.IsEmpty()))
        {
            issues.Add(new BidAuditIssue("Orphan item", "Group has no parent.", Label(group, loc)));
        }

        foreach (bidPart part in parts.Where(p => bidEX.ParentId(p).IsEmpty()))
        {
            issues.Add(new BidAuditIssue("Orphan item", "Part has no parent.", Label(part, loc)));
        }
    }

    private static void CheckPartTypes(IReadOnlyList<bidPart> parts, ILocator? loc, List<BidAuditIssue> issues)
    {
        foreach (bidPart part in parts)
        {
            // Uses the same active, nonzero-quantity filter as CheckZeroCost.
            if (!part.IsActive || part.quan == 0)
                continue;

            // Ancillary parts and parts that already have any type are skipped.
            if (part.IsAncillary() || !part.type.IsEmpty())
                continue;

            issues.Add(new BidAuditIssue("Part type", "Part has no material type.", Label(part, loc)));
        }
    }

    #endregion

    #region Labels

    /// <summary>Builds a readable path for an item, preferring a locator path and falling back to numbers/names.</summary>
    private static string Label(object item, ILocator? loc)
    {
        // The locator path is used only when it is non-empty and differs from the item's Id;
        // otherwise the label falls back to names and numbers.
        if (loc is not null && item is IBidItem bidItem)
        {
            string path = IBidItemEX.GetPath(bidItem, loc);
            if (!path.IsEmpty() && path != bidItem.Id)
                return path;
        }

        // Switch arms are tried from top to bottom, so the specific types are matched before the
        // general IBidItem arm and the type-name fallback.
        return item switch
        {
            IBid bid => bid.number.IsEmpty() ? "Bid" : $"Bid {bid.number}",
            bidPrice price => PriceLabel(price),
            bidGroup group => group.mark.IsEmpty() ? "Group" : group.mark,
            bidPart part => part.DisplayMark,
            IBidItem other => other.PathName.IsEmpty() ? other.GetType().Name : other.PathName,
            _ => item.GetType().Name
        };
    }

    /// <summary>
    /// For example, number "2" with name "Alt" gives "Price 2 Alt", a name alone gives "Price Alt",
    /// and neither gives "Price".
    /// </summary>
    private static string PriceLabel(bidPrice price)
    {
        if (!price.Name.IsEmpty() && !price.number.IsEmpty())
            return $"Price {price.number} {price.Name}";

        if (!price.Name.IsEmpty())
            return $"Price {price.Name}";

        if (!price.number.IsEmpty())
            return $"Price {price.number}";

        return "Price";
    }

    #endregion
}
