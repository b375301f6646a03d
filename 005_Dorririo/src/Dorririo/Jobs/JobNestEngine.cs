namespace DorriRio.Jobs;

using Cards.Documents;
using Cards.Nesting;
using Cards.Services;

using System.Text;
using Calteto.Data;

using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

using MudBlazor;
using Length = Calteto.Tools.Length;


/// <summary>
/// The JobNestEngine provides functionality for nesting cut parts into stock material,
/// optimizing material usage while accounting for kerf (saw blade width), purchasable items,
/// and existing on-hand stock. It coordinates material sizing documents and produces
/// structured nesting results used for reporting and downstream manufacturing.
/// </summary>
public class JobNestEngine : CardsViewModelBase
{
	private IMTypeMSizeCache _sizeCache;
	private Nest _currentNest;
	private double _kerf;
	private string _summary;

	public JobNestEngine(IMTypeMSizeCache cache, ILocator loc):base(loc)
	{
		_sizeCache = cache;
	}
    /// <summary>
    /// Gets or sets the the width of the blade used for cutting parts.
    /// </summary>
    public double Kerf
	{
		get => _kerf;
		set => Set(ref _kerf, value);
	}

	public Nest CurrentNest
	{
		get => _currentNest;
		set => Set(ref _currentNest, value);
	}

	/// <summary>
	/// Starts the nesting engine for a job nest.
	/// </summary>
	/// <param name="nest"></param>
	public async Task Nest(jobNest nest)
	{

		try
		{
			// Runs the whole pass off the calling thread; any exception from resolving sizes,
			// nesting or populating results comes back through this await and is reported through
			// the locator, so this method does not throw.
			await Task.Run(async () =>
			{
				await FillMSizeId(nest.Parts);
				jobNest final = await DoNesting(nest, Kerf);
				await nest.PopulateResults(final, _sizeCache);
			});
		}
		catch (Exception e)
		{
			await Locator.SendError(e);

		}
	}

	/// <summary>
	/// Looks each distinct (type, size) pair up only once. Parts with no match keep a null msizeId
	/// and are later grouped together under that null id.
	/// </summary>
	private async Task FillMSizeId(IEnumerable<NestingItem> partsList)
	{
		// ------------------------------------------------------------
		// Fill missing msizeId values by resolving type/size once per (type,size)
		// ------------------------------------------------------------
		var gitems = partsList.Where(t => t.msizeId == null)
			.GroupBy(t => (t.type, t.size))
			.Select(g => g)
			.ToList();

		if (gitems.Count > 0)
		{
			foreach (var items in gitems)
			{
				msize? msize = await _sizeCache.FindMSize(items.Key.type, items.Key.size);
				if (msize is not null)
					items.Apply(p => p.msizeId = msize.Id);

			}
		}
	}

	private async Task<jobNest> DoNesting(jobNest nest, double kerf = 0, bool overwriteResults = true)
	{
		var msizeGroups = nest.Parts.GroupBy(t => (t.msizeId, t.key))
		   .Select(g => g)
		   .ToList();

        List<NestingResult> finalResults = new List<NestingResult>();
        List<NestingItem> stock = new List<NestingItem>();
        // ------------------------------------------------------------
        // Main nesting loop (one nest per type+size group)
        // ------------------------------------------------------------
        foreach (var mg in msizeGroups)
        {
            var msizeId = mg.Key.Item1;
            var mkey = mg.Key.Item2;
            var nestItem = mg.FirstOrDefault();  // Grab representative part to base new NestedStock[] on
            if (nestItem is null)
                continue;

            // ------------------------------------------------------------
            // Parts that are not nestable, or pieces without a size and
            //     without any length, are posted as they are.
            // ------------------------------------------------------------
            if (nestItem.Nestable == Nestable.EA || mg.Key.Item1.IsEmpty() && mg.Sum(p => p.length) == 0)
            {
                // Reached when the part is not nestable, or when the size id is empty and the
                // group's lengths total zero (&& binds before ||). This runs before the key check,
                // so such groups are posted even without a key.
                var nl = DoEachNesting(mg.Key.Item1, mg);
                if (nl is not null)
                    finalResults.Add(nl);
                continue;
            }

            // A nestable group with no key gets no result, so its parts are not posted in this
            // pass.
            if (mkey is null)
                continue;

            // ------------------------------------------------------------
            // Normal path: key is present → do real stock-based nesting
            // ------------------------------------------------------------

            // All unique & phase-split parts needing cuts
            var partsToNest = UnLockedAndUnCut(mg)
                .ToList();          // Safe: prevents repeated enumeration of IEnumerable

            var items = SplitPhases(partsToNest)
                .ToList();          // Safe: ensures items not re-generated multiple times

            // Existing on-hand stock (scrap, leftovers)
            var stockedItems = nest?.KeyedStock(mkey)
                                 ?? Enumerable.Empty<NestingItem>();

            // Purchasable stock options (8' plywood, etc.)
            var purchasable = (await _sizeCache.GetPurchaseable(msizeId, nestItem?.grade ?? ""))
                .ToList();          // Safe: stable list for projection

            // Wrap raw purchasables into NestingItems, mark Purchase=true
            List<NestingItem> converted = [.. purchasable.Select(s => new NestingItem(s) { Purchase = true })];


            NestingResult? final = null;
            // Stocked scraps first; purchasables replace that result when the nest adds purchasables automatically
            if (stockedItems.Any())
            {
                final = OptimizingEngine.SimpleNest(items, stockedItems, kerf, true, true);
                stock.AddRange(stockedItems);
            }

            // With AutoAddPurchasable set, this result replaces the one nested from stocked items,
            // yet those stocked items stay in the stock list. Purchasable items never join the
            // stock list on this path.
            if (converted.Any())
            {
                if (nest?.AutoAddPurchasable ?? false)
                    final = OptimizingEngine.SimpleNest(items, converted, kerf, true, true);
            }
            if (final is not null)
            {
                finalResults.Add(final);
            }
		}

		// Results go into a fresh jobNest rather than the one passed in; Nest() copies them back
		// through PopulateResults.
		jobNest nested = new jobNest();
		await Cards.Nesting.NestEX.PostResults(nested, finalResults, overwriteResults, _sizeCache);
		Cards.Nesting.NestEX.PostStock(nested, stock);

		nested.SummaryText = Summarize(nested);
		return nested;
    }

	private NestingResult? DoEachNesting(string msizeId, IEnumerable<NestingItem> msizes)
	{
		if (msizes.Any())
		{
			var i = msizes.First();
			NestedStock nestedItem = material.Create<NestedStock>(i);
			nestedItem.SetAsNew();
			nestedItem.msizeId = msizeId;

			nestedItem.Parts.AddRange(msizes);
			// The stock quantity is the sum of the part quantities, so parts with quan 2 and 3
			// give one stock entry of quan 5, based on the first part.
			nestedItem.quan = msizes.Sum(p => p.quan);

			var result = new NestingResult { StockUsed = { nestedItem } };


			return result;
		}

		return null;
	}

	public async Task SetPurchaseable(jobNest nest)
	{
		var msizeGroups = nest.Parts.GroupBy(t => new { t.msizeId, t.key })
		   .Select(g => g)
		   .ToList();

		foreach (var mg in msizeGroups)
		{
			var msizeId = mg.Key.msizeId;
			var mkey = mg.Key.key;
			var nestItem = mg.FirstOrDefault();  // Grab representative part to base new NestedStock[] on
			if (mkey is not null)
			{
				// Purchasable stock options (8' plywood, etc.)
				var purchasable = (await _sizeCache.GetPurchaseable(msizeId, nestItem?.grade ?? ""))
					.ToList();          // Safe: stable list for projection

				// Wrap raw purchasables into NestingItems, mark Purchase=true
				var converted = purchasable.Select(s => new NestingItem(s) { Purchase = true })
					.ToList();
				// Adds purchasable options for every keyed group; groups with a null key add
				// nothing.
				nest.AddStock(converted);

			}
		}
	}

	private async Task DoNesting(IEnumerable<NestingItem> partsToNest, double kerf = 0, bool overwriteResults = true)
	{
		var msizeGroups = partsToNest.GroupBy(t => new { t.msizeId, t.key })
		   .Select(g => g)
		   .ToList();

		List<NestingResult> finalResults = new List<NestingResult>();
		List<NestingItem> stock = new List<NestingItem>();
		// ------------------------------------------------------------
		// Main nesting loop (one nest per type+size group)
		// ------------------------------------------------------------
		foreach (var mg in msizeGroups)
		{
			var msizeId = mg.Key.msizeId;
			var mkey = mg.Key.key;
			var nestItem = mg.FirstOrDefault();  // Grab representative part to base new NestedStock[] on
			if (mkey is not null)
			{


				// ------------------------------------------------------------
				// Normal path: key is present → do real stock-based nesting
				// ------------------------------------------------------------

				// All unique & phase-split parts needing cuts
				var items = SplitPhases(UnLockedAndUnCut(mg))
						.ToList();          // Safe: ensures items not re-generated multiple times

				// Purchasable stock options (8' plywood, etc.)
				var purchasable = (await _sizeCache.GetPurchaseable(msizeId, nestItem?.grade ?? ""))
					.ToList();          // Safe: stable list for projection

				// Existing on-hand stock (scrap, leftovers)
				var stockedItems = CurrentNest?.KeyedStock(mkey)
								 ?? Enumerable.Empty<NestingItem>();

				// Wrap raw purchasables into NestingItems
				List<NestingItem> converted = [.. purchasable.Select(s => new NestingItem(s))];

				NestingResult? final = null;
				// Priority: stocked scraps first, then purchasables
				if (stockedItems.Any())
				{
					// Purchasables are nested only when no stocked items exist for the key. Unlike
					// the other path, they are not marked Purchase and are added to the stock
					// list.
					final = OptimizingEngine.SimpleNest(items, stockedItems, kerf, true, true);
					stock.AddRange(stockedItems);
				}
				else if (converted.Any())
				{
					final = OptimizingEngine.SimpleNest(items, converted, kerf, true, true);
					stock.AddRange(converted);
				}
				if (final is not null)
				{
					finalResults.Add(final);
				}
			}
		}


		// Results are posted into CurrentNest, which is created when still null.
		CurrentNest ??= new Nest();
		await Cards.Nesting.NestEX.PostResults(CurrentNest, finalResults, overwriteResults, _sizeCache);
		Cards.Nesting.NestEX.PostStock(CurrentNest, stock);

		CurrentNest.SummaryText = Summarize(CurrentNest);
	}

	public string Summary
	{
		get => _summary;
		set => Set(ref _summary, value);
	}

	public void SetSummary()
	{
		Summary = Summarize(CurrentNest);
	}

	public string Summarize(Nest? nest, bool showPurchase = false)
	{
		// A missing nest or missing results gives an empty summary, even if un-nested parts exist.
		if (nest is null || nest.Results is null) return string.Empty;
		StringBuilder sb = new StringBuilder();
		var msizes = nest.Results
			.GroupBy(t => new { t.msizeId, t.grade })
			.Select(g => g)
			.OrderBy(g => g.First()?.type)
			.ThenBy(g => g.First()?.size)
			.ToList();

		foreach (var msize in msizes)
		{
			var first = msize.FirstOrDefault();
			if (first is not null)
			{
				var desc = $"{first.type} {first.size} {first.grade}";
				sb.AppendLine(desc);
			}
			// False sorts before true, so stock on hand is listed before purchases, longest first.
			// For example, "3 @ 20'" comes before "2 @ 10'".
			var lengths = msize.GroupBy(s => new { s.length, buy = s.Purchase })
				.OrderBy(g => g.Key.buy)
				.ThenByDescending(g => g.Key.length);
			foreach (var length in lengths)
			{
				var quan = length.Sum(g => g.quan);
				sb.Append($"    {quan} @ {Length.New(length.Key.length)}");
				// The purchase tag shows only when the caller asks for it; by default, bought and
				// stocked lines of the same length stay separate but untagged.
				if (length.Key.buy && showPurchase)
					sb.Append(" (Purchase)");
				sb.AppendLine();
			}
		}


		if (nest.UnNestedParts.Count > 0)
		{
			var msizeG = nest.UnNestedParts
							.GroupBy(t => new { t.msizeId, t.grade })
							.Select(g => g)
							.ToList();

			sb.AppendLine("Un-Nested Parts:");

			foreach (var msizePG in msizeG)
			{
				var first = msizePG.FirstOrDefault();
				if (first is not null)
				{
					var desc = $"    {first.type} {first.size} {first.grade}";
					sb.AppendLine(desc);
				}
				var g = msizePG.GroupBy(p => new { p.length, p.mark }).ToList();

				foreach (var item in g)
				{
					int quan = item.Sum(g => g.quan);
					sb.Append($"        {quan} @ {Length.New(item.Key.length)}");
					if (!string.IsNullOrWhiteSpace(item.Key.mark))
						sb.Append($" - {item.Key.mark}");
					sb.AppendLine();
				}

			}

		}


		return sb.ToString();
	}

	// ------------------------------------------------------------
	// Helper: Filter out locked or already-cut parts
	// ------------------------------------------------------------
	private IEnumerable<INestingItem> UnLockedAndUnCut(IEnumerable<NestingItem> items)
	{
		foreach (var item in items)
		{
			// Apply filter: skip fully cut or locked items
			if (item.quan - item.cutQuan <= 0 || item.locked) continue;
			// Only unlocked parts with quantity left to cut pass. A part with quan 5 and cutQuan 5
			// is dropped, and so is one with cutQuan above quan.
			yield return new NestingItem(item);
		}
	}

	// ------------------------------------------------------------
	// Helper: Split phase strings like "A,3;B,5"
	//          into separate NestingItems per phase.
	//
	//  Example:
	//      quan=10, phase="A,3;B,5"
	//      → A → 3 units
	//      → B → 5 units
	//      → unphased → 2 units
	// ------------------------------------------------------------
	private IEnumerable<INestingItem> SplitPhases(IEnumerable<INestingItem> items)
	{
		var con = new StringToPhaseListConverter();

		foreach (var item in items)
		{
			// Convert phase string into List<(int qty, string phase)>
			if (con.Convert(item.phase, null!, null!, null!) is IEnumerable<(int quan, string phase)> phases)
			{
				// If the phase quantities add up to more than the part quantity, the split is
				// ignored and the part passes through whole. For example, quan 5 with "A,3;B,5"
				// sums to 8 and is not split.
				int split = phases.Sum(t => t.quan);

				if (split <= item.quan)  // valid split set
				{
					// Remainder not assigned to any phase (unphased leftover)
					var left = item.quan - split;

					// Any unphased remainder is emitted first, with an empty phase. When the
					// phases add up exactly to quan, no remainder item is emitted.
					if (left > 0)
						yield return new NestingItem(item, left) { phase = "" };

					// Emit each phase as its own NestingItem
					foreach (var p in phases)
						yield return new NestingItem(item, p.quan) { phase = p.phase };

					continue; // do not emit original item
				}
			}

			// If no valid phase split, return original item untouched
			yield return item;
		}
	}
}
