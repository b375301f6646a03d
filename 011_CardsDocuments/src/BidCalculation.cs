using System.Reactive.Linq;
using System.Text.Json;
using Newtonsoft.Json;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>This is used to represent a calculation performed against a bid to provide total pricing information</summary>
[SyncGroup("Bids", true)]
public class BidCalculation : SubDocument, IEquatable<BidCalculation>
{
    private RecalcSummary _fob;
    private RecalcSummary _install;
    private decimal _roundedAmount;
    public BidCalculation()
    {
        // The delivery-only summary is built with true, which is likely what sets IsFob and sends
        // RecalcSummary additions to this side in operator +.
        this._fob = new RecalcSummary(true);
        // The parent link is given the property name so changes inside a summary can be traced
        // back to Fob or Install.
        _fob.SetParentDoc(this, nameof(Fob));

        this._install = new RecalcSummary();
        _install.SetParentDoc(this, nameof(Install));
    }
    public RecalcSummary Fob { 
        get => _fob;
        set => Set(ref _fob, value); 
    }
    public RecalcSummary Install { 
        get => _install;
        set => Set(ref _install, value); 
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as BidCalculation);
    }
    public bool Equals(BidCalculation? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        return RecalcSummaryEquals(Fob, other.Fob)
            && RecalcSummaryEquals(Install, other.Install)
            && System.Math.Abs(RoundAmount - other.RoundAmount) < 0.01M;
    }
    private static bool RecalcSummaryEquals(RecalcSummary? left, RecalcSummary? right)
    {
        if (left is null)
            return right is null;

        return left.Equals(right);
    }
    public override int GetHashCode()
    {
        return HashCode.Combine(Fob?.GetHashCode() ?? 0, Install?.GetHashCode() ?? 0, RoundAmount.RoundTo(2));
    }
    public static bool operator != (BidCalculation calc1, BidCalculation calc2)
    {
        return !(calc1 == calc2);
    }
    public static bool operator == (BidCalculation calc1, BidCalculation calc2)
    {
        if (calc1 is null) return calc2 is null;
        return calc1.Equals(calc2);
    }

    /// <summary>Amounts that were rounded on the values</summary>
    public decimal RoundAmount
    {
        get => _roundedAmount;
        // Stored values are rounded to 10 decimal places, so tiny leftovers from division do not
        // make two calculations compare as different.
        set => Set(ref _roundedAmount, value.RoundTo(10));
    }

    /// <summary>This will take all subsections of the calculation and summarize the hours already calculated inside them</summary>
    public void SummarizeHours()
    {
        Fob.SummarizeHours();
        Install.SummarizeHours();
    }

    /// <summary>This allows for adding the costing of 2 calculations together</summary>
    /// <param name="calc1">First calculation to add</param>
    /// <param name="calc2">Second calculation to add</param>
    /// <returns>Summary of the two calculations</returns>
    public static BidCalculation operator +(BidCalculation calc1, BidCalculation calc2)
    {
        BidCalculation x = new BidCalculation();
        // If either side is null, the other side itself is returned rather than a copy. If both
        // are null, a new empty calculation is returned.
        if (calc1 is null || calc2 is null) return calc1 ?? calc2 ?? x;
        x.Fob = calc1.Fob + calc2.Fob;
        x.Install = calc1.Install + calc2.Install;
        // If adding the summaries changes their totals, for example through rounding inside the
        // summaries, that drift is taken out of RoundAmount so the combined Total still equals the
        // sum of the two totals.
        decimal roundFob = x.Fob.Total - (calc1.Fob.Total + calc2.Fob.Total);
        decimal roundInstall = x.Install.Total - (calc1.Install.Total + calc2.Install.Total);
        x.RoundAmount = calc1.RoundAmount + calc2.RoundAmount - roundFob - roundInstall;
        return x;
    }
    /// <summary>This allows you to add additional value to an existing calculation</summary>
    /// <param name="calc1">Calculation to be added to</param>
    /// <param name="summ">Recalc summary to add to the calculation</param>
    /// <returns>Calculation with summary applied</returns>
    public static BidCalculation operator +(BidCalculation calc1, RecalcSummary summ)
    {
        BidCalculation x = new BidCalculation();
        if (calc1 is null) return x;
        // A null summary returns calc1 itself, not a copy, so a caller who changes the result also
        // changes calc1.
        if (summ is null) return calc1;
        if(summ.IsFob)
        {
            x.Fob = calc1.Fob + summ;
            // The side that is not added to is copied, so the result shares no summary with calc1.
            x.Install = calc1.Install.Copy();
        }
        else
        {
            x.Install = calc1.Install + summ;
            x.Fob = calc1.Fob.Copy();
        }
        x.RoundAmount = calc1.RoundAmount;
        return x;
    }
    /// <summary>This allows you to multiply the calculation against a specific multiplier</summary>
    /// <param name="calc1">Calculation to be multiplied</param>
    /// <param name="multiplier">Amount to multiple the calculation by</param>
    /// <returns>Calculation with the given multiplier applied</returns>
    public static BidCalculation operator *(BidCalculation calc1, decimal multiplier)
    {
        BidCalculation x = new BidCalculation();
        if (calc1 is null) return x;
        x.Fob = calc1.Fob * multiplier;
        x.Install = calc1.Install * multiplier;
        // RoundAmount is scaled too, so a negated total keeps calc1's rounding. The division does
        // not carry it over.
        x.RoundAmount = calc1.RoundAmount * multiplier;
        return x;
    }
    /// <summary>This allows you to multiply the calculation against a specific multiplier</summary>
    /// <param name="calc1">Calculation to be multiplied</param>
    /// <param name="bpType">Type of price this summary relates to for use in multiplier</param>
    /// <returns>Calculation with the given multiplier applied</returns>
    public static BidCalculation operator *(BidCalculation calc1, bidPriceType bpType)
    {
        BidCalculation x = new BidCalculation();
        if (calc1 is null) return x;
        // A deduct price is negated only while its total is positive, so an amount that is already
        // negative stays negative rather than flipping back.
        if(bpType == bidPriceType.DEDUCT && calc1.Total > 0)
            x = calc1 * -1.0M;
        else
            x = calc1;
        return x;
    }
    /// <summary>This allows you to multiply the calculation against a specific multiplier</summary>
    /// <param name="calc1">Calculation to be multiplied</param>
    /// <param name="multiplier">Multiplier to use in calculation</param>
    /// <returns>Calculation with the given multiplier applied</returns>
    public static BidCalculation operator *(BidCalculation calc1, SOVStatus multiplier)
    {
        BidCalculation x = new BidCalculation();
        if (calc1 is null) return x;
        x.Fob = calc1.Fob * multiplier;
        x.Install = calc1.Install * multiplier;
        return x;
    }
    /// <summary>This allows you to divide the amount of the calculation evenly</summary>
    /// <param name="calc1">Calculation to be multiplied</param>
    /// <param name="multiplier">Amount to divide the calculation by</param>
    /// <returns>Calculation with the values divided.</returns>
    public static BidCalculation operator /(BidCalculation calc1, int multiplier)
    {
        BidCalculation x = new BidCalculation();
        if (calc1 is not null)
        {
            x.Fob = calc1.Fob / multiplier;
            x.Install = calc1.Install / multiplier;
        }
        return x;
    }
    /// <summary>This allows for adding the costing of 2 calculations together</summary>
    /// <param name="calc1">First calculation to add</param>
    /// <param name="calc2">Second calculation to add</param>
    /// <returns>Summary of the two calculations</returns>
    public static BidCalculation operator &(BidCalculation calc1, BidCalculation calc2)
    {
        BidCalculation x = new BidCalculation();
        if (calc1 is null || calc2 is null) return calc1 ?? calc2 ?? x;
        // Unlike +, this keeps both RoundAmounts as they are and adds no correction for drift
        // inside the summaries.
        x.Fob = calc1.Fob & calc2.Fob;
        x.Install = calc1.Install & calc2.Install;
        x.RoundAmount = calc1.RoundAmount + calc2.RoundAmount;
        return x;
    }

    /// <summary>The weight of calcuation</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal weight { get => Fob.Weight + Install.Weight; }
    /// <summary>Calculated amount of subtotal</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal SubTotal { get => Fob.SubTotal + Install.SubTotal; }
    /// <summary>Calculated amount of profit</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Profit { get => Fob.Profit + Install.Profit; }
    /// <summary>Calculated amount of tax</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Tax { get => Fob.FobTax + Install.InstallTax; }
    /// <summary>Calculated amount of bond</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Bond { get => Fob.Bond + Install.Bond; }

    /// <summary>Calculated total against provided rates</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Total { get => this.SubTotal + Profit + Tax + Bond + RoundAmount + Adjustment ; }
    /// <summary>Calculated total against provided rates, not rounded</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal UnRoundedTotal { get => this.SubTotal + Profit + Tax + Bond + Adjustment; }
    /// <summary>Calculated amount of detailing</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Detailing { get => Fob.Detailing + Install.Detailing; }
    /// <summary>Calculated amount of field trips</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal FieldTrips { get => Fob.FieldTrips + Install.FieldTrips; }
    /// <summary>Calculated amount of buyout</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Buyout { get => Fob.Buyout + Install.Buyout; }
    /// <summary>Calculated amount of sublet</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Sublet { get => Fob.Sublet + Install.Sublet; }
    /// <summary>Calculated amount of delivery</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Delivery { get => Fob.Delivery + Install.Delivery; }
    /// <summary>Calculated amount of rental</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Rental { get => Fob.Rental + Install.Rental; }
    /// <summary>Calculated amount of crane</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Crane { get => Fob.Crane + Install.Crane; }
    /// <summary>Calculated amount of painting</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Painting { get => Fob.Painting + Install.Painting; }
    /// <summary>Calculated amount of galvanizing</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Galv { get => Fob.Galvanize + Install.Galvanize; }
    /// <summary>Total field hours</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal FieldTotalHours { get => Fob.FieldTotalHours + Install.FieldTotalHours; }
    /// <summary>Total shop hours</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal ShopTotalHours { get => Fob.ShopTotalHours + Install.ShopTotalHours; }
    /// <summary>Calculated amount of adjustment</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public decimal Adjustment { get => Fob.Adjustment + Install.Adjustment; }

    /// <summary>Clears out any additional nested material costs</summary>
    internal void ClearNestedCost()
    {
        Install.NestedMaterial = .0M;
        Fob.NestedMaterial = .0M;
    }
    /// <summary>Adds in details to the autocost categories like tax, profit, bond</summary>
    /// <param name="rates">Rates to use during the calculation of this summary</param>
    internal void AddAutoCosts(BidRates rates)
    {
        Fob.AddAutoCosts(rates);
        Install.AddAutoCosts(rates);
    }
    /// <summary>This runs through all stages and summarized the additional types of costs that may occur underneath</summary>
    internal void SummarizeAllCosts()
    {
        Fob.SummarizeAllCosts();
        Install.SummarizeAllCosts();
    }
}
