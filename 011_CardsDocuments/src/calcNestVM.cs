/*
 * Adds the ICalcNest members on top of the nest view-model: the grand total, the calculation
 * object, scope and exclusion text with their layout flags, rates, and the position in a
 * hierarchy. Each property forwards to the wrapped record, so the values are stored only on the
 * record. The three methods at the end flag the nest for calculation, clear that flag, and report
 * that a recalculation has finished. The view-model only forwards these calls; their order and
 * effects are left to the record.
 */
using Newtonsoft.Json;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// T must be a calcNest. Because NestVM also requires T : INest, calcNest has to satisfy both.
/// </summary>
public class calcNestVM<T> : NestVM<T>, ICalcNest where T : calcNest
{
    public calcNestVM(T doc, ILocator loc) : base(doc, loc) { }

    public calcNestVM(ILocator loc) : base(loc) { }

    public decimal grandtotal
    {
        get => doc.grandtotal;
        set => doc.grandtotal = value;
    }

    public BidCalculation Calculation
    {
        get => doc.Calculation;
        set => doc.Calculation = value;
    }

    /// <summary>
    /// No setter here; RequestCalculation and ClearNeedsCalculating below are the view-model's ways
    /// to act on this flag.
    /// </summary>
    public bool NeedsCalculating => doc.NeedsCalculating;

    public bool fob
    {
        get => doc.fob;
        set => doc.fob = value;
    }

    public AUTO Galvanized
    {
        get => doc.Galvanized;
        set => doc.Galvanized = value;
    }

    public double sortNumber
    {
        get => doc.sortNumber;
        set => doc.sortNumber = value;
    }

    public string? parentId
    {
        get => doc.parentId;
        set => doc.parentId = value;
    }

    /// <summary>
    /// PathName is read-only, while parentId and HierarchyId next to it can be set.
    /// </summary>
    public string? PathName => doc.PathName;

    public string? HierarchyId
    {
        get => doc.HierarchyId;
        set => doc.HierarchyId = value;
    }

    public bool NewLine
    {
        get => doc.NewLine;
        set => doc.NewLine = value;
    }

    public bool NewParagraph
    {
        get => doc.NewParagraph;
        set => doc.NewParagraph = value;
    }

    public string? PreScope
    {
        get => doc.PreScope;
        set => doc.PreScope = value;
    }

    public string? PostScope
    {
        get => doc.PostScope;
        set => doc.PostScope = value;
    }

    public string? Scope
    {
        get => doc.Scope;
        set => doc.Scope = value;
    }

    public bool NewLineExclusions
    {
        get => doc.NewLineExclusions;
        set => doc.NewLineExclusions = value;
    }

    public bool NewParagraphExclusions
    {
        get => doc.NewParagraphExclusions;
        set => doc.NewParagraphExclusions = value;
    }

    public string? PreExclusions
    {
        get => doc.PreExclusions;
        set => doc.PreExclusions = value;
    }

    public string? Exclusions
    {
        get => doc.Exclusions;
        set => doc.Exclusions = value;
    }

    public string? PostExclusions
    {
        get => doc.PostExclusions;
        set => doc.PostExclusions = value;
    }

    public bool AutoCombineScope
    {
        get => doc.AutoCombineScope;
        set => doc.AutoCombineScope = value;
    }

    public bool IsOwnScope
    {
        get => doc.IsOwnScope;
        set => doc.IsOwnScope = value;
    }

    /// <summary>
    /// IsScopeEmpty and IsExclusionsEmpty are stored, settable flags on the record; they are not
    /// worked out here from Scope or Exclusions.
    /// </summary>
    public bool IsScopeEmpty
    {
        get => doc.IsScopeEmpty;
        set => doc.IsScopeEmpty = value;
    }

    public bool IsExclusionsEmpty
    {
        get => doc.IsExclusionsEmpty;
        set => doc.IsExclusionsEmpty = value;
    }

    public BidRates? Rates
    {
        get => doc.Rates;
        set => doc.Rates = value;
    }

    public void ClearNeedsCalculating() => doc.ClearNeedsCalculating();

    /// <summary>
    /// The caller's locator is handed to the record's own RecalculationComplete.
    /// </summary>
    public void RecalculationComplete(ILocator loc) => doc.RecalculationComplete(loc);

    public void RequestCalculation() => doc.RequestCalculation();
}
