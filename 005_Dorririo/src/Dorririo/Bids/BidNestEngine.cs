/*
 * Nests bid parts into stock lengths and reports the outcome as text. Nest drops ancillary
 * materials and wraps each part as a nesting item. RunNest keeps unlocked items with uncut
 * quantity and fills in missing material-size ids from the size cache. DoNesting then nests each
 * size-and-key group against the current nest's keyed stock, or against purchasable lengths when
 * no keyed stock exists. The results and the stock used are posted into a fresh Nest that replaces
 * CurrentNest, and Summarize renders its results and un-nested parts as indented text.
 */
using System.Text;
using Cards.Documents;
using Cards.Nesting;
using Cards.Services;
using Calteto.Data;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Bids;

public class BidNestEngine : CardsViewModelBase
{
    private readonly IMTypeMSizeCache _sizeCache;

    private Nest? _currentNest;

    private double _kerf;

    private string _summary;

    public BidNestEngine(IMTypeMSizeCache cache, ILocator loc) : base(loc)
    {
        _sizeCache = cache;
    }

    public double Kerf
    {
        get { return _kerf; }
        set { Set(ref _kerf, value, nameof(Kerf)); }
    }

    public Nest? CurrentNest
    {
        get { return _currentNest; }
        set { Set(ref _currentNest, value, nameof(CurrentNest)); }
    }

    public async Task Nest(IEnumerable<basePart> parts)
    {
        // Each part is cast to both material and IMaterial, so a part that is neither throws here,
        // before any filtering or error reporting.
        var items = parts.Where(p => !((material)p).IsAncillary).Select(p => NestingItem.Create((IMaterial)p)).ToList();
        await RunNest(items);
    }

    private async Task RunNest(IEnumerable<NestingItem> parts, double kerf = 0, bool overwriteResults = true)
    {
        // Locked items and fully cut items are dropped, so an item with quan 5 and cutQuan 5 never
        // reaches nesting.
        var partsList = parts.Where(p => !p.locked && p.cutQuan < p.quan).ToList();
        // This call sits outside the try, so a failure in a size-cache lookup reaches the caller
        // instead of being sent through the locator.
        await FillMSizeId(partsList);

        try
        {
            await DoNesting(partsList, 0, overwriteResults);
        }
        catch (Exception e)
        {
            Locator.SendError(e);
        }
    }

    private async Task FillMSizeId(IEnumerable<NestingItem> partsList)
    {
        // Only items without a size id are looked up, one cache call per distinct type and size
        // pair. Items whose lookup returns null keep a null id.
        var gitems = partsList.Where(t => t.msizeId == null).GroupBy(t => new { t.type, t.size }).Select(g => g).ToList();
        if (gitems.Count > 0)
            for (var i = 0; i < gitems.Count; i++)
            {
                var items = gitems[i];
                var msize = await _sizeCache.FindMSize(items.Key.type, items.Key.size);
                if (msize != null)
                    items.Apply(p => p.msizeId = msize.Id);
            }
    }

    private async Task DoNesting(IEnumerable<NestingItem> partsToNest, double kerf = 0, bool overwriteResults = true)
    {
        // Grade comes from the first item of each group, so a group that mixes grades is priced
        // using that first grade.
        var nests = partsToNest.GroupBy(t => new { t.msizeId, t.key }).Select(g => g).ToList();
        var finalResults = new List<NestingResult>();
        var stock = new List<NestingItem>();
        foreach (var item in nests)
        {
            var mid = item.Key.msizeId;
            var mkey = item.Key.key;
            var grade = item.FirstOrDefault()?.grade;
            // Groups without a key are skipped, so their parts appear in no result and no stock.
            if (mkey == null) continue;
            var parts = SplitPhases(UnLockedAndUnCut(item)).ToList();
            var p = await _sizeCache.GetPurchaseable(mid, grade ?? string.Empty);
            // This reads the nest from the previous run, which is replaced only after the loop.
            // Its keyed stock takes priority over purchasable lengths. A group with neither
            // produces no result.
            var s = CurrentNest?.KeyedStock(mkey) ?? [];
            var n = p.Select(m => new NestingItem(m)).ToList();

            NestingResult? result = null;
            if (s.Any())
            {
                result = OptimizingEngine.SimpleNest(parts, s, kerf, true, true);
                stock.AddRange(s);
            }
            else if (n.Any())
            {
                result = OptimizingEngine.SimpleNest(parts, n, kerf, true, true);
                stock.AddRange(n);
            }

            if (result != null)
                finalResults.Add(result);
        }

        // The new nest is built only after every group has read the old one's stock.
        CurrentNest = new Nest();

        await CurrentNest.PostResults(finalResults, overwriteResults, _sizeCache);
        CurrentNest.PostStock(stock);
        CurrentNest.SummaryText = Summarize();
    }

    public string Summary
    {
        get { return _summary; }
        set { Set(ref _summary, value, nameof(Summary)); }
    }

    public void SetSummary()
    {
        Summary = Summarize();
    }

    /// <summary>
    /// Returns empty when there is no nest or no results. Results are grouped by size id and grade
    /// and listed in size-id order, with quantities summed for each length and purchase pair. For
    /// example, results of quan 2 and 1 at one non-purchase length print a single line, "3 @"
    /// followed by that length.
    /// </summary>
    public string Summarize(bool showPurchase = false)
    {
        if (CurrentNest == null || CurrentNest.Results == null) return string.Empty;
        var sb = new StringBuilder();
        foreach (var g in CurrentNest.Results.GroupBy(t => new { t.msizeId, t.grade }).Select(g => g).OrderBy(g => g.Key.msizeId).ToList())
        {
            var first = g.FirstOrDefault();
            if (first != null)
            {
                var name = $"{first.type} {first.size} {first.grade}";
                sb.AppendLine(name);
            }
            // False sorts before true, so non-purchase lines come first, and each set lists longer
            // lengths first.
            foreach (var sg in g.GroupBy(s => new { s.length, buy = s.Purchase }).OrderBy(g => g.Key.buy).ThenByDescending(g => g.Key.length))
            {
                var cnt = sg.Sum(g => g.quan);
                sb.Append($"\t{cnt} @ {Length.New(sg.Key.length)}");
                if (sg.Key.buy && showPurchase)
                    sb.Append(" (Purchase)");
                sb.AppendLine();
            }

        }

        if (CurrentNest.UnNestedParts.Count > 0)
        {
            var sgs = CurrentNest.UnNestedParts.GroupBy(t => new { t.msizeId, t.grade }).Select(g => g);
            sb.AppendLine("Un-Nested Parts:");
            foreach (var sg in sgs)
            {
                var first = sg.FirstOrDefault();
                if (first != null)
                {
                    var name = $"\t{first.type} {first.size} {first.grade}";
                    sb.AppendLine(name);
                }
                // Un-nested parts are counted per length and mark, and the mark is appended only
                // when it is not blank.
                foreach (var p in sg.GroupBy(p => new { p.length, p.mark }))
                {
                    var cnt = p.Sum(g => g.quan);
                    sb.Append($"\t\t{cnt} @ {Length.New(p.Key.length)}");
                    if (!string.IsNullOrWhiteSpace(p.Key.mark))
                        sb.Append($" - {p.Key.mark}");
                    sb.AppendLine();
                }
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Yields copies of the items, so the later phase splitting never changes the caller's items.
    /// </summary>
    private IEnumerable<INestingItem> UnLockedAndUnCut(IEnumerable<NestingItem> items)
    {
        foreach (var item in items)
            if (item.quan - item.cutQuan > 0 && !item.locked)
                yield return new NestingItem(item);
    }

    /// <summary>
    /// Splits an item by its phase list, read as quantity and phase pairs. For quan 10 with phases
    /// A=4 and B=3, it yields 3 with an empty phase, 4 in A and 3 in B. A null list, or phases
    /// totalling more than quan, passes the item through unchanged.
    /// </summary>
    private IEnumerable<INestingItem> SplitPhases(IEnumerable<INestingItem> items)
    {
        var con = new StringToPhaseListConverter();
        foreach (var item in items)
        {
            var phases = (con.Convert(item.phase, null, null, null) as IEnumerable<(int, string)>);
            var sum = 0;
            if (phases != null && (sum = phases.Sum(t => t.Item1)) <= item.quan)
            {
                var left = item.quan - sum;
                if (left > 0)
                    yield return new NestingItem(item, left) { phase = "" };
                foreach (var phase in phases)
                    yield return new NestingItem(item, phase.Item1) { phase = phase.Item2 };
            }
            else
                yield return item;
        }
    }
}
