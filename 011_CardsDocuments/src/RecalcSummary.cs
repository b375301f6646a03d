/*
 * Holds a cost breakdown made of fixed dollar amounts, shop and field labor as rate-and-hours
 * entries, and percentage-based detailing, profit, tax and bond entries, and derives subtotals and
 * totals from them. Callers fill the amounts and lists, may call AddAutoCosts with a BidRates to
 * append computed percentage entries, and then read totals through computed properties.
 * Summarizing merges list entries that share a Key and drops zero ones. The Summarize methods
 * replace a field with that merged list, while most cost getters build a merged view without
 * touching the field. Operators add, scale, divide and stage-filter summaries into new instances,
 * and equality compares rounded amounts and merged lists.
 */
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Equality ignores IsFob, compares amounts at 5 decimal places except Adjustment at 2, and matches
/// GetHashCode in both respects.
/// </summary>
public class RecalcSummary : SubDocument, IEquatable<RecalcSummary>
{
    /// <summary>
    /// The decimal amounts below are stored through SetRounded with 2 places and are combined field
    /// by field in the operators, Copy and Deconstruct. A new amount field must be added to each of
    /// those, and to Equals and GetHashCode, to take part.
    /// </summary>
    private decimal _nestedMaterial;
    /// <summary>
    /// Chooses whether Tax reads the FOB or the install tax, and which of the two AddAutoCosts
    /// computes. FobTotal and InstallTotal are computed regardless of it.
    /// </summary>
    private bool _isFob;
    private decimal _material;
    private decimal _weight;
    private decimal _nestedWeight;
    private decimal _galvanize;
    private decimal _manualDetailing;
    private decimal _manualProfit;
    private decimal _manualFobTax;
    private decimal _manualInstallTax;
    private decimal _painting;
    private decimal _sublet;
    private decimal _fieldTrips;
    private decimal _delivery;
    private decimal _rental;
    private decimal _crane;
    private decimal _travelSub;
    private decimal _misc;
    private decimal _buyout;
    private decimal _adjustment;
    /// <summary>
    /// Labor entries, each built from a rate and hours. Entries sharing a Key are merged when
    /// summarized.
    /// </summary>
    private SummaryList<HoursRate> _shopHours = new();
    private SummaryList<HoursRate> _fieldHours = new();
    /// <summary>
    /// Percentage entries, each built from a percent and the total it applies to. Summarize merges
    /// those sharing a Key by adding their totals.
    /// </summary>
    private SummaryList<PercentTotal> _profits = new();
    private SummaryList<PercentTotal> _fobtaxes = new();
    private SummaryList<PercentTotal> _detailingcosts = new();
    private SummaryList<PercentTotal> _insttaxes = new();
    private SummaryList<PercentTotal> _bonds = new();

    public RecalcSummary()
    {
    }

    public bool IsFob
    {
        get => _isFob;
        set => Set(ref _isFob, value);
    }

    /// <summary>
    /// Assigns the field directly rather than through the IsFob setter's Set call.
    /// </summary>
    public RecalcSummary(bool isfob) : this()
    {
        _isFob = isfob;
    }

    public decimal Material
    {
        get => _material;
        set => SetRounded(ref _material, value, 2);
    }

    public decimal Weight
    {
        get => _weight;
        set => SetRounded(ref _weight, value, 2);
    }

    public decimal NestedMaterial
    {
        get => _nestedMaterial;
        set => SetRounded(ref _nestedMaterial, value, 2);
    }

    public decimal NestedWeight
    {
        get => _nestedWeight;
        set => SetRounded(ref _nestedWeight, value, 2);
    }

    public decimal Galvanize
    {
        get => _galvanize;
        set => SetRounded(ref _galvanize, value, 2);
    }
    public void AddShopHours(HoursRate hr)
    {
        _shopHours.Add(hr);
    }

    /// <summary>
    /// excludeHours is passed to HoursRate as given; only the OTP and DTP cases of the typed
    /// overload set it to true.
    /// </summary>
    public void AddShopHours(decimal rate, decimal hours, bool excludeHours = false)
    {
        var hr = new HoursRate(rate, hours, excludeHours);
        _shopHours.Add(hr);
    }

    /// <summary>
    /// Picks the shop rate for the hours type from rates, and adds OTP and DTP entries with
    /// excludeHours set. HoursType.NIGHT has no shop case, so it falls through to shopRate like any
    /// other unlisted type.
    /// </summary>
    public void AddShopHours(decimal hours, HoursType hoursType, BidRates rates)
    {
        switch (hoursType)
        {
            case HoursType.OT:
                AddShopHours(rates.shopOTRate, hours);
                break;
            case HoursType.DT:
                AddShopHours(rates.shopDTRate, hours);
                break;
            case HoursType.OTP:
                AddShopHours(rates.shopOTPRate, hours, true);
                break;
            case HoursType.DTP:
                AddShopHours(rates.shopDTPRate, hours, true);
                break;
            default:
                AddShopHours(rates.shopRate, hours);
                break;
        }
    }

    public void AddFieldHours(HoursRate hr)
    {
        _fieldHours.Add(hr);
    }

    /// <summary>
    /// Uses the same mapping as the shop overload but with the field rates, and adds a NIGHT case
    /// that uses fieldNightRate.
    /// </summary>
    public void AddFieldHours(decimal hours, HoursType hoursType, BidRates rates)
    {
        switch (hoursType)
        {
            case HoursType.OT:
                AddFieldHours(rates.fieldOTRate, hours);
                break;
            case HoursType.DT:
                AddFieldHours(rates.fieldDTRate, hours);
                break;
            case HoursType.OTP:
                AddFieldHours(rates.fieldOTPRate, hours, true);
                break;
            case HoursType.DTP:
                AddFieldHours(rates.fieldDTPRate, hours, true);
                break;
            case HoursType.NIGHT:
                AddFieldHours(rates.fieldNightRate, hours);
                break;
            default:
                AddFieldHours(rates.fieldRate, hours);
                break;
        }
    }

    public void AddFieldHours(decimal rate, decimal hours, bool excludeHours = false)
    {
        var hr = new HoursRate(rate, hours, excludeHours);
        _fieldHours.Add(hr);
    }

    /// <summary>
    /// Rounds both amounts to 5 places with MathExt.RoundTo before comparing, so values that differ
    /// only beyond the fifth place count as equal.
    /// </summary>
    private static bool AreEqual(ref decimal d1, ref decimal d2)
    {
        return MathExt.RoundTo(d1, 5).Equals(MathExt.RoundTo(d2, 5));
    }

    /// <summary>
    /// The setter replaces the whole list, including its Summarized state, whereas the Add methods
    /// append to the current list.
    /// </summary>
    public SummaryList<HoursRate> ShopHours
    {
        get => _shopHours;
        set => Set(ref _shopHours, value);
    }

    public SummaryList<PercentTotal> Profits
    {
        get => _profits;
        set => Set(ref _profits, value);
    }

    public SummaryList<PercentTotal> FobTaxes
    {
        get => _fobtaxes;
        set => Set(ref _fobtaxes, value);
    }

    public SummaryList<PercentTotal> InstallTaxes
    {
        get => _insttaxes;
        set => Set(ref _insttaxes, value);
    }

    public SummaryList<PercentTotal> DetailingCosts
    {
        get => _detailingcosts;
        set => Set(ref _detailingcosts, value);
    }

    public SummaryList<PercentTotal> Bonds
    {
        get => _bonds;
        set => Set(ref _bonds, value);
    }

    /// <summary>
    /// Sums Hours over the stored entries without summarizing them. JsonIgnore keeps this and the
    /// other computed values out of JSON.
    /// </summary>
    [JsonIgnore]
    public decimal ShopTotalHours => ShopHours.Sum(s => s.Hours);

    public SummaryList<HoursRate> FieldHours
    {
        get => _fieldHours;
        set => Set(ref _fieldHours, value);
    }

    [JsonIgnore]
    public decimal FieldTotalHours => FieldHours.Sum(s => s.Hours);

    /// <summary>
    /// The range-adding methods append without merging; a later Summarize call combines entries
    /// that share a Key.
    /// </summary>
    public void AddFieldHours(IEnumerable<HoursRate> hours)
    {
        _fieldHours.AddRange(hours);
    }

    public void AddProfits(IEnumerable<PercentTotal> percent)
    {
        _profits.AddRange(percent);
    }

    public void AddDetailing(IEnumerable<PercentTotal> percent)
    {
        _detailingcosts.AddRange(percent);
    }

    public void AddBonds(IEnumerable<PercentTotal> percent)
    {
        _bonds.AddRange(percent);
    }

    public void AddFobTaxes(IEnumerable<PercentTotal> tax)
    {
        _fobtaxes.AddRange(tax);
    }

    public void AddInstallTaxes(IEnumerable<PercentTotal> tax)
    {
        _insttaxes.AddRange(tax);
    }

    /// <summary>
    /// Replaces the field with the merged list from Summarize. A list already marked Summarized is
    /// kept as the same instance.
    /// </summary>
    public void SummarizeShopHours()
    {
        _shopHours = Summarize(_shopHours);
    }

    public void SummarizeFieldHours()
    {
        _fieldHours = Summarize(_fieldHours);
    }

    public void SummarizeDetailing()
    {
        _detailingcosts = Summarize(_detailingcosts);
    }

    public void SummarizeProfits()
    {
        _profits = Summarize(_profits);
    }

    public void SummarizeBonds()
    {
        _bonds = Summarize(_bonds);
    }

    /// <summary>
    /// Summarizes both tax lists regardless of IsFob.
    /// </summary>
    public void SummarizeTaxes()
    {
        _fobtaxes = Summarize(_fobtaxes);
        _insttaxes = Summarize(_insttaxes);
    }

    /// <summary>
    /// Summarizes the lists whose entries are based on the subtotal. SummarizeHours covers the
    /// labor and detailing lists, and SummarizeAllCosts runs both groups.
    /// </summary>
    public void SummarizeTotals()
    {
        SummarizeTaxes();
        SummarizeProfits();
        SummarizeBonds();
    }

    public override bool Equals(object obj)
    {
        if (obj is RecalcSummary other)
        {
            return Equals(other);
        }
        return false;
    }

    /// <summary>
    /// Lists are compared through NormalizeHours and NormalizePercents, so entry order, zero
    /// entries and the splitting of one Key across several entries do not affect the result.
    /// _adjustment goes to the plain decimal overload of AreEqual, which rounds to 2 places rather
    /// than 5.
    /// </summary>
    public bool Equals(RecalcSummary other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return AreEqual(ref _material, ref other._material)
               && AreEqual(ref _weight, ref other._weight)
               && AreEqual(ref _nestedMaterial, ref other._nestedMaterial)
               && AreEqual(ref _nestedWeight, ref other._nestedWeight)
               && AreEqual(ref _galvanize, ref other._galvanize)
               && AreEqual(ref _manualDetailing, ref other._manualDetailing)
               && AreEqual(ref _painting, ref other._painting)
               && AreEqual(ref _sublet, ref other._sublet)
               && AreEqual(ref _fieldTrips, ref other._fieldTrips)
               && AreEqual(ref _delivery, ref other._delivery)
               && AreEqual(ref _rental, ref other._rental)
               && AreEqual(ref _crane, ref other._crane)
               && AreEqual(ref _travelSub, ref other._travelSub)
               && AreEqual(ref _misc, ref other._misc)
               && AreEqual(ref _buyout, ref other._buyout)
               && AreEqual(ref _manualProfit, ref other._manualProfit)
               && AreEqual(ref _manualFobTax, ref other._manualFobTax)
               && AreEqual(ref _manualInstallTax, ref other._manualInstallTax)
               && AreEqual(_shopHours, other._shopHours)
               && AreEqual(_fieldHours, other._fieldHours)
               && AreEqual(_detailingcosts, other._detailingcosts)
               && AreEqual(_profits, other._profits)
               && AreEqual(_fobtaxes, other._fobtaxes)
               && AreEqual(_insttaxes, other._insttaxes)
               && AreEqual(_bonds, other._bonds)
               && AreEqual(_adjustment, other._adjustment);
    }

    /// <summary>
    /// Mirrors Equals: each amount is rounded the same way, and each list contributes its
    /// normalized, sorted entries, so summaries that Equals accepts feed the same rounded values
    /// and entry sequence. IsFob is left out here just as in Equals.
    /// </summary>
    public override int GetHashCode()
    {
        var hc = new HashCode();
        hc.Add(MathExt.RoundTo(_material, 5));
        hc.Add(MathExt.RoundTo(_weight, 5));
        hc.Add(MathExt.RoundTo(_nestedMaterial, 5));
        hc.Add(MathExt.RoundTo(_nestedWeight, 5));
        hc.Add(MathExt.RoundTo(_galvanize, 5));
        hc.Add(MathExt.RoundTo(_manualDetailing, 5));
        hc.Add(MathExt.RoundTo(_painting, 5));
        hc.Add(MathExt.RoundTo(_sublet, 5));
        hc.Add(MathExt.RoundTo(_fieldTrips, 5));
        hc.Add(MathExt.RoundTo(_delivery, 5));
        hc.Add(MathExt.RoundTo(_rental, 5));
        hc.Add(MathExt.RoundTo(_crane, 5));
        hc.Add(MathExt.RoundTo(_travelSub, 5));
        hc.Add(MathExt.RoundTo(_misc, 5));
        hc.Add(MathExt.RoundTo(_buyout, 5));
        hc.Add(MathExt.RoundTo(_manualProfit, 5));
        hc.Add(MathExt.RoundTo(_manualFobTax, 5));
        hc.Add(MathExt.RoundTo(_manualInstallTax, 5));
        hc.Add(MathExt.RoundTo(_adjustment, 2));
        foreach (var hr in NormalizeHours(_shopHours))
            hc.Add(hr);
        foreach (var hr in NormalizeHours(_fieldHours))
            hc.Add(hr);
        foreach (var pc in NormalizePercents(_detailingcosts))
            hc.Add(pc);
        foreach (var pc in NormalizePercents(_profits))
            hc.Add(pc);
        foreach (var pc in NormalizePercents(_fobtaxes))
            hc.Add(pc);
        foreach (var pc in NormalizePercents(_insttaxes))
            hc.Add(pc);
        foreach (var pc in NormalizePercents(_bonds))
            hc.Add(pc);
        return hc.ToHashCode();
    }

    /// <summary>
    /// Summarizes the shop, field and detailing lists, which feed ShopCost, FieldCost and Detailing
    /// in SubTotal.
    /// </summary>
    public void SummarizeHours()
    {
        SummarizeShopHours();
        SummarizeFieldHours();
        SummarizeDetailing();
    }

    public void AddShopHours(IEnumerable<HoursRate> hours)
    {
        _shopHours.AddRange(hours);
    }

    /// <summary>
    /// A null list becomes an empty list marked Summarized. A list already marked is returned as
    /// the same instance, so a caller that stores it shares it with the source. Otherwise a new
    /// marked list of merged entries is built and the input is left unchanged.
    /// </summary>
    public static SummaryList<HoursRate> Summarize(SummaryList<HoursRate> hours)
    {
        if (hours == null) return new() { Summarized = true };
        if (hours.Summarized) return hours;
        return new(NormalizeHours(hours)) { Summarized = true };
    }

    public static SummaryList<PercentTotal> Summarize(SummaryList<PercentTotal> percents)
    {
        if (percents == null) return new() { Summarized = true };
        if (percents.Summarized) return percents;
        return new(NormalizePercents(percents)) { Summarized = true };
    }

    /// <summary>
    /// Appends the detailing entry from AutoDetailing when it is valid; a second call appends
    /// another entry rather than replacing the first.
    /// </summary>
    internal void AddAutoDetailing(BidRates rates)
    {
        var detailCost = AutoDetailing(rates);
        if (detailCost.IsValid)
        {
            DetailingCosts.Add(detailCost);
        }
    }

    /// <summary>
    /// Each step reads what earlier ones added, so the order matters. Detailing is based on
    /// BaseSubTotal, which leaves Detailing out, and then raises SubTotal through DetailCost.
    /// Profit is based on that SubTotal, and the FOB tax on SubTotal plus Profit. Profit on tax
    /// needs Tax, and the bond is based on SubTotal, Profit and Tax. Only the tax that matches
    /// IsFob is added, and running this twice appends a second set of entries.
    /// </summary>
    public void AddAutoCosts(BidRates rates)
    {
        AddAutoDetailing(rates);
        AddAutoProfit(rates);
        if (IsFob)
            AddAutoFobTax(rates);
        else
            AddAutoInstallTax(rates);
        AddProfitOnTax(rates);
        AddAutoBond(rates);
    }

    /// <summary>
    /// Summarizes the same lists as SummarizeHours followed by SummarizeTotals. The order has no
    /// effect, because each list is summarized on its own.
    /// </summary>
    public void SummarizeAllCosts()
    {
        SummarizeFieldHours();
        SummarizeShopHours();
        SummarizeDetailing();
        SummarizeProfits();
        SummarizeTaxes();
        SummarizeBonds();
    }

    /// <summary>
    /// Appends profit on the current SubTotal, so any detailing added before it is included in the
    /// base.
    /// </summary>
    internal void AddAutoProfit(BidRates rates)
    {
        var profitCost = AutoProfit(rates);
        if (profitCost.IsValid)
        {
            Profits.Add(profitCost);
        }
    }

    /// <summary>
    /// Only one of the two tax builders runs per AddAutoCosts call, and IsFob decides which.
    /// </summary>
    internal void AddAutoFobTax(BidRates rates)
    {
        var taxCost = AutoFobTax(rates);
        if (taxCost.IsValid)
        {
            FobTaxes.Add(taxCost);
        }
    }

    internal void AddAutoInstallTax(BidRates rates)
    {
        var taxCost = AutoInstallTax(rates);
        if (taxCost.IsValid)
        {
            InstallTaxes.Add(taxCost);
        }
    }

    /// <summary>
    /// Runs only when rates.ProfitOnTax is set, and adds its entry to Profits. It has to follow the
    /// tax step so that auto tax entries are part of Tax.
    /// </summary>
    internal void AddProfitOnTax(BidRates rates)
    {
        if (rates.ProfitOnTax)
        {
            var profitCost = AutoProfitOnTax(rates);
            if (profitCost.IsValid)
            {
                Profits.Add(profitCost);
            }
        }
    }

    /// <summary>
    /// Appends the bond entry when it is valid. Its base includes Profit and Tax, so it comes last
    /// in AddAutoCosts.
    /// </summary>
    internal void AddAutoBond(BidRates rates)
    {
        var bondCost = AutoBond(rates);
        if (bondCost.IsValid)
        {
            Bonds.Add(bondCost);
        }
    }

    /// <summary>
    /// Sums a merged view of the shop hours without replacing the field; the field, profit, detail
    /// and bond costs work the same way.
    /// </summary>
    [JsonIgnore]
    public decimal ShopCost => Summarize(_shopHours).Sum(s => s.Cost);

    [JsonIgnore]
    public decimal FieldCost => Summarize(_fieldHours).Sum(s => s.Cost);

    [JsonIgnore]
    public decimal ProfitCost => Summarize(_profits).Sum(s => s.Cost);

    [JsonIgnore]
    public decimal DetailCost => Summarize(_detailingcosts).Sum(s => s.Cost);

    /// <summary>
    /// Unlike the costs above, the two tax costs sum the stored entries directly, without a
    /// Summarize pass.
    /// </summary>
    [JsonIgnore]
    public decimal InstallTaxCost => _insttaxes.Sum(s => s.Cost);

    [JsonIgnore]
    public decimal FobTaxCost => _fobtaxes.Sum(s => s.Cost);

    /// <summary>
    /// Manual detailing plus the detailing entries; this is the item that DollarValues has and
    /// BaseValues leaves out.
    /// </summary>
    [JsonIgnore]
    public decimal Detailing => ManualDetailing + DetailCost;

    public decimal ManualDetailing
    {
        get => _manualDetailing;
        set => SetRounded(ref _manualDetailing, value, 2);
    }

    public decimal ManualProfit
    {
        get => _manualProfit;
        set => SetRounded(ref _manualProfit, value, 2);
    }

    public decimal ManualFobTax
    {
        get => _manualFobTax;
        set => SetRounded(ref _manualFobTax, value, 2);
    }

    public decimal ManualInstallTax
    {
        get => _manualInstallTax;
        set => SetRounded(ref _manualInstallTax, value, 2);
    }

    public decimal Painting
    {
        get => _painting;
        set => SetRounded(ref _painting, value, 2);
    }

    public decimal Sublet
    {
        get => _sublet;
        set => SetRounded(ref _sublet, value, 2);
    }

    public decimal FieldTrips
    {
        get => _fieldTrips;
        set => SetRounded(ref _fieldTrips, value, 2);
    }

    public decimal Delivery
    {
        get => _delivery;
        set => SetRounded(ref _delivery, value, 2);
    }

    public decimal Rental
    {
        get => _rental;
        set => SetRounded(ref _rental, value, 2);
    }

    public decimal Crane
    {
        get => _crane;
        set => SetRounded(ref _crane, value, 2);
    }
    public decimal TravelSub
    {
        get => _travelSub;
        set => SetRounded(ref _travelSub, value, 2);
    }

    public decimal Misc
    {
        get => _misc;
        set => SetRounded(ref _misc, value, 2);
    }

    public decimal Buyout
    {
        get => _buyout;
        set => SetRounded(ref _buyout, value, 2);
    }

    public decimal Adjustment
    {
        get => _adjustment;
        set => SetRounded(ref _adjustment, value, 2);
    }

    /// <summary>
    /// Applies taxRate to SubTotal plus Profit, so profit must already be in Profits to be taxed.
    /// </summary>
    public PercentTotal AutoFobTax(BidRates rates) => new(rates.taxRate, SubTotal + Profit);

    /// <summary>
    /// Manual profit plus the profit entries, including the profit-on-tax entry when one was added.
    /// </summary>
    [JsonIgnore]
    public decimal Profit => ManualProfit + ProfitCost;

    /// <summary>
    /// Based on BaseSubTotal, so existing detailing does not feed into new detailing.
    /// </summary>
    public PercentTotal AutoDetailing(BidRates rates) => new(rates.detailingPercent, BaseSubTotal);

    /// <summary>
    /// Private, unlike the other Auto builders. Its base, SubTotal, already includes Detailing.
    /// </summary>
    private PercentTotal AutoProfit(BidRates rates) => new(rates.profitPercent, SubTotal);

    /// <summary>
    /// The bond base includes Tax, which follows IsFob.
    /// </summary>
    public PercentTotal AutoBond(BidRates rates) => new(rates.bondPercent, SubTotal + Profit + Tax);

    /// <summary>
    /// Uses the FOB tax whatever IsFob says; InstallTotal does the same with the install tax, and
    /// Total picks one of the two through Tax.
    /// </summary>
    [JsonIgnore]
    public decimal FobTotal => SubTotal + FobTax + Profit + Bond + Adjustment;

    /// <summary>
    /// Taxes only the taxable amounts, plus profit on them when TaxInstallProfit is set, rather
    /// than SubTotal plus Profit as the FOB tax does.
    /// </summary>
    public PercentTotal AutoInstallTax(BidRates rates) => new(rates.taxRate, TaxableSubTotal + TaxableProfit(rates));

    /// <summary>
    /// Applies profitPercent to the current Tax, which reads FobTax or InstallTax depending on
    /// IsFob.
    /// </summary>
    public PercentTotal AutoProfitOnTax(BidRates rates) => new(rates.profitPercent, Tax);

    /// <summary>
    /// Auto install-tax entries plus the manual amount; FobTax below is built the same way.
    /// </summary>
    [JsonIgnore]
    public decimal InstallTax => InstallTaxCost + ManualInstallTax;
    [JsonIgnore]
    public decimal FobTax => FobTaxCost + ManualFobTax;
    [JsonIgnore]
    public decimal InstallTotal => SubTotal + InstallTax + Profit + Bond + Adjustment;
    /// <summary>
    /// Recomputed on every read: DollarValues re-sums every item, and each cost property summarizes
    /// its list again.
    /// </summary>
    [JsonIgnore]
    public decimal SubTotal => DollarValues().Sum();
    [JsonIgnore]
    public decimal BaseSubTotal => BaseValues().Sum();

    [JsonIgnore]
    public decimal Tax => IsFob ? FobTax : InstallTax;
    /// <summary>
    /// Sums a merged view of the bond entries; unlike profit and tax, bonds have no manual amount.
    /// </summary>
    [JsonIgnore]
    public decimal Bond => Summarize(_bonds).Sum(s => s.Cost);
    /// <summary>
    /// Example: SubTotal 10,000, Profit 1,000, Tax 500, Bond 200 and Adjustment -50 give a Total of
    /// 11,650.
    /// </summary>
    [JsonIgnore]
    public decimal Total => SubTotal + Profit + Tax + Bond + Adjustment;
    /// <summary>
    /// Only these five amounts count toward install tax; labor, detailing, delivery and the rest
    /// are left out.
    /// </summary>
    private decimal TaxableSubTotal => NestedMaterial + Material + Galvanize + Misc + Painting;

    /// <summary>
    /// Returns profit on the taxable amounts when rates.TaxInstallProfit is set, and zero
    /// otherwise. Example: a TaxableSubTotal of 1,000 with profitPercent 0.1 gives 100.00, rounded
    /// to 2 places.
    /// </summary>
    public decimal TaxableProfit(BidRates rates)
    {
        if (rates.TaxInstallProfit)
            return defaultTaxableProfit(rates);
        return 0.0m;
    }

    private decimal defaultTaxableProfit(BidRates rates)
    {
        return (TaxableSubTotal * rates.profitPercent).RoundTo(2);
    }


    /// <summary>
    /// Adds two summaries into a new one. If either is null, the other instance itself is returned
    /// rather than a copy, and two nulls give a new empty summary. Amounts are summed, and lists
    /// are concatenated and then summarized, so entries with the same Key merge. The result's IsFob
    /// keeps its default of false.
    /// </summary>
    public static RecalcSummary operator +(RecalcSummary sum1, RecalcSummary sum2)
    {
        var sum = new RecalcSummary();
        if (sum1 is null || sum2 is null)
            return sum1 ?? sum2 ?? sum;
        sum.Material = sum1.Material + sum2.Material;
        sum.Weight = sum1.Weight + sum2.Weight;
        sum.NestedMaterial = sum1.NestedMaterial + sum2.NestedMaterial;
        sum.NestedWeight = sum1.NestedWeight + sum2.NestedWeight;
        sum.Galvanize = sum1.Galvanize + sum2.Galvanize;
        sum.ManualDetailing = sum1.ManualDetailing + sum2.ManualDetailing;
        sum.Painting = sum1.Painting + sum2.Painting;
        sum.Sublet = sum1.Sublet + sum2.Sublet;
        sum.FieldTrips = sum1.FieldTrips + sum2.FieldTrips;
        sum.Delivery = sum1.Delivery + sum2.Delivery;
        sum.Rental = sum1.Rental + sum2.Rental;
        sum.Crane = sum1.Crane + sum2.Crane;
        sum.TravelSub = sum1.TravelSub + sum2.TravelSub;
        sum.Misc = sum1.Misc + sum2.Misc;
        sum.Buyout = sum1.Buyout + sum2.Buyout;
        sum.ManualProfit = sum1.ManualProfit + sum2.ManualProfit;
        sum.ManualFobTax = sum1.ManualFobTax + sum2.ManualFobTax;
        sum.ManualInstallTax = sum1.ManualInstallTax + sum2.ManualInstallTax;
        sum.Adjustment = sum1.Adjustment + sum2.Adjustment;
        sum.AddShopHours(sum1.ShopHours);
        sum.AddShopHours(sum2.ShopHours);
        sum.AddFieldHours(sum1.FieldHours);
        sum.AddFieldHours(sum2.FieldHours);
        sum.AddDetailing(sum1.DetailingCosts);
        sum.AddDetailing(sum2.DetailingCosts);
        // Labor and detailing lists are summarized before the percentage lists are added.
        // Summarizing only merges entries, so this order does not change any values.
        sum.SummarizeHours();
        sum.AddProfits(sum1.Profits);
        sum.AddProfits(sum2.Profits);
        sum.AddFobTaxes(sum1.FobTaxes);
        sum.AddFobTaxes(sum2.FobTaxes);
        sum.AddInstallTaxes(sum1.InstallTaxes);
        sum.AddInstallTaxes(sum2.InstallTaxes);
        sum.AddBonds(sum1.Bonds);
        sum.AddBonds(sum2.Bonds);
        sum.SummarizeTotals();
        return sum;
    }

    /// <summary>
    /// Builds a new instance with the same amounts and IsFob. The lists are appended into the new
    /// instance's own lists and then summarized, so entries sharing a Key are merged in the copy.
    /// </summary>
    public RecalcSummary Copy()
    {
        var rs = new RecalcSummary
        {
            Material = Material,
            Weight = Weight,
            NestedMaterial = NestedMaterial,
            NestedWeight = NestedWeight,
            Galvanize = Galvanize,
            ManualDetailing = ManualDetailing,
            Painting = Painting,
            Sublet = Sublet,
            FieldTrips = FieldTrips,
            Delivery = Delivery,
            Rental = Rental,
            Crane = Crane,
            TravelSub = TravelSub,
            Misc = Misc,
            Buyout = Buyout,
            ManualProfit = ManualProfit,
            ManualFobTax = ManualFobTax,
            ManualInstallTax = ManualInstallTax,
            Adjustment = Adjustment,
            IsFob = IsFob
        };
        rs.AddShopHours(ShopHours);
        rs.AddFieldHours(FieldHours);
        rs.AddDetailing(DetailingCosts);
        rs.SummarizeHours();
        rs.AddProfits(Profits);
        rs.AddFobTaxes(FobTaxes);
        rs.AddInstallTaxes(InstallTaxes);
        rs.AddBonds(Bonds);
        rs.SummarizeTotals();
        return rs;
    }

    /// <summary>
    /// Amounts come straight from the fields, while the list outputs are summarized views, so
    /// callers see merged entries and this instance keeps its lists as they are.
    /// </summary>
    public void Deconstruct(out decimal material, out decimal weight, out decimal nestedMaterial,
        out decimal nestedWeight, out decimal galvanize, out decimal manualDetailing, out decimal painting,
        out decimal sublet, out decimal fieldTrips, out decimal delivery, out decimal rental, out decimal crane,
        out decimal travelsub,
        out decimal misc, out decimal buyout, out decimal manualProfit, out decimal manualFobTax, out decimal manualInstallTax, out decimal adjustment,
        out IEnumerable<HoursRate> shopHours, out IEnumerable<HoursRate> fieldHours,
        out IEnumerable<PercentTotal> detailing, out IEnumerable<PercentTotal> profits,
        out IEnumerable<PercentTotal> fobTaxes, out IEnumerable<PercentTotal> installTaxes,
        out IEnumerable<PercentTotal> bonds)
    {
        material = _material;
        weight = _weight;
        nestedMaterial = _nestedMaterial;
        nestedWeight = _nestedWeight;
        galvanize = _galvanize;
        manualDetailing = _manualDetailing;
        painting = _painting;
        sublet = _sublet;
        fieldTrips = _fieldTrips;
        delivery = _delivery;
        rental = _rental;
        crane = _crane;
        travelsub = _travelSub;
        misc = _misc;
        buyout = _buyout;
        manualProfit = _manualProfit;
        manualFobTax = _manualFobTax;
        manualInstallTax = _manualInstallTax;
        adjustment = _adjustment;
        shopHours = Summarize(_shopHours);
        fieldHours = Summarize(_fieldHours);
        detailing = Summarize(_detailingcosts);
        profits = Summarize(_profits);
        fobTaxes = Summarize(_fobtaxes);
        installTaxes = Summarize(_insttaxes);
        bonds = Summarize(_bonds);
    }

    public static bool operator !=(RecalcSummary sum1, RecalcSummary sum2)
    {
        return !(sum1 == sum2);
    }

    /// <summary>
    /// A null left side equals only a null right side; otherwise Equals returns false for a null
    /// right side.
    /// </summary>
    public static bool operator ==(RecalcSummary sum1, RecalcSummary sum2)
    {
        if (sum1 is null) return sum2 is null;
        return sum1.Equals(sum2);
    }

    /// <summary>
    /// Used only for Adjustment, with the default of 2 places.
    /// </summary>
    private static bool AreEqual(decimal val1, decimal val2, int places = 2)
    {
        return val1.RoundTo(places) == val2.RoundTo(places);
    }

    /// <summary>
    /// Compares the normalized lists in order. Normalization sorts them, so the stored order does
    /// not matter.
    /// </summary>
    private static bool AreEqual(SummaryList<HoursRate> list1, SummaryList<HoursRate> list2)
    {
        return NormalizeHours(list1).SequenceEqual(NormalizeHours(list2));
    }

    private static bool AreEqual(SummaryList<PercentTotal> list1, SummaryList<PercentTotal> list2)
    {
        return NormalizePercents(list1).SequenceEqual(NormalizePercents(list2));
    }

    /// <summary>
    /// Drops zero-hour entries, merges entries with the same Key by adding their hours, rebuilds
    /// each group from its Key and the sum, and sorts by Rate. Example: two entries with one Key
    /// and 2 and 3 hours become one entry of 5 hours, and an entry with 0 hours disappears. Null or
    /// empty input gives an empty list.
    /// </summary>
    private static List<HoursRate> NormalizeHours(SummaryList<HoursRate> hours)
    {
        if (hours is null || hours.Count == 0) return new();
        return hours.Where(t => t.Hours != 0.0m).GroupBy(t => t.Key).Select(g => new HoursRate(g.Key, g.Sum(i => i.Hours))).OrderBy(t=>t.Rate).ToList();
    }

    /// <summary>
    /// Works like NormalizeHours for percentage entries: zero totals are dropped, totals with the
    /// same Key are added, and the result is sorted by Key.
    /// </summary>
    private static List<PercentTotal> NormalizePercents(SummaryList<PercentTotal> percents)
    {
        if (percents is null || percents.Count == 0) return new();
        return percents.Where(t => t.Total != 0.0m).GroupBy(t => t.Key).Select(g => new PercentTotal(g.Key, g.Sum(i => i.Total))).OrderBy(p => p.Key).ToList();
    }

    /// <summary>
    /// Scales every amount, and each list's hours or totals, by the multiplier while keeping rates
    /// and percents. Example: a multiplier of 0.5 turns 8 shop hours into 4 at the same rate. Only
    /// the labor and detailing lists are summarized; the profit, tax and bond lists hold the scaled
    /// entries as appended, and IsFob keeps its default.
    /// </summary>
    public static RecalcSummary operator *(RecalcSummary sum1, decimal multiplier)
    {
        var sum = new RecalcSummary
        {
            Material = sum1.Material * multiplier,
            Weight = sum1.Weight * multiplier,
            NestedMaterial = sum1.NestedMaterial * multiplier,
            NestedWeight = sum1.NestedWeight * multiplier,
            Galvanize = sum1.Galvanize * multiplier,
            ManualDetailing = sum1.ManualDetailing * multiplier,
            Painting = sum1.Painting * multiplier,
            Sublet = sum1.Sublet * multiplier,
            FieldTrips = sum1.FieldTrips * multiplier,
            Delivery = sum1.Delivery * multiplier,
            Rental = sum1.Rental * multiplier,
            Crane = sum1.Crane * multiplier,
            TravelSub = sum1.TravelSub * multiplier,
            Misc = sum1.Misc * multiplier,
            Buyout = sum1.Buyout * multiplier,
            ManualProfit = sum1.ManualProfit * multiplier,
            ManualFobTax = sum1.ManualFobTax * multiplier,
            ManualInstallTax = sum1.ManualInstallTax * multiplier,
            Adjustment = sum1.Adjustment * multiplier
        };
        sum.AddShopHours(Multiply(sum1.ShopHours, multiplier));
        sum.AddFieldHours(Multiply(sum1.FieldHours, multiplier));
        sum.AddDetailing(Multiply(sum1.DetailingCosts, multiplier));
        sum.SummarizeHours();
        sum.AddProfits(Multiply(sum1.Profits, multiplier));
        sum.AddFobTaxes(Multiply(sum1.FobTaxes, multiplier));
        sum.AddInstallTaxes(Multiply(sum1.InstallTaxes, multiplier));
        sum.AddBonds(Multiply(sum1.Bonds, multiplier));
        return sum;
    }

    /// <summary>
    /// Builds the portion of a summary that counts as reached at the given status. Stages are
    /// tested from lowest to highest, and each later stage adds to or replaces what the earlier
    /// ones set.
    /// </summary>
    public static RecalcSummary operator *(RecalcSummary sum1, SOVStatus status)
    {
        var sum = new RecalcSummary();

        // Scales manual profit, manual taxes and Adjustment by the share of the full subtotal
        // reached so far. Example: a full SubTotal of 10,000 and a stage subtotal of 4,000 give
        // percent 0.4, so a ManualProfit of 500 becomes 200. When the full SubTotal is zero, these
        // values stay as set.
        void setProfitTax()
        {
            if (sum1.SubTotal != 0.0m)
            {
                var percent = sum.SubTotal / sum1.SubTotal;
                sum.ManualProfit = sum1.ManualProfit * percent;
                sum.ManualFobTax = sum1.ManualFobTax * percent;
                sum.ManualInstallTax = sum1.ManualInstallTax * percent;
                sum.Adjustment = sum1.Adjustment * percent;
            }
        }

        RecalcSummary getSum()
        {
            setProfitTax();
            return sum;
        }

        // Statuses at or below BIDDING, or above RETENTION, contribute nothing, so an empty
        // summary is returned without calling getSum.
        if (status <= SOVStatus.BIDDING || status > SOVStatus.RETENTION)
            return sum;

        // Up to DETAIL, half of the detailing and field trips counts.
        sum.ManualDetailing = sum1.ManualDetailing / 2m;
        sum.DetailingCosts = Divide(sum1.DetailingCosts, 2.0m);
        sum.FieldTrips = sum1.FieldTrips / 2m;
        if (status <= SOVStatus.DETAIL)
            return getSum();
        // From BACK on, the full detailing and field trips replace the halves.
        sum.ManualDetailing = sum1.ManualDetailing;
        // Summarize may return sum1's own list when it is already marked Summarized, leaving both
        // summaries holding one list. The same applies to the profit, tax and bond lists below.
        sum.DetailingCosts = Summarize(sum1.DetailingCosts);
        sum.FieldTrips = sum1.FieldTrips;
        if (status <= SOVStatus.BACK)
            return getSum();
        sum.Material = sum1.Material;
        sum.Weight = sum1.Weight;
        sum.NestedMaterial = sum1.NestedMaterial;
        sum.NestedWeight = sum1.NestedWeight;
        if (status <= SOVStatus.ORDER)
            return getSum();
        // Shop hours are rebuilt with the two-argument HoursRate constructor, from rate and hours
        // only.
        sum.AddShopHours(sum1.ShopHours.Select(sh => new HoursRate(sh.Rate, sh.Hours)));
        sum.SummarizeShopHours();
        if (status <= SOVStatus.FABRICATE)
            return getSum();
        sum.Galvanize = sum1.Galvanize;
        sum.Painting = sum1.Painting;
        sum.Sublet = sum1.Sublet;
        sum.Misc = sum1.Misc;
        sum.Buyout = sum1.Buyout;
        if (status <= SOVStatus.GALVPAINT)
            return getSum();
        sum.Delivery = sum1.Delivery;
        if (status <= SOVStatus.READYTOSHIP)
            return getSum();
        sum.AddFieldHours(sum1.FieldHours.Select(fh => new HoursRate(fh.Rate, fh.Hours)));
        sum.SummarizeFieldHours();
        sum.Rental = sum1.Rental;
        sum.Crane = sum1.Crane;
        sum.TravelSub = sum1.TravelSub;
        // These manual values are set here, but getSum rescales them by the subtotal ratio before
        // returning.
        sum.ManualProfit = sum1.ManualProfit;
        sum.ManualFobTax = sum1.ManualFobTax;
        sum.ManualInstallTax = sum1.ManualInstallTax;
        sum.Profits = Summarize(sum1.Profits);
        sum.FobTaxes = Summarize(sum1.FobTaxes);
        sum.InstallTaxes = Summarize(sum1.InstallTaxes);
        sum.Bonds = Summarize(sum1.Bonds);
        return getSum();
    }

    /// <summary>
    /// Keeps each percent and scales the total it applies to.
    /// </summary>
    private static List<PercentTotal> Multiply(IEnumerable<PercentTotal> list, decimal multiplier)
    {
        return list.Select(p => new PercentTotal(p.Percent, p.Total * multiplier)).ToList();
    }

    private static List<HoursRate> Multiply(IEnumerable<HoursRate> list, decimal multiplier)
    {
        return list.Select(p => new HoursRate(p.Rate, p.Hours * multiplier)).ToList();
    }

    /// <summary>
    /// A zero divisor is replaced by 1, so the list is copied unchanged instead of decimal division
    /// throwing.
    /// </summary>
    private static SummaryList<PercentTotal> Divide(SummaryList<PercentTotal> list, decimal multiplier)
    {
        if(multiplier == 0m)
        {
            multiplier = 1.0m;
        }
        return new(list.Select(p => new PercentTotal(p.Percent, p.Total / multiplier)).ToList());
    }

    /// <summary>
    /// A zero divisor is treated as 1. Amounts and hours are divided, but the detailing, profit,
    /// tax and bond lists are not carried over, so the result's percentage lists start empty.
    /// Example: dividing by 4 turns a Material of 1,000 into 250.
    /// </summary>
    public static RecalcSummary operator /(RecalcSummary sum1, int multiplier)
    {
        if (multiplier == 0) multiplier = 1;
        var sum = new RecalcSummary()
        {
            Material = sum1.Material / multiplier,
            Weight = sum1.Weight / multiplier,
            NestedMaterial = sum1.NestedMaterial / multiplier,
            NestedWeight = sum1.NestedWeight / multiplier,
            Galvanize = sum1.Galvanize / multiplier
        };
        sum.AddShopHours(sum1.ShopHours.Select(sh => new HoursRate(sh.Rate, sh.Hours / multiplier)));
        sum.AddFieldHours(sum1.FieldHours.Select(fh => new HoursRate(fh.Rate, fh.Hours / multiplier)));
        sum.SummarizeHours();
        sum.ManualDetailing = sum1.ManualDetailing / multiplier;
        sum.Painting = sum1.Painting / multiplier;
        sum.Sublet = sum1.Sublet / multiplier;
        sum.FieldTrips = sum1.FieldTrips / multiplier;
        sum.Delivery = sum1.Delivery / multiplier;
        sum.Rental = sum1.Rental / multiplier;
        sum.Crane = sum1.Crane / multiplier;
        sum.TravelSub = sum1.TravelSub / multiplier;
        sum.Misc = sum1.Misc / multiplier;
        sum.Buyout = sum1.Buyout / multiplier;
        sum.ManualProfit = sum1.ManualProfit / multiplier;
        sum.ManualFobTax = sum1.ManualFobTax / multiplier;
        sum.ManualInstallTax = sum1.ManualInstallTax / multiplier;
        sum.Adjustment = sum1.Adjustment / multiplier;
        return sum;
    }

    /// <summary>
    /// Uses the same null handling and field sums as operator +. The shop and field hours are
    /// summarized as soon as each is filled, so SummarizeHours then only has the detailing list
    /// left to merge.
    /// </summary>
    public static RecalcSummary operator &(RecalcSummary sum1, RecalcSummary sum2)
    {
        var sum = new RecalcSummary();
        if (sum1 is null || sum2 is null)
            return sum1 ?? sum2 ?? sum;
        sum.Material = sum1.Material + sum2.Material;
        sum.Weight = sum1.Weight + sum2.Weight;
        sum.NestedMaterial = sum1.NestedMaterial + sum2.NestedMaterial;
        sum.NestedWeight = sum1.NestedWeight + sum2.NestedWeight;
        sum.Galvanize = sum1.Galvanize + sum2.Galvanize;
        sum.AddShopHours(sum1.ShopHours);
        sum.AddShopHours(sum2.ShopHours);
        sum.SummarizeShopHours();
        sum.AddFieldHours(sum1.FieldHours);
        sum.AddFieldHours(sum2.FieldHours);
        sum.SummarizeFieldHours();
        sum.ManualDetailing = sum1.ManualDetailing + sum2.ManualDetailing;
        sum.Painting = sum1.Painting + sum2.Painting;
        sum.Sublet = sum1.Sublet + sum2.Sublet;
        sum.FieldTrips = sum1.FieldTrips + sum2.FieldTrips;
        sum.Delivery = sum1.Delivery + sum2.Delivery;
        sum.Rental = sum1.Rental + sum2.Rental;
        sum.Crane = sum1.Crane + sum2.Crane;
        sum.TravelSub = sum1.TravelSub + sum2.TravelSub;
        sum.Misc = sum1.Misc + sum2.Misc;
        sum.Buyout = sum1.Buyout + sum2.Buyout;
        sum.ManualFobTax = sum1.ManualFobTax + sum2.ManualFobTax;
        sum.ManualInstallTax = sum1.ManualInstallTax + sum2.ManualInstallTax;
        sum.ManualProfit = sum1.ManualProfit + sum2.ManualProfit;
        sum.Adjustment = sum1.Adjustment + sum2.Adjustment;
        sum.AddDetailing(sum1.DetailingCosts);
        sum.AddDetailing(sum2.DetailingCosts);
        sum.SummarizeHours();
        sum.AddProfits(sum1.Profits);
        sum.AddProfits(sum2.Profits);
        sum.AddFobTaxes(sum1.FobTaxes);
        sum.AddFobTaxes(sum2.FobTaxes);
        sum.AddInstallTaxes(sum1.InstallTaxes);
        sum.AddInstallTaxes(sum2.InstallTaxes);
        sum.AddBonds(sum1.Bonds);
        sum.AddBonds(sum2.Bonds);
        sum.SummarizeTotals();
        return sum;
    }

    /// <summary>
    /// Lists the items summed into SubTotal; each enumeration recomputes the labor and detailing
    /// costs.
    /// </summary>
    public IEnumerable<decimal> DollarValues()
    {
        yield return Material;
        yield return NestedMaterial;
        yield return Galvanize;
        yield return ShopCost;
        yield return FieldCost;
        yield return Detailing;
        yield return Painting;
        yield return Sublet;
        yield return FieldTrips;
        yield return Delivery;
        yield return Rental;
        yield return Crane;
        yield return TravelSub;
        yield return Misc;
        yield return Buyout;
    }

    /// <summary>
    /// Lists the same items as DollarValues without Detailing; they are summed into BaseSubTotal,
    /// the base for auto detailing.
    /// </summary>
    public IEnumerable<decimal> BaseValues()
    {
        yield return Material;
        yield return NestedMaterial;
        yield return Galvanize;
        yield return ShopCost;
        yield return FieldCost;
        yield return Painting;
        yield return Sublet;
        yield return FieldTrips;
        yield return Delivery;
        yield return Rental;
        yield return Crane;
        yield return TravelSub;
        yield return Misc;
        yield return Buyout;
    }
}
