/*
 * Recomputes cost totals across a tree of calculation documents held in the store. A run first
 * indexes the in-scope calculations by id and by parent id. It then recalculates the given item
 * and all of its descendants depth-first, covering quantities, hours, galvanizing, nests and
 * links, and re-sums each ancestor up to the root from the totals its children have stored. Rates,
 * FOB, galvanized state, resale and price id are inherited by walking parent links through the
 * index. Because the indexes are shared instance state, BuildIndexes must run before any Parent or
 * Children lookup.
 */
using System.Diagnostics.CodeAnalysis;
using Cards.Services;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Documents
{
   public class MaterialPartCalculator
   {
      private IStoreItems _rep;
      private IMTypeMSizeCache _cache;
      /// <summary>
      /// Maps a parent id to its child calculations, with root items under the key noparent;
      /// rebuilt on each run together with _items.
      /// </summary>
      IDictionary<string, List<ICalculation>> _children;
      IDictionary<string, ICalculation> _items;
      private IErrorService _errs;
      /// <summary>
      /// The error service comes from the store, and errors raised during processing are sent there
      /// instead of being thrown to callers.
      /// </summary>
      public MaterialPartCalculator(IStoreItems rep, IMTypeMSizeCache cache)
      {
         _errs = rep.ErrorService();
         _rep = rep;
         _cache = cache;
      }
      [MemberNotNull(nameof(_children), nameof(_items))]
      public async Task Process(ICalculation item)
      {
         try
         {
            var doc = AsCalculation(item);
            if (doc == null) { return; }
            // Part weights are recalculated against this cache, so it must finish loading first.
            await _cache.Loading();
            // Indexes must exist before Recalculate, because every parent and child lookup goes
            // through them.
            BuildIndexes(doc);
            await Recalculate(doc);
            // Ancestors are re-summed from their children's stored totals without recalculating
            // the siblings.
            FastRecalculateUp(doc); // force update to parent all the way to the top of the chain
         }
         catch (Exception e) { await _errs.SendAsync(e); }
         finally
         {
            _children ??= new Dictionary<string, List<ICalculation>>();
            _items ??= new Dictionary<string, ICalculation>();
         }
      }
      [MemberNotNull(nameof(_children), nameof(_items))]
      public async Task ProcessPartial(ICalculation item)
      {
         try
         {
            var doc = AsCalculation(item);
            if (doc == null) { return; }
            await _cache.Loading();
            BuildIndexes(doc);
            await Recalculate(doc);
            FastRecalculateUp(doc); // force update to parent all the way to the top of the chain
         }
         catch (Exception e) { await _errs.SendAsync(e); }
         finally
         {
            _children ??= new Dictionary<string, List<ICalculation>>();
            _items ??= new Dictionary<string, ICalculation>();
         }
      }
      /// <summary>
      /// Example: A with no parent and B with parentId A give _children {noparent:[A], A:[B]} and
      /// _items {A, B}. A duplicate Id makes ToDictionary throw, and Process reports that error.
      /// </summary>
      private void BuildIndexes(ICalculation root)
      {
         var scopeId = ResolveScopeId(AsCalculation(root));
         var all = GetScopedCalculations(scopeId).ToList();
         _children = all.GroupBy(x => x.parentId ?? "noparent")
                        .ToDictionary(x=> x.Key, x => x.ToList());
         _items = all.ToDictionary(x => x.Id, x => x);
      }

      /// <summary>
      /// An item is ICalculation, or an ICalculationVM whose wrapped document supplies one.
      /// </summary>
      protected static ICalculation? AsCalculation(ICalculation? item)
      {
         // The view case is tested first, so a view is unwrapped even if it is also a calculation;
         // a Document that is not a calculation yields null.
         return item switch
         {
            ICalculationVM view => view.Document as ICalculation,
            ICalculation calc => calc,
            _ => null
         };
      }
      /// <summary>
      /// A null scope means every calculation in the store is indexed.
      /// </summary>
      protected virtual string? ResolveScopeId(ICalculation? item)
      {
         return null;
      }
      /// <summary>
      /// Consulted only when the scope id is not empty.
      /// </summary>
      protected virtual bool IncludeCalculation(ICalculation calc, string? scopeId)
      {
         return true;
      }
      private IEnumerable<ICalculation> GetScopedCalculations(string? scopeId)
      {
         var rep = _rep.AllItems().OfType<ICalculation>();
         if (scopeId.IsEmpty()) { return rep; }
         return rep.Where(c=> IncludeCalculation(c, scopeId));

      }
      private IEnumerable<ICalculation> NoParent()
      {
         return _children.TryGetValue("noparent", out var all) ? all : [];

      }
      /// <summary>
      /// At each level the parent's total is its children's stored totals plus its own summary;
      /// credit sign, price type multiplier and rounding are then applied in the same way as in
      /// Recalculate.
      /// </summary>
      public void FastRecalculateUp(ICalculation calc)
      {
         var parent = Parent(calc);
         if (parent != null)
         {
            UpdatePriceId(parent);
            var total = ReAddCalculations(parent);
            total += GetSummary(parent);
            // Only positive totals flip: a credit total of 100 becomes -100, while -100 stays
            // unchanged.
            if (parent is IMaybeCredit credit && credit.IsCredit && total.Total > 0.0m)
            {
               total *= -1;
            }
            if (parent is IBasePrice pp)
            {
               if (pp.PriceType is bidPriceType type) { total *= type; }
               if (pp.RoundPrice) { total.Round(); }
            }
            parent.Calculation = total;
            FastRecalculateUp(parent);
         }
      }
      /// <summary>
      /// Adds the stored totals of active children. Under a bid, prices not included in the base
      /// are skipped, and children with RoundPrice are rounded before they are added.
      /// </summary>
      private BidCalculation ReAddCalculations(ICalculation calc)
      {
         var children = Children(calc);
         var total = new BidCalculation();
         foreach (var item in children)
         {
            var cost = item.Calculation;
            if (item.IsActive)
            {
               if (calc is IBid && item is IBidPrice cp && cp.IncludeInBase == false) { continue; }
               if (item is IRoundPrice pp && pp.RoundPrice) { cost.Round(); }
               total += cost;
            }
         }
         // Groups record the field and shop hours summed from their children.
         if (calc is IBaseGroup sbg)
         {
            sbg.childFieldHours = total.FieldTotalHours;
            sbg.childShopHours = total.ShopTotalHours;
         }
         return total;
      }
      /// <summary>
      /// Nests and links return their own totals before any quantity or summary work is done; other
      /// items fix the quantities of their whole subtree first, then add their recalculated
      /// children and their own summary.
      /// </summary>
      private async Task<BidCalculation> Recalculate(ICalculation? calc)
      {
         if (calc == null) { return new BidCalculation(); }
         UpdatePriceId(calc);
         if (calc is ICalcNest nest)
         {
            return await RecalculateNest(nest);
         }
         if (calc is IBaseLink link)
         {
            return await RecalculateLink(link);
         }
         // Runs before the children are costed, so child costs use the updated multiplied
         // quantities.
         await VerifyQuantity(calc);
         var total = new BidCalculation()
                     + await RecalculateChildren(calc)
                     + GetSummary(calc);
         if (calc is IMaybeCredit credit && credit.IsCredit && total.Total > 0.0m)
         {
            total *= -1;
         }
         if (calc is IBasePrice pp)
         {
            if (pp.PriceType is bidPriceType type) { total *= type; }
            if (pp.RoundPrice) { total.Round(); }
         }
         calc.Calculation = total;
         // Job type reads the Calculation just stored, so it is set after it.
         if (calc is IBasePrice bp) { UpdateJobType(bp); }
         return total;
      }
      /// <summary>
      /// Every result in Results adds its price and weight to the total; an inactive nest stores
      /// an empty total.
      /// </summary>
      private async Task<BidCalculation> RecalculateNest(ICalcNest nest)
      {
         var total = new BidCalculation();
         if (nest.IsActive)
         {
            foreach (var n in nest.Results)
            {
               total.Fob.NestedMaterial += n.FobPrice();
               total.Install.NestedMaterial += n.InstallPrice();
               total.Fob.NestedWeight += n.FobWeight();
               total.Install.NestedWeight += n.InstallWeight();
            }
         }
         nest.Calculation = total;
         return total;
      }
      private async Task<BidCalculation> RecalculateLink(IBaseLink link)
      {
         // The linked item is recalculated in place; the link stores and returns the multiplied
         // total.
         var total = link.IsActive
                        ? (await Recalculate(GetLinkedItem(link))) ?? new()
                        : new BidCalculation();
         link.Calculation = total * link.multiplier;
         return link.Calculation;
      }
      private ICalculation GetLinkedItem(IBaseLink link)
      {
         return GetItem(link.linkId);
      }
      /// <summary>
      /// The dictionary indexer throws KeyNotFoundException for an id outside the index, for
      /// example a link to an item out of scope; the enclosing catch reports it.
      /// </summary>
      private ICalculation GetItem(string id)
      {
         return _items[id];
      }
      /// <summary>
      /// Each child receives rates from calc and is then fully recalculated, inactive ones
      /// included, but only active children count toward the sum.
      /// </summary>
      private async Task<BidCalculation> RecalculateChildren(ICalculation? calc)
      {
         var total = new BidCalculation();
         try
         {
            if (calc != null)
            {
               var children = Children(calc);
               foreach (var child in children)
               {
                  BidCalculationEX.UpdateRates(child, calc);
                  var cost = await Recalculate(child);
                  if (child.IsActive)
                  {
                     if (calc is IBid && child is IBidPrice cp && cp.IncludeInBase == false) { continue; }
                     if (child is IRoundPrice pp && pp.RoundPrice) { cost.Round(); }
                     total += cost;
                  }
               }
               if (calc is IBaseGroup sbg)
               {
                  sbg.childFieldHours = total.FieldTotalHours;
                  sbg.childShopHours = total.ShopTotalHours;
               }
            }
         }
         catch (Exception e) { await _errs.SendAsync(e); }
         return total;
      }
      /// <summary>
      /// Combines the item's own part or group costs, priced at inherited rates, with automatic
      /// costs added from those same rates.
      /// </summary>
      public RecalcSummary GetSummary(ICalculation calc)
      {
         var rates = GetRates(calc);
         var sum = Summary(calc, rates);
         sum.AddAutoCosts(rates);
         return sum; // costs are in sub parts and children
      }
      /// <summary>
      /// An item that is both a part and a group is processed by both passes, and the group pass
      /// runs second, overwriting IsFob.
      /// </summary>
      private RecalcSummary Summary(ICalculation calc, BidRates rates)
      {
         RecalcSummary sum = new();
         if (calc is IBasePart p)
         {
            ProcessSummary(p, sum, rates);
         }
         if (calc is IBaseGroup s)
         {
            ProcessSummary(s, sum, rates);
         }
         return sum;
      }
      /// <summary>
      /// Group hours are per unit and are scaled by totalquan: 2 shop hours on a group with
      /// totalquan 5 add 10 hours.
      /// </summary>
      private void ProcessSummary(IBaseGroup grp, RecalcSummary sum, BidRates rates)
      {
         sum.IsFob = IsFob(grp);
         var  shopHours= grp.ResolveShopHours();
         var  fieldHours= grp.ResolveFieldHours();
         sum.AddShopHours(shopHours.Hours * grp.totalquan, shopHours.HoursType, rates);
         sum.AddFieldHours(fieldHours.Hours * grp.totalquan, fieldHours.HoursType, rates);
      }
      /// <summary>
      /// True if the item or any ancestor is an IJustFob with fob set; false for null or once the
      /// root is passed.
      /// </summary>
      private bool IsFob(ICalculation? bi)
      {
         if (bi != null)
         {
            if (bi is IJustFob fp && fp.fob) { return true; }
            var parent = Parent(bi);
            if (parent != null)
            { return IsFob(parent); }
         }
         return false;
      }
      /// <summary>
      /// The part's type string picks which summary slot receives totalcost, with several spellings
      /// sharing a slot; any unrecognized type is treated as material.
      /// </summary>
      private void ProcessSummary(IBasePart p, RecalcSummary s, BidRates rates)
      {
         try
         {
            s.IsFob = IsFob(p);
            switch (p.type)
            {
               case "ManualDetailing":
               case "Detailing": s.ManualDetailing = p.totalcost; break;
               case "Profit": s.ManualProfit = p.totalcost; break;
               case "Painting": s.Painting = p.totalcost; break;
               case "Sublet": s.Sublet = p.totalcost; break;
               case "Field Trips":
               case "FieldTrips": s.FieldTrips = p.totalcost; break;
               case "Delivery": s.Delivery = p.totalcost; break;
               case "Rental":
               case "Forklift":
               case "ScissorLift":
               case "Scissor Lift": s.Rental = p.totalcost; break;
               case "Crane": s.Crane = p.totalcost; break;
               case "TravelSub":
               case "Travel/Sub": s.TravelSub = p.totalcost; break;
               case "Misc": s.Misc = p.totalcost; break;
               case "Buyout": s.Buyout = p.totalcost; break;
               case "Material":
                  s.Material = p.totalcost;
                  break;
               case "Galvanize": s.Galvanize = p.totalcost; break;
               case "Adjustment": s.Adjustment = p.totalcost; break;
               case "Field Labor":
               case "FieldLabor":
                  p.UpdateFieldHours(p.fieldMinPer); // make sure fieldRate is correct
                  // Labor cost is recomputed as hours times cost per hour, for example 4 hours at
                  // 50 gives 200.
                  p.SetTotalCost(p.fieldhours * p.costper);
                  s.AddFieldHours(new HoursRate(p.costper, p.fieldhours));
                  break;
               case "ShopLabor":
               case "Shop Labor":
                  p.UpdateShopHours(p.minPer); // make sure shopRate is correct
                  p.SetTotalCost(p.hours * p.costper);
                  s.AddShopHours(new HoursRate(p.costper, p.hours));
                  break;
               // Tax goes to the FOB or install tax slot depending on whether the part or an
               // ancestor is FOB.
               case "Tax": if (IsFob(p)) { s.ManualFobTax = p.totalcost; } else { s.ManualInstallTax = p.totalcost; } break;
               default: DefaultMaterial(p, s, rates); break;
            }
         }
         catch (Exception e) { _errs.SendAsync(e); }
      }
      /// <summary>
      /// A nested part takes its cost from the nest instead of its own totalcost; in both cases the
      /// weight comes from the part.
      /// </summary>
      private void DefaultMaterial(IBasePart p, RecalcSummary s, BidRates rates)
      {
         if (!IsNested(p))
         {
            s.Material = p.totalcost;
            s.Weight = p.weight;
         }
         else // is nested material
         {
            s.NestedMaterial = NestedCost(p);
            s.NestedWeight = p.weight;
         }
         // The galvanize total is refreshed before it is copied into the summary.
         UpdateGalvTotal(p);
         s.Galvanize = p.galvanizeTotal;
         s.AddShopHours(p.hours, p.hoursType, rates);
         s.AddFieldHours(p.fieldhours, p.fieldhoursType, rates);
      }
      /// <summary>
      /// Non-editable parts keep their stored galvanizeTotal. The part's own galvanize rate wins,
      /// so 0.5 with weight 100 gives 50; otherwise the inherited galvanized flag and rate apply.
      /// </summary>
      private void UpdateGalvTotal(IBasePart p)
      {
         if (p.IsEditable)
         {
            if (p.galvanize > 0)
            {
               p.galvanizeTotal = p.galvanize * p.weight;
            }
            else if (IsGalvanized(p))
            {
               p.galvanizeTotal = GalvanizeRate(p) * p.weight;
            }
            else
            {
               p.galvanizeTotal = 0;
            }
         }
      }
      /// <summary>
      /// AUTO defers to the parent; an AUTO chain that reaches past the root, or a null item,
      /// yields false.
      /// </summary>
      private bool IsGalvanized(ICalculation? p)
      {
         return p?.Galvanized switch
         {
            AUTO.YES => true,
            AUTO.NO => false,
            AUTO.AUTO => IsGalvanized(Parent(p)),
            _ => false
         };
      }
      /// <summary>
      /// The nearest item with useDifferentRates supplies galvRate; if there is none, the root's
      /// rates apply, or 0 when the root has no rates.
      /// </summary>
      private decimal GalvanizeRate(ICalculation item)
      {
         var calc = item;
         if (calc != null)
         {
            var rate = calc.Rates;
            if (rate != null && rate.useDifferentRates) { return calc.Rates.galvRate; }
            var parent = Parent(calc);
            if (parent != null)
            {
               return GalvanizeRate(parent);
            }
            if (calc.Rates != null)
            {
               return calc.Rates.galvRate;
            }
         }
         return 0;
      }
      /// <summary>
      /// Sums totalcost over what the nearest nest's NestedParts returns for p; 0 when no nest is
      /// found.
      /// </summary>
      private decimal NestedCost(IBasePart p)
      {
         var nest = Nest(p);
         if (nest == null) { return 0; }
         return nest.NestedParts(p).Sum(p2 => p2.totalcost);
      }
      private bool IsNested(IBasePart p)
      {
         var nest = Nest(p);
         return nest?.IsNested(p) ?? false;
      }
      /// <summary>
      /// Looks for an INest among the item's children, then among each ancestor's children, and the
      /// first one in list order wins.
      /// </summary>
      private INest? Nest(ICalculation? bi)
      {
         if (bi == null) { return null; }
         var nests = Children(bi).OfType<INest>().ToList();
         if (nests.Count > 0) { return nests.FirstOrDefault(); }
         return Nest(Parent(bi));
      }
      /// <summary>
      /// Walks up to the nearest item with useDifferentRates set; if none is found, the root's
      /// Rates are used, or new defaults when those are null.
      /// </summary>
      private BidRates GetRates(ICalculation calc)
      {
         BidRates ProcessRates(BidRates? rates)
         {
            return rates ?? calc.Rates ?? new();
         }
         if (calc is null) { return new(); }
         if (calc.Rates?.useDifferentRates ?? false) { return calc.Rates; }
         var parent = Parent(calc);
         if (parent != null)
         {
            return ProcessRates(GetRates(parent));
         }
         return ProcessRates(null);
      }
      private void UpdateJobType(IBasePrice bp)
      {
         bp.JobType = CalculateJobType(bp);
      }

      /// <summary>
      /// Resale anywhere up the tree wins, then the item's own fob flag, then whichever of the FOB
      /// and install totals is non-zero; an empty string means both are zero or an error occurred.
      /// </summary>
      private string CalculateJobType(IBasePrice a)
      {
         try
         {
            if (IsResale(a)) { return "Resale"; }
            if (a.fob) { return "FOB"; }
            var hasFob = false;
            var hasInstall = false;
            if (a.Calculation.Fob.Total != 0) { hasFob = true; }
            if (a.Calculation.Install.Total != 0) { hasInstall = true; }
            if (hasFob && hasInstall) { return "FOB/Install"; }
            if (hasFob) { return "FOB"; }
            if (hasInstall) { return "Install"; }
         }
         catch (Exception e) { _errs.SendAsync(e); }
         return "";
      }
      /// <summary>
      /// Stops at the first top-level item and uses its resale flag instead of continuing upward.
      /// </summary>
      private bool IsResale(ICalculation? calc)
      {
         if (calc is null) { return false; }
         if (calc is IResale pp && pp.resale) { return true; }
         if (calc is ITopLevel t1) { return t1.resale; }
         return IsResale(Parent(calc));
      }
      /// <summary>
      /// A group with quan 0 has totalquan cleared before it is recomputed; groups then recurse
      /// into their descendants, while parts recompute quantity, hours and weight.
      /// </summary>
      private async Task VerifyQuantity(ICalculation? calc)
      {
         if (calc is IBaseGroup grp)
         {
            if (grp.quan == 0 && grp.totalquan != 0)
            {
               grp.totalquan = 0;
            }
            await UpdateTotalQuan(grp);
            await VerifyDescendantQuantities(grp);
         }
         else if (calc is IBasePart mat)
         {
            await UpdateFullCalculation(mat);
         }
      }
      /// <summary>
      /// Applies the same group and part handling to every descendant, depth-first.
      /// </summary>
      private async Task VerifyDescendantQuantities(ICalculation? calc)
      {
         if (calc != null)
         {
            foreach (var child in Children(calc))
            {
               if (child is IBaseGroup grp)
               {
                  if (grp.quan == 0 && grp.totalquan != 0)
                  {
                     grp.totalquan = 0;
                  }
                  await UpdateTotalQuan(grp);
                  await VerifyDescendantQuantities(grp);
               }
               else if (child is IBasePart mat)
               {
                  await UpdateFullCalculation(mat);
               }
            }
         }
      }
      private async Task UpdateFullCalculation(IBasePart mat)
      {
         // Captured before the update so the weight recalculation receives both the old quantity
         // and the new one.
         var previousQuan = mat.quan;
         await UpdateTotalQuan(mat);
         mat.UpdateShopHours(mat.minPer);
         mat.UpdateFieldHours(mat.fieldMinPer);
         await BidPartWeight.RecalculateAsync(mat, _cache, previousQuan);
      }
      private async Task UpdateTotalQuan(IBaseGroup grp)
      {
         grp.totalquan = TotalQuan(grp);
      }
      /// <summary>
      /// Sets quan with CalcCost forced on and restores the previous flag even if the setter
      /// throws. An unchanged quantity returns early; a changed one clears a manual subtotal.
      /// </summary>
      private async Task UpdateTotalQuan(IBasePart grp)
      {
         var total = TotalQuan(grp);
         if (grp.quan == total) { return; }
         var calc = grp.CalcCost;
         grp.CalcCost = true;
         try
         {
            grp.quan = total;
         }
         finally
         {
            grp.CalcCost = calc;
         }
         if (grp is IManualSubtotal ms)
         {
            ms.manualSubtotal = false;
         }
      }
      /// <summary>
      /// Multiplies quan by each ancestor group's quan: 2 under 3 under a root group of 4 gives 24.
      /// A parent that is not a group, or no parent, counts as 1 and ends the chain.
      /// </summary>
      private int TotalQuan(IBaseGroup grp)
      {
         var prtQty = Parent(grp) is IBaseGroup prt
                       ? TotalQuan(prt)
                       : 1;
         return grp.quan * prtQty;
      }
      /// <summary>
      /// A part's total is quanPer times its parent group's total, so quanPer 5 under a group
      /// totaling 24 gives 120.
      /// </summary>
      private int TotalQuan(IBasePart prt)
      {
         int prtQty = Parent(prt) is IBaseGroup grp
                        ? TotalQuan(grp)
                        : 1;
         return prt.quanPer * prtQty;
      }
      /// <summary>
      /// Null when there is no parent id or the parent lies outside the indexed scope, which stops
      /// every upward walk at that point.
      /// </summary>
      private ICalculation? Parent(ICalculation? calc)
      {
         if (calc != null)
         {
            var pid = calc.parentId;
            if (pid != null && _items.TryGetValue(pid, out var parent))
            {
               return parent;
            }
         }
         return null;
      }
      /// <summary>
      /// Returns the indexed list itself, or an empty list when the item has no children.
      /// </summary>
      private IList<ICalculation> Children(ICalculation calc)
      {
         if (calc !=null )
         {
            var pid = calc.Id;
            if (pid != null && _children.TryGetValue(pid, out var children))
            {
               return children;
            }
         }
         return [];
      }
      /// <summary>
      /// Items other than bids and prices take the id of their nearest bidPrice ancestor, set only
      /// when one is found and it differs.
      /// </summary>
      private void UpdatePriceId(ICalculation calc)
      {
         if (calc is IBidItem bg && calc is not bid && calc is not bidPrice)
         {
            var priceId = ResolvePriceId(calc);
            if (priceId.NotEmpty() && bg.priceId != priceId)
            {
               bg.SetPriceId(priceId);
            }
         }
      }
      /// <summary>
      /// A bidPrice resolves to its own Id; the result is null when no ancestor is a bidPrice.
      /// </summary>
      private string? ResolvePriceId(ICalculation calc)
      {
         if (calc is bidPrice price) { return price.Id; }
         var parent = Parent(calc);
         return parent != null ? ResolvePriceId(parent) : null;
      }

   }
}
