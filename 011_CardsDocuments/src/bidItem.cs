/*
 * Models one line of a bid and prices it. Each property writes through the base Set helper under
 * its own name, and most carry JsonProperty with DefaultValueHandling.Include, so zeros and false
 * are still written. The bidItemEX extensions fill Cost according to ItemType. Calculate and Sum
 * hand off to MaterialCost, CalculateProfit, CalculateSalesTax or TotalCost, and the last three
 * read the owning bid's summary items through the locator. The owning bid is held in a
 * JSON-ignored reference that Bid(loc) reloads from bidId whenever it is missing or its Id no
 * longer matches.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    [SyncGroup("Bids", true)]
    public class bidItem : TDocument
    {
        public BidItemType ItemType
        {
            get => this._itemType;
            set
            {
                this.Set(ref this._itemType, value, "ItemType");
            }
        }
        private BidItemType _itemType;
        /// <summary>
        /// Gates Sum: only a summary item with this set has its Cost recomputed there, while
        /// Calculate ignores the flag.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool AutoCalculate
        {
            get => this._autoCalculate;
            set
            {
                this.Set(ref this._autoCalculate, value, "AutoCalculate");
            }
        }
        private bool _autoCalculate;
        /// <summary>
        /// Count used by MaterialCost for the EA and C designations.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public int Quantity
        {
            get => this._quantity;
            set
            {
                this.Set(ref this._quantity, value, "Quantity");
            }
        }
        private int _quantity;
        /// <summary>
        /// cost of item
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double CostPer
        {
            get => this._costPer;
            set
            {
                this.Set(ref this._costPer, value, "CostPer");
            }
        }
        private double _costPer;
        /// <summary>
        /// Picks the pricing unit that MaterialCost applies. It has no JsonProperty attribute, so
        /// it follows the serializer's own default-value handling, unlike its neighbours.
        /// </summary>
        public costdesig CostDesig { get => this._costDesig; set => this.Set(ref this._costDesig, value, "CostDesig"); }
        private costdesig _costDesig;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string Description
        {
            get => this._description;
            set
            {
                this.Set(ref this._description, value, "Description");
            }
        }
        private string _description;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double Cost
        {
            get => this._cost;
            set
            {
                this.Set(ref this._cost, value, "Cost");
            }
        }
        private double _cost;
        /// <summary>
        /// Gives the item a sort key 10000 lower than the same type without FOB, and makes it
        /// taxable in IsTaxable.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool FOB
        {
            get => this._fOB;
            set
            {
                this.Set(ref this._fOB, value, "FOB");
            }
        }
        private bool _fOB;
        /// <summary>
        /// Used by Galvanize pricing and by the LB and CWT material designations.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double Weight
        {
            get => this._weight;
            set
            {
                this.Set(ref this._weight, value, "Weight");
            }
        }
        private double _weight;
        /// <summary>
        /// Serialized key of the owning bid. Bid(loc) looks the bid up by it, and BidItems and
        /// BidSummaryItems filter on it.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string bidId
        {
            get => this._bidId;
            set
            {
                this.Set(ref this._bidId, value, "bidId");
            }
        }
        private string _bidId;
        /// <summary>
        /// Computed sort key from the BidItemOrder extension. It is left out of JSON because it
        /// derives from FOB and ItemType.
        /// </summary>
        [JsonIgnore]
        public double BidItemOrder 
        {
            get
            {
                return this.BidItemOrder();
            }
        }
        /// <summary>
        /// Not serialized. Only SetBid can assign it, and Bid(loc) repopulates it from bidId after
        /// loading.
        /// </summary>
        [JsonIgnore]
        public bid? Bid 
        { 
            get => this._bid; 
            private set 
            { 
                this.Set(ref this._bid, value, "Bid"); 
            } 
        }
        private bid _bid;
        /// <summary>
        /// Applied as a plain multiplier by Profit and SalesTax items, so 0.08, not 8, means eight
        /// percent.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public double Percentage
        {
            get => this._percentage;
            set
            {
                this.Set(ref this._percentage, value, "Percentage");
            }
        }
        private double _percentage;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool Taxable
        {
            get => this._taxable;
            set
            {
                this.Set(ref this._taxable, value, "Taxable");
            }
        }
        private bool _taxable;
        /// <summary>
        /// Splits a bid's items: true rows come back from BidSummaryItems and feed every subtotal,
        /// while false rows come back from BidItems. It has no JsonProperty attribute.
        /// </summary>
        public bool IsSummary { get => this._isSummary; set => this.Set(ref this._isSummary, value, "IsSummary"); }
        private bool _isSummary;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public BidLinkType LinkType
        {
            get => this._linkType;
            set
            {
                this.Set(ref this._linkType, value, "LinkType");
            }
        }
        private BidLinkType _linkType;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public string? LinkId
        {
            get => this._linkId;
            set
            {
                this.Set(ref this._linkId, value, "LinkId");
            }
        }
        private string? _linkId;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public BidItemLaborType LaborType
        {
            get => this._laborType;
            set
            {
                this.Set(ref this._laborType, value, "LaborType");
            }
        }
        private BidItemLaborType _laborType;

        /// <summary>
        /// A null bid clears both link fields. A bid with a null Id is adopted and bidId is set to
        /// null. A bid with a non-null Id is attached only when it matches the current bidId;
        /// otherwise the item keeps its existing link.
        /// </summary>
        public void SetBid(bid? b)
        {
            if (b == null)
            {
                this.Bid = null;
                this.bidId = null;
                return;
            }

            if (b.Id == null)
            {
                this.Bid = b;
                this.bidId = b.Id;
            }

            if (b.Id == this.bidId)
                this.Bid = b;
        }
    }

    public static class bidItemEX
    {
        /// <summary>
        /// Recomputes Cost only for auto-calculated summary items. Paint, and types not listed here
        /// such as Item, Profit, SalesTax and Total, leave Cost unchanged.
        /// </summary>
        public static void Sum(this bidItem item)
        {
            if (item.IsSummary && item.AutoCalculate)
            {
                switch (item.ItemType)
                {
                    case BidItemType.Labor:
                        item.Cost = item.CostPer = item.Quantity;
                        break;
                    case BidItemType.Galvanize:
                        item.Cost = item.CostPer * item.Weight;
                        break;
                    case BidItemType.Material:
                        item.Cost = item.MaterialCost();
                        break;
                    case BidItemType.Paint:
                        break;
                }
            }
        }
        /// <summary>
        /// Sets Cost from ItemType whatever IsSummary or AutoCalculate hold. Profit, SalesTax and
        /// Total read the current Cost of the other summary items, so those items must be
        /// calculated first for the results to use fresh values. An unlisted type keeps its Cost.
        /// </summary>
        public static void Calculate(this bidItem item, ILocator loc)
        {
            switch (item.ItemType)
            {
                case BidItemType.Labor:
                    item.Cost = item.CostPer = item.Quantity;
                    break;
                case BidItemType.Galvanize:
                    item.Cost = item.CostPer * item.Weight;
                    break;
                case BidItemType.Item:
                    item.Cost = item.CostPer;
                    break;
                case BidItemType.Material:
                    item.Cost = item.MaterialCost();
                    break;
                case BidItemType.Paint:
                    item.Cost = item.CostPer;
                    break;
                case BidItemType.Profit:
                    item.Cost = item.CalculateProfit(loc);
                    break;
                case BidItemType.SalesTax:
                    item.Cost = item.CalculateSalesTax(loc);
                    break;
                case BidItemType.Total:
                    item.Cost = item.TotalCost(loc);
                    break;
            }
        }
        /// <summary>
        /// Builds a sort key from FOB and type. For example, a non-FOB Material item gives 10000 +
        /// 1 = 10001 and an FOB Profit item gives 500. Any Total gets at least 1000000, above the
        /// 11000 maximum of every other combination.
        /// </summary>
        public static double BidItemOrder(this bidItem item)
        {
            var result = 0.0d;
            if (!item.FOB)
            {
                result += 10000.0d;
            }
            switch (item.ItemType)
            {
                case BidItemType.Labor:
                    result += 10.0d;
                    break;
                case BidItemType.Galvanize:
                    result += 5.0d;
                    break;
                case BidItemType.Item:
                    result += 15.0d;
                    break;
                case BidItemType.Material:
                    result += 1.0d;
                    break;
                case BidItemType.Paint:
                    result += 12.0d;
                    break;
                case BidItemType.Profit:
                    result += 500.0d;
                    break;
                case BidItemType.SalesTax:
                    result += 1000.0d;
                    break;
                case BidItemType.Total:
                    result += 1000000.0d;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Example: summary Costs of Material 100, Labor 50, Profit 15 and SalesTax 8 give 173.
        /// Every Total row, this one included, is excluded, so the total never counts itself.
        /// </summary>
        public static double TotalCost(this bidItem item, ILocator loc)
        {
            //We sum all the summary items total so far
            return item.Bid(loc).BidSummaryItems(loc).Where(bi => bi.ItemType != BidItemType.Total).Sum(bi => bi.Cost);
        }
        /// <summary>
        /// Multiplies Percentage by SubTotal, which leaves out Profit, SalesTax and Total rows.
        /// With a subtotal of 150 and Percentage 0.1 the result is 15. A missing bid yields 0.
        /// </summary>
        public static double CalculateProfit(this bidItem item, ILocator loc)
        {
            var b = item.Bid(loc);
            //the bid subtotal                
            var subtotal = b == null ? 0.0d : b.SubTotal(loc);
            return item.Percentage * subtotal;
        }

        /// <summary>
        /// Applies Percentage to the tax base from SalesTaxSubTotal; for example, 0.08 on a base of
        /// 165 gives 13.2.
        /// </summary>
        public static double CalculateSalesTax(this bidItem item, ILocator loc)
        {
            var subtotal = item.Bid(loc).SalesTaxSubTotal(loc);
            return item.Percentage * subtotal;
        }

        /// <summary>
        /// Sums summary items other than Total, Profit and SalesTax; with the rows in the TotalCost
        /// example that is 100 + 50 = 150.
        /// </summary>
        public static double SubTotal(this bid? b, ILocator loc)
        {
            //using where not missing any items since if no items exist sum will be 0            
            return b.BidSummaryItems(loc)
                .Where(bi => bi.ItemType != BidItemType.Total)
                .Where(bi => bi.ItemType != BidItemType.Profit)
                .Where(bi => bi.ItemType != BidItemType.SalesTax)
                .Sum(bi => bi.Cost);
        }

        /// <summary>
        /// Like SubTotal but keeps Profit rows, so the same example gives 100 + 50 + 15 = 165.
        /// </summary>
        public static double SubTotalWithProfit(this bid? b, ILocator loc)
        {
            return b.BidSummaryItems(loc)
                .Where(bi => bi.ItemType != BidItemType.Total)
                .Where(bi => bi.ItemType != BidItemType.SalesTax)
                .Sum(bi => bi.Cost);
        }

        /// <summary>
        /// For an FOB bid the whole subtotal with profit is the tax base. Otherwise only items
        /// passing IsTaxable count, and a resale bid contributes none. The fob check comes first,
        /// so a bid flagged both fob and resale is still taxed on its full subtotal.
        /// </summary>
        public static double SalesTaxSubTotal(this bid? b, ILocator loc)
        {
            if (b.fob)
            {
                return b.SubTotalWithProfit(loc);
            }
            else
            {
                return b.TaxableItems(loc).Sum(bi => bi.Cost);
            }
        }
        /// <summary>
        /// Returns nothing for a resale bid, so its non-FOB sales tax works out to 0.
        /// </summary>
        public static IEnumerable<bidItem> TaxableItems(this bid? b, ILocator loc)
        {
            if (b.resale)
            {
                return Enumerable.Empty<bidItem>();
            }
            return b.BidSummaryItems(loc).Where(bi => bi.IsTaxable());
        }

        /// <summary>
        /// An item is taxable when it is flagged Taxable or FOB, or when it is an Item, Galvanize
        /// or Paint row. Material, Labor, Profit, SalesTax and Total rows are taxable only when
        /// flagged.
        /// </summary>
        public static bool IsTaxable(this bidItem item)
        {
            var result = false;
            //tis item is marked as taxable regardless of the rules
            if (item.Taxable)
            {
                return true;
            }
            if (item.FOB)
            {
                return true;
            }
            if (item.ItemType == BidItemType.Item)
            {
                return true;
            }
            if (item.ItemType == BidItemType.Galvanize)
            {
                return true;
            }
            if (item.ItemType == BidItemType.Paint)
            {
                return true;
            }
            return result;
        }

        /// <summary>
        /// Returns the bid's non-summary rows, matched by bidId through IRepositoryEX.CacheQuery
        /// with the bid passed along.
        /// </summary>
        public static IEnumerable<bidItem> BidItems(this bid b, ILocator loc)
        {
            return IRepositoryEX.CacheQuery<bidItem>(b, bi => bi.bidId == b.Id && bi.IsSummary == false, loc);                
        }
        /// <summary>
        /// Returns the bid's summary rows; every subtotal, profit, tax and total figure here is
        /// built from them.
        /// </summary>
        public static IEnumerable<bidItem> BidSummaryItems(this bid b, ILocator loc)
        {
            return IRepositoryEX.CacheQuery<bidItem>(b, bi => bi.bidId == b.Id && bi.IsSummary == true, loc);
        }
        /// <summary>
        /// Prices material by CostDesig. CWT and C divide CostPer by 100: 2500 lb at 40 per CWT is
        /// 2500 * 0.4 = 1000, and 250 pieces at 8 per C is 250 * 0.08 = 20. LOT ignores quantity
        /// and weight, and an unlisted designation gives 0.
        /// </summary>
        public static double MaterialCost(this bidItem item)
        {
            switch (item.CostDesig)
            {
                case costdesig.EA:
                    return item.Quantity * item.CostPer;                    
                case costdesig.LB:
                    return item.Weight * item.CostPer;
                case costdesig.LOT:
                    return item.CostPer;
                case costdesig.CWT:
                    return item.Weight * (item.CostPer / 100.0d);                    
                case costdesig.C:
                    return item.Quantity * (item.CostPer / 100.0d);
                default:
                    return 0.0d;
            }
        }
        /// <summary>
        /// Returns null for a null item. Otherwise it reloads the bid by bidId when no bid is
        /// attached or the attached bid's Id differs, then returns whatever SetBid left in place.
        /// </summary>
        public static bid? Bid(this bidItem item, ILocator loc)
        {
            if (item == null) { return null; }
            if (item.Bid == null || item.bidId != item.Bid.Id)
            {
                item.SetBid(loc.GetDocument<bid>(item.bidId));
            }
            return item.Bid;
        }
    }
}
