/*
 * Navigates and rolls up a bid's item tree, where every item points to its container through
 * parentId. Parents come from looking parentId up in the locator's cache. Children are live
 * DocumentSets built from cached sets of the child types, refreshed when parentId changes and
 * filtered by the container's Id. Part values flow from UpdateCalculateValues through quantity,
 * hours, catalog weight, galvanizing and total cost, and ProcessSummary then sorts each part's
 * totals into RecalcSummary buckets. Errors are sent to the error service, and an empty set (null
 * from CacheChildren) is returned instead of throwing.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData.Binding;
using DynamicData;
using Cards.Services;
using DynamicData.Cache.Internal;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using System.Linq.Expressions;

namespace Cards.Documents
{
    public static class bidPartEX
    {
		/// <summary>
		/// Get the Parent item of a bidPart, bidPrice or bidGroup
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static IBidItem BidParent(this IBidItem doc, ILocator loc)
		{
			if (doc == null)
				return null;
			doc.Repositories(loc);
			// Parts resolve to their price or group, prices to their bid and groups to their
			// parent; links, nests and any other item type give null.
			switch (doc)
			{
				case bidPart part:					return part.Parent(loc);
				case bidPrice price:				return price.Bid(loc);
				case bidGroup group:				return group.Parent(loc);
				default:							return null;
			}
		}

		/// <summary>
		/// Get the parent item specified by the parentId of an IHaveParent
		/// </summary>
		/// <param name="hp"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static object GetParent(this IHaveParent hp, ILocator loc) => 
							hp != null && hp.parentId.NotEmpty() ? loc.CacheItem(hp.parentId) : null;

		/// <summary>
		/// Get/cast the parent item specified by the parentId of an IHaveParent
		/// </summary>
		/// <param name="hp"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static T GetParent<T>(this IHaveParent hp, ILocator loc)
		{
			// Walks up the chain: when the cached parent is not a T but has a parent itself, the
			// search repeats from there. Default comes back for an empty parentId, an uncached
			// parent, or a chain ending at a non-T item without a parent.
			if (hp != null && hp.parentId.NotEmpty())
			{
				var parent = loc.CacheItem(hp.parentId);
				if (parent is T t)
					return t;
				else if (parent is IHaveParent haveParent)
					return haveParent.GetParent<T>(loc);
			}
			return default;
		}

		/// <summary>
		/// Get the Parent item of a bidPart. The price that a part belongs to,
		/// or if it is a child of a group, the group it belongs to.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="loc"></param>
		/// <returns></returns>

		public static IBidItem Parent(this bidPart g, ILocator loc)
		{
			if (g == null)
				return null;
			// The same parentId is first tried as a bidPrice and, when no cached price has that
			// id, as a bidGroup, so a part's parent is a price or a group and never both.
			return g.PriceParent(loc) is bidPrice price ? price : g.Group(loc);
		}

		private static bidPrice PriceParent(this bidPart g, ILocator loc) => 
								loc.CacheItem<bidPrice>(g.parentId);


        /// <summary>
        /// Observable list of the immediate children of a bidPrice or bidGroup.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        private static DocumentSet<IBidItem> GroupsAndParts(IBidItem p, ILocator loc)
        {
	        // Combines the cached groups, parts, links and nests, re-checks the filter whenever an
	        // item's parentId changes so moved items enter or leave the set, and keeps those whose
	        // parentId is this item's Id.
	        try
	        {
		        if (p == null)
			        return DocumentSet<IBidItem>.Empty();

				return p.CacheCombinedSet<IBidItem>(loc,
						                        [typeof(bidGroup), typeof(bidPart),
						                        typeof(bidItemLink), typeof(bidNest)])
					.AutoRefresh(bi => bi.parentId)
					.Filter(bi => bi.parentId == p.Id, true)
					.DocumentSet<IBidItem>();
	        }
	        catch (Exception e)
	        {
		        // Sent without awaiting; the method goes on to return an empty set.
		        ErrorServiceFactory.Current.SendAsync(e);
	        }

	        return DocumentSet<IBidItem>.Empty();
        }

        public static DocumentSet<IBidItemVM> VMChildren(this IBidItemVM vm)
        {
	        try
	        {
		        // Only an IDocumentVM carries the Locator the query needs, so any other view model
		        // gets an empty set.
		        if (vm is IDocumentVM t)
		        {
			        return vm.CacheCombinedSet<IBidItem>(t.Locator,
					        [typeof(bidGroup), typeof(bidPart),
					         typeof(bidItemLink),
					         typeof(bidNest)])?
				        .AutoRefresh(bi=> bi.parentId)
				        .AutoRefresh(bi => bi.sortNumber)
				        .Filter(bi => bi.parentId == vm.Id, true)
				        .Transform(bi => t.Locator.ResolveVM(bi) as IBidItemVM)
				        .SortDocumentSet<IBidItemVM>(sortComparer) ?? DocumentSet<IBidItemVM>.Empty();
		        }
	        }
	        catch (Exception e)
	        {
		        ErrorServiceFactory.Current.SendAsync(e);
	        }

	        return DocumentSet<IBidItemVM>.Empty();
        }

        /// <summary>
        /// One comparer instance shared by both VMChildren overloads.
        /// </summary>
        private static SortNumberComparer sortComparer = new();


        public static DocumentSet<IBidItemVM> VMChildren(this bidVM p, ILocator loc)
        {
	        try
	        {
				// Unlike the item-level overload, prices are included because they sit directly
				// under a bid.
				if (p != null)
					return p.CacheCombinedSet<IBidItem>(loc,
							                        [typeof(bidPrice), typeof(bidGroup), typeof(bidPart),
							                        typeof(bidItemLink), typeof(bidNest)])
				                        .AutoRefresh(bi => bi.parentId)
				                        .AutoRefresh(bi => bi.sortNumber)
				                        .Filter(bi => bi.parentId == p.Id, true)
				                        .Transform(bi => loc.ResolveVM(bi) as IBidItemVM)
				                        .SortDocumentSet<IBidItemVM>(sortComparer);
	        }
	        catch (Exception e)
	        {
		        ErrorServiceFactory.Current.SendAsync(e);
	        }

	        return DocumentSet<IBidItemVM>.Empty();
        }

        /// <summary>
        /// Get a DocumentSet list of the groups and parts that belong to this BidGroup
        /// </summary>
        /// <param name="g"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static DocumentSet<IBidItem> Children(this bidGroup g,ILocator loc)
        {
	        return GroupsAndParts(g, loc);
        }

        /// <summary>
        /// Get the groups and parts in this price
        /// </summary>
        /// <param name="p"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static DocumentSet<IBidItem> Children(this bidPrice p, ILocator loc)
        {
	        return GroupsAndParts(p, loc);
        }

        /// <summary>
        /// Specifically get the bidPrice children. 
        /// Used because IBidItem query is too broad in the DocEdit
        /// </summary>
        /// <param name="p"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static DocumentSet<IBidItem> Children(this bid p,ILocator loc)
        {
	        try
	        {
		        // Queries only bidPrice documents whose parentId is the bid's Id; a bid that is
		        // not an IDocument gets an empty set.
		        if (p is IDocument doc)
		        return doc.CacheDocumentSet<bidPrice, IBidItem>(a => a.parentId == p.Id, loc);
	        }
	        catch (Exception e)
	        {
		        ErrorServiceFactory.Current.SendAsync(e);
	        }

	        return DocumentSet<IBidItem>.Empty();
        }

        public static IObservable<IChangeSet<IBidItem, string>> CacheChildren(this bid p, ILocator loc)
        {
	        try
	        {
		        // Returns a raw change-set stream of the bid's prices; null, not an empty stream,
		        // is returned when the bid is not an IDocument or the query throws.
		        if (p is IDocument doc)
		        return p.CacheObservableSet<bidPrice, IBidItem>(a => a.parentId == p.Id, loc);
	        }
	        catch (Exception e)
	        {
		        ErrorServiceFactory.Current.SendAsync(e);
	        }

	        return null;
        }

         private static IObservable<IChangeSet<IBidItem, string>> emptyset = new SourceCache<IBidItem, string>(bi => bi.Id).Connect();
         
        /// <summary>
        /// Get the children of a IDocumentVM that wraps any bid item (bid, price, group, part, link, or nest)
        /// </summary>
        /// <param name="bi"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
         public static DocumentSet<IBidItem> Children(this IBidItem bi, ILocator loc)
         {
	         try
	         {
				 // A view model is unwrapped to its document and passed back through this same
				 // dispatch; bidPart has no branch, so a part, like any unlisted type, yields an
				 // empty set.
				 if (bi is IDocumentVM bvm && bvm.Document is IBidItem item)
					return item.Children(loc);
				 else if (bi is bid p)
					return p.Children(loc);
				 else if (bi is bidPrice a)
					 return a.Children(loc);
				 else if (bi is bidGroup g)
					return g.Children(loc);
				else if (bi is bidNest n)
					return n.Children(loc);
				else if (bi is bidItemLink l)
					return l.Children(loc);
	         }
	         catch (Exception e)
	         {
		         ErrorServiceFactory.Current.SendAsync(e);
	         }

	         return DocumentSet<IBidItem>.Empty();
        }

         /// <summary>
         /// Get Children of nested rect group
         /// </summary>
         /// <param name="n"></param>
         /// <param name="loc"></param>
         /// <returns></returns>
         public static DocumentSet<IBidItem> Children(this bidNest n,ILocator loc)
         {
	         try
	         {
		         // Same query as GroupsAndParts, keyed on the nest's Id.
		         if (n != null)
					 return n.CacheCombinedSet<IBidItem>(loc,
					                         [typeof(bidGroup), typeof(bidPart),
					                         typeof(bidItemLink), typeof(bidNest)])
				                         .AutoRefresh(bi => bi.parentId)
				                         .Filter(bi => bi.parentId == n.Id, true)
				                         .DocumentSet<IBidItem>();
	         }
	         catch (Exception e)
	         {
		        ErrorServiceFactory.Current.SendAsync(e);
			 }

	         return DocumentSet<IBidItem>.Empty();
        }

         public static DocumentSet<IBidItem> Children(this bidItemLink n, ILocator loc)
         {
	         try
	         {
		         // Same query as GroupsAndParts, keyed on the link's Id.
		         if (n != null)
					 return n.CacheCombinedSet<IBidItem>(loc,
					                         [typeof(bidGroup), typeof(bidPart),
					                         typeof(bidItemLink), typeof(bidNest)])
				                         .AutoRefresh(bi => bi.parentId)
				                         .Filter(bi => bi.parentId == n.Id, true)
				                         .DocumentSet<IBidItem>();
	         }
	         catch (Exception e)
	         {
		         ErrorServiceFactory.Current.SendAsync(e);
	         }

	         return DocumentSet<IBidItem>.Empty();
        }

        /// <summary>
        /// Null when the part's parentId names a price rather than a group.
        /// </summary>
        public static bidGroup Group(this bidPart p, ILocator loc) => loc.CacheItem<bidGroup>(p.parentId);

        public static basePrice Price(this bidPart p, ILocator loc)
        {
	        // Null when the part has neither a price nor a group parent.
	        var parent = p.Parent(loc);
	        return parent?.Price(loc);
        }

        public static sovPrice Price(this ISOV p, ILocator loc)
        {
	        // Climbs through parents until an sovPrice is reached; null once a parent is not an
	        // ISOV.
	        if (p is sovPrice price)
		        return price;
	        if (p.Parent(loc) is ISOV sov)
		        return sov.Price(loc);
	        return null;
        }

        /// <summary>
        /// Get the summary values for a bid Part. Material rates must be passed in.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="rates"></param>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static RecalcSummary Summary(this bidPart p, BidRates rates, ILocator loc)
        {
	        var s = new RecalcSummary();
	        // An inactive part contributes an empty summary.
	        if (!p.IsActive) return s;

	        ProcessSummary(p, s, rates, loc);
			return s;
        }

        public static void ProcessSummary(this IBasePart p, RecalcSummary s, BidRates rates, ILocator loc)
        {
	        try
	        {
		        s.IsFob = p.IsFob(loc);
		        // The bucket is chosen by an exact, case-sensitive match on type, with several
		        // spellings accepted for some buckets; each case sets its bucket from totalcost,
		        // and unmatched types are costed as material.
		        switch (p.type)
		        {
			        case "ManualDetailing":
			        case "Detailing":
				        s.ManualDetailing = p.totalcost;
				        break;
			        case "Profit":
				        s.ManualProfit = p.totalcost;
				        break;
			        case "Painting":
				        s.Painting = p.totalcost;
				        break;
			        case "Sublet":
				        s.Sublet = p.totalcost;
				        break;
			        case "Field Trips":
			        case "FieldTrips":
				        s.FieldTrips = p.totalcost;
				        break;
			        case "Delivery":
				        s.Delivery = p.totalcost;
				        break;
			        case "Rental":
			        case "Forklift":
			        case "ScissorLift":
			        case "Scissor Lift":
				        s.Rental = p.totalcost;
				        break;
			        case "Crane":
				        s.Crane = p.totalcost;
				        break;
			        case "TravelSub":
			        case "Travel/Sub":
				        s.TravelSub = p.totalcost;
				        break;
			        case "Misc":
				        s.Misc = p.totalcost;
				        break;
			        case "Buyout":
				        s.Buyout = p.totalcost;
				        break;
			        case "Material":
				        s.Material = p.totalcost;
				        break;
			        case "Galvanize":
				        s.Galvanize = p.totalcost;
				        break;
			        case "Adjustment":
				        s.Adjustment = p.totalcost;
				        break;
			        // Hours and cost are recomputed before being added, e.g. quan 4 at fieldMinPer
			        // 90 gives 6 hours, and at costper 50 a total cost of 300.
			        case "Field Labor":
			        case "FieldLabor":
				        p.UpdateFieldHours(p.fieldMinPer);
				        p.SetTotalCost(p.fieldhours * p.costper);
				        s.AddFieldHours(new HoursRate(p.costper, p.fieldhours));
				        break;
			        case "ShopLabor":
			        case "Shop Labor":
				        // Same as field labor but from minPer into hours.
				        p.UpdateShopHours(p.minPer);
				        p.SetTotalCost(p.hours*p.costper);
				        s.AddShopHours(new HoursRate(p.costper,p.hours));
				        break;
			        case "Tax":
				        // Tax goes to the FOB bucket or the install bucket depending on whether
				        // the part is FOB.
				        if (p.IsFob(loc))
					        s.ManualFobTax = p.totalcost;
				        else s.ManualInstallTax = p.totalcost;
				        break;
			        default:
				        DefaultMaterial(p, s, rates, loc);
				        break;
		        }
	        }
	        catch (Exception e)
	        {
		        ErrorServiceFactory.Current.SendAsync(e);
	        }
        }

        private static void DefaultMaterial(IBasePart p, RecalcSummary s, BidRates rates, ILocator loc)
        {
	        var nested = p.IsNested(loc);
	        // A nested part reports the combined cost of the parts nested with it instead of its
	        // own totalcost, and its weight goes to NestedWeight.
	        if (nested)
	        {
		        s.NestedMaterial = p.NestedCost(loc);
		        s.NestedWeight = p.weight;
	        }
	        else
	        {
		        s.Material = p.totalcost;
		        s.Weight = p.weight;
	        }

	        // Refreshed before reading so the summary uses the part's current weight.
	        p.UpdateGalvTotal(loc);
	        s.Galvanize = p.galvanizeTotal;
	        s.AddShopHours( p.hours, p.hoursType, rates);

	        s.AddFieldHours(p.fieldhours, p.fieldhoursType, rates);
        }

        /// <summary>
        /// Sums totalcost over the parts the nest reports as nested with p; 0 when no nest is
        /// found.
        /// </summary>
        public static decimal NestedCost(this IBasePart p, ILocator loc) =>
	        p.Nest(loc)?.NestedParts(p)
		        .Sum(p2 => p2.totalcost) ?? 0.0m;

        public static bool IsNested(this IBasePart p, ILocator loc) =>
	        p.Nest(loc)?.IsNested(p) == true;

        /// <summary>
        /// Uses the first calcNest among the item's own calculation children, otherwise climbs to
        /// the parent calculation; null at the top of the tree or when a parent is not an
        /// ICalculation.
        /// </summary>
        public static Nest Nest(this ICalculation bi, ILocator loc)
        {
	        if (bi == null) return null;
	        // The children set is disposed once the lookup is done.
	        using var nests = bi.CalcChildren<calcNest>(loc);
	        if (nests.Count > 0)
		        return nests.FirstOrDefault();
	        return bi.CalcParent(loc)?.Nest(loc);
        }

        public static ICalculation CalcParent(this ICalculation calc, ILocator loc) => 
                                calc.Parent(loc) as ICalculation;

		/// <summary>
		/// Get the parent Bid
		/// </summary>
		/// <param name="p"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static bid Bid(this IBidPart p, ILocator loc) => loc.CacheItem<bid>(p.bidId);

		/// <summary>
		/// Get the parent bidPrice
		/// </summary>
		/// <param name="p"></param>
		/// <param name="loc"></param>
		/// <returns></returns>
		public static bidPrice MainPrice(this IBidPart p, ILocator loc) =>
							loc.CacheItem<bidPrice>(p.priceId);

		public static bidPart Copy(this bidPart part) =>
										DocumentCopier.CloneNew(part);

        /// <summary>
        /// Update h/q/w/s/c with their new per values
        /// </summary>
        /// <param name="p"></param>
        /// <param name="loc"></param>
        public static async Task UpdateCalculateValues(this IBasePart p, ILocator loc)
        {
	        // Skipped while the part is being deserialized, so loading does not recalculate stored
	        // values.
	        if (p.IsDeserializing) return;
	        int oldQuan = p.quan;
	        bool outerCost = p.CalcCost;
	        // CalcCost is forced on for the quantity update and restored in finally, so the
	        // caller's setting comes back even when UpdateQuan throws.
	        p.CalcCost = true;
	        try
	        {
		        await p.UpdateQuan(p.quanPer,loc);
	        }
	        finally
	        {
		        p.CalcCost = outerCost;
	        }
	        // A changed quantity clears a manual subtotal, since it no longer matches the new
	        // quantity.
	        if (p.quan != oldQuan && p is IManualSubtotal manualSubtotal)
		        manualSubtotal.manualSubtotal = false;

	        p.UpdateShopHours(p.minPer);
	        p.UpdateFieldHours(p.fieldMinPer);
	        var cache = loc.Resolve<IMTypeMSizeCache>();

	        var catalog = await p.FindMSizeAsync(cache);
	        if (catalog != null)
		        p.UpdateWeightSf(catalog);

	        int quan = p.quan;
	        // Because && binds tighter than ||, this is true when no catalog entry exists, or when
	        // the weight is manual and weightPer is zero or less.
	        bool catalogWeight = catalog == null ||
	                             (p != null && p.manualWeight)
	                             && p.weightPer <= 0;
	        // Scales existing weight and square feet by new over old quantity, e.g. oldQuan 4 and
	        // quan 6 give a ratio of 1.5, turning weight 200 into 300.
	        if (oldQuan > 0 && quan != oldQuan && catalogWeight)
	        {
		        decimal oldValue = quan;
		        decimal newValue = oldQuan;
		        decimal ratio = oldValue / newValue;

		        if (p.squarefeet is {} sf && sf > 0)
						p.squarefeet = sf * ratio;
		        if (p.weight > 0)
			        p.weight *= ratio;
	        }
	        p.UpdateGalvTotal(loc);
	        p.CalculateTotalCost();
        }

        /// <summary>
        /// Parts that are not editable keep their stored galvanize total.
        /// </summary>
        public static void UpdateGalvTotal(this IBasePart p, ILocator loc)
        {
	        if (!p.IsEditable)
		        return;

	        // An explicit per-weight galvanize cost takes precedence over the rate from
	        // GalvanizeRate, e.g. 0.25 times weight 1000 gives 250; parts that are not galvanized
	        // get 0.
	        if (p.galvanize > (decimal)0.0)  // Gavanizing cost / weight
	        {
		        p.galvanizeTotal = p.galvanize * p.weight;
	        }
	        else if (p.IsGalvanized(loc))
	        {
		        p.galvanizeTotal = p.GalvanizeRate(loc) * p.weight;
	        }
	        else p.galvanizeTotal = 0.0m;
        }

        /// <summary>
        /// Update field hours based on the Quan and the fieldHours field
        /// </summary>
        /// <param name="p"></param>
        /// <param name="minutes">Use the fieldMinPer property to calc field hours</param>
		public static void UpdateFieldHours(this IBasePart p, decimal minutes)
        {
	        if (!p.IsEditable) return;
	        // Minutes per piece times quantity, in hours, e.g. quan 3 at 20 minutes gives 1 hour.
	        p.fieldhours = p.quan * minutes / 60.0m;
        }

        public static void UpdateShopHours(this IBasePart p, decimal minutes)
        {
	        if (!p.IsEditable) return;
	        p.hours = p.quan * minutes / 60.0m;
        }

        public static async Task UpdateQuan(this IBasePart p, int value,ILocator loc)
        {
	        if (!p.IsEditable)
		        return;

	        // Inside a group the per-value is multiplied by the group's total quantity, e.g.
	        // totalquan 5 and value 2 give 10; directly under a price it is used as is; any other
	        // parent leaves quan unchanged.
	        var o = p.Parent(loc);
	        if (o is IBaseGroup group)
		        await p.SetQuan(group.totalquan * value,loc);
	        else if (o is IBasePrice)
		        await p.SetQuan(value,loc);
        }

        /// <summary>
        /// Get the parent of a SOV item/group/header/price. The parent is set in the property parentId
        /// </summary>
        /// <param name="sov"></param>
        /// <param name="loc"></param>
        /// <returns></returns>

        public static ISOV SOVParent(this ISOV sov, ILocator loc) => loc.CacheItem(sov.parentId) as ISOV;

        /// <summary>
        /// Untyped cache lookup by parentId; callers cast the result.
        /// </summary>
        public static object Parent(this IBasePart p, ILocator loc) => loc.CacheItem(p.parentId);
    }
}
