/*
 * Turns a labor rate sheet and a worker classification into a loaded hourly rate and keeps each
 * intermediate cost so it can be shown as a worksheet. Calculate scales the base rate by the
 * sheet's multiplier for the rate type. It then applies either the Shop or the Field formula,
 * which group costs into subtotals A to D before adding overhead. ApplyLoadedRates runs Calculate
 * per rate type and copies the loaded rates onto bid rates, and BuildWorksheet runs it for every
 * classification on a sheet. Amounts are rounded to cents as each one is computed.
 */
namespace Cards.Documents;

/// <summary>
/// Result of one calculation. Items that a formula does not use stay zero: the field formula sets
/// K401 and HealthInsurance to 0, and the shop formula leaves the annuity, training,
/// administration, welfare, management, pension and other-benefit items unset.
/// </summary>
public sealed class LaborRateBreakdown
{
    public LaborRateKind Kind { get; init; }
    public LaborRateType RateType { get; init; }
    public string ClassificationName { get; init; } = string.Empty;

    public decimal Multiplier { get; init; }
    public decimal BaseRate { get; init; }
    public decimal BaseTimesMultiplier { get; init; }

    public decimal Vacation { get; init; }
    public decimal SubTotalA { get; init; }

    public decimal Liability { get; init; }
    public decimal WorkmensComp { get; init; }
    public decimal SubTotalB { get; init; }

    public decimal Fica { get; init; }
    public decimal Medicare { get; init; }
    public decimal Futa { get; init; }
    public decimal Suta { get; init; }
    public decimal Ett { get; init; }
    public decimal SubTotalC { get; init; }

    public decimal Annuity { get; init; }
    public decimal ApprenticeshipTraining { get; init; }
    public decimal ContractAdministration { get; init; }
    public decimal HealthWelfare { get; init; }
    public decimal LaborManagement { get; init; }
    public decimal Pension { get; init; }
    public decimal OtherBenefits { get; init; }
    public decimal K401 { get; init; }
    public decimal HealthInsurance { get; init; }
    public decimal SubTotalD { get; init; }

    public decimal BaseTotal { get; init; }
    public decimal Overhead { get; init; }
    public decimal LoadedRate { get; init; }
}

/// <summary>
/// Pairs a sheet's classifications with their breakdowns by position, as BuildWorksheet produces
/// them.
/// </summary>
public sealed class LaborRateWorksheet
{
    public LaborRateWorksheet(LaborRateSheet sheet, LaborRateType rateType, IReadOnlyList<LaborRateClassification> classifications, IReadOnlyList<LaborRateBreakdown> breakdowns)
    {
        Sheet = sheet;
        RateType = rateType;
        Classifications = classifications;
        Breakdowns = breakdowns;
    }

    public LaborRateSheet Sheet { get; }
    public LaborRateType RateType { get; }
    public IReadOnlyList<LaborRateClassification> Classifications { get; }
    public IReadOnlyList<LaborRateBreakdown> Breakdowns { get; }
    /// <summary>
    /// Asked of the sheet on each access rather than stored alongside Breakdowns.
    /// </summary>
    public decimal Multiplier => Sheet.MultiplierFor(RateType);

    /// <summary>
    /// Finds the classification's index using the list's default equality and returns the breakdown
    /// at that index. Returns null if the classification is absent or Breakdowns is shorter.
    /// </summary>
    public LaborRateBreakdown? For(LaborRateClassification classification)
    {
        var index = Classifications.ToList().IndexOf(classification);
        return index < 0 || index >= Breakdowns.Count ? null : Breakdowns[index];
    }
}

public static class LaborRateCalculator
{
    /// <summary>
    /// Throws for null arguments and for Night on a sheet without night support. The base rate is
    /// rounded to cents before it is multiplied, and any kind other than Shop uses the field
    /// formula. Example: a base of 40.004 rounds to 40.00, and a multiplier of 1.5 gives 60.00.
    /// </summary>
    public static LaborRateBreakdown Calculate(LaborRateSheet sheet, LaborRateClassification classification, LaborRateType rateType)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(classification);

        if (rateType == LaborRateType.Night && !sheet.SupportsNight)
        {
            throw new InvalidOperationException("Shop labor has no Night rate. Use Field Night only.");
        }

        var multiplier = sheet.MultiplierFor(rateType);
        var baseRate = Money(classification.BaseRate);
        var baseTimesMultiplier = Money(baseRate * multiplier);

        return sheet.Kind == LaborRateKind.Shop
            ? CalculateShop(sheet, classification, rateType, multiplier, baseRate, baseTimesMultiplier)
            : CalculateField(sheet, classification, rateType, multiplier, baseRate, baseTimesMultiplier);
    }

    /// <summary>
    /// Shop sheets return before Night is calculated. The Night call runs only for other kinds,
    /// where Calculate still throws if the sheet reports no night support.
    /// </summary>
    public static void ApplyLoadedRates(LaborRateSheet sheet, LaborRateClassification classification, IBidRates rates)
    {
        ArgumentNullException.ThrowIfNull(sheet);
        ArgumentNullException.ThrowIfNull(classification);
        ArgumentNullException.ThrowIfNull(rates);

        var regular = Calculate(sheet, classification, LaborRateType.Regular).LoadedRate;
        var overtime = Calculate(sheet, classification, LaborRateType.Overtime).LoadedRate;
        var doubleTime = Calculate(sheet, classification, LaborRateType.DoubleTime).LoadedRate;

        if (sheet.Kind == LaborRateKind.Shop)
        {
            rates.shopRate = regular;
            rates.shopOTRate = overtime;
            rates.shopDTRate = doubleTime;
            return;
        }

        rates.fieldRate = regular;
        rates.fieldOTRate = overtime;
        rates.fieldDTRate = doubleTime;
        rates.fieldNightRate = Calculate(sheet, classification, LaborRateType.Night).LoadedRate;
    }

    /// <summary>
    /// Unlike Calculate, an unsupported Night request falls back to Regular instead of throwing,
    /// and the worksheet records the rate type actually used. Classifications are copied into a
    /// list once, so the breakdowns line up with them by index.
    /// </summary>
    public static LaborRateWorksheet BuildWorksheet(LaborRateSheet sheet, LaborRateType rateType)
    {
        ArgumentNullException.ThrowIfNull(sheet);

        if (rateType == LaborRateType.Night && !sheet.SupportsNight)
        {
            rateType = LaborRateType.Regular;
        }

        var classifications = sheet.Classifications.ToList();
        var breakdowns = classifications
            .Select(c => Calculate(sheet, c, rateType))
            .ToList();

        return new LaborRateWorksheet(sheet, rateType, classifications, breakdowns);
    }

    /// <summary>
    /// Field formula: A is base times multiplier plus a flat vacation amount. Liability and workers
    /// comp are percentages of A and form B, and the five payroll taxes, also on A, form C. D is
    /// the flat benefits plus pension, and the loaded rate adds flat overhead to A+B+C+D. Example:
    /// 60.00 plus 2.00 vacation gives A 62.00, and a liability percent of 0.05 adds 3.10.
    /// </summary>
    private static LaborRateBreakdown CalculateField(LaborRateSheet sheet, LaborRateClassification classification, LaborRateType rateType, decimal multiplier, decimal baseRate, decimal baseTimesMultiplier)
    {
        var vacation = Money(sheet.VacationAmount);
        var subA = Money(baseTimesMultiplier + vacation);
        var liability = Pct(subA, sheet.LiabilityPercent);
        var comp = Pct(subA, sheet.WorkmensCompPercent);
        var subB = Money(liability + comp);
        var fica = Pct(subA, sheet.FicaPercent);
        var medicare = Pct(subA, sheet.MedicarePercent);
        var futa = Pct(subA, sheet.FutaPercent);
        var suta = Pct(subA, sheet.SutaPercent);
        var ett = Pct(subA, sheet.EttPercent);
        var subC = Money(fica + medicare + futa + suta + ett);
        // Pension is the one benefit scaled per classification; the default factor of 1.0 takes it
        // in full.
        var pension = Money(sheet.Pension * classification.PensionFactor);
        var annuity = Money(sheet.Annuity);
        var apprenticeship = Money(sheet.ApprenticeshipTraining);
        var contractAdmin = Money(sheet.ContractAdministration);
        var health = Money(sheet.HealthWelfare);
        var laborMgmt = Money(sheet.LaborManagement);
        var other = Money(sheet.OtherBenefits);
        var subD = Money(annuity + apprenticeship + contractAdmin + health + laborMgmt + pension + other);
        var baseTotal = Money(subA + subB + subC + subD);
        var overhead = Money(sheet.Overhead);
        var loaded = Money(baseTotal + overhead);

        return new LaborRateBreakdown
        {
            Kind = LaborRateKind.Field,
            RateType = rateType,
            ClassificationName = classification.Name,
            Multiplier = multiplier,
            BaseRate = baseRate,
            BaseTimesMultiplier = baseTimesMultiplier,
            Vacation = vacation,
            SubTotalA = subA,
            Liability = liability,
            WorkmensComp = comp,
            SubTotalB = subB,
            Fica = fica,
            Medicare = medicare,
            Futa = futa,
            Suta = suta,
            Ett = ett,
            SubTotalC = subC,
            Annuity = annuity,
            ApprenticeshipTraining = apprenticeship,
            ContractAdministration = contractAdmin,
            HealthWelfare = health,
            LaborManagement = laborMgmt,
            Pension = pension,
            OtherBenefits = other,
            K401 = 0,
            HealthInsurance = 0,
            SubTotalD = subD,
            BaseTotal = baseTotal,
            Overhead = overhead,
            LoadedRate = loaded
        };
    }

    /// <summary>
    /// Shop formula: A is base times multiplier alone. Liability, taxes and 401k are percentages of
    /// A, but workers comp and vacation are percentages of the base rate before the multiplier, so
    /// they do not grow with overtime. Example: a base of 30.00 at 1.5 gives A 45.00, yet a comp
    /// percent of 0.10 charges 3.00, not 4.50.
    /// </summary>
    private static LaborRateBreakdown CalculateShop(LaborRateSheet sheet, LaborRateClassification classification, LaborRateType rateType, decimal multiplier, decimal baseRate, decimal baseTimesMultiplier)
    {
        var subA = baseTimesMultiplier;
        var liability = Pct(subA, sheet.LiabilityPercent);
        var comp = Pct(baseRate, sheet.WorkmensCompPercent);
        var subB = Money(liability + comp);
        var fica = Pct(subA, sheet.FicaPercent);
        var medicare = Pct(subA, sheet.MedicarePercent);
        var futa = Pct(subA, sheet.FutaPercent);
        var suta = Pct(subA, sheet.SutaPercent);
        var ett = Pct(subA, sheet.EttPercent);
        var subC = Money(fica + medicare + futa + suta + ett);
        var k401 = Pct(subA, sheet.K401Percent);
        var vacation = Pct(baseRate, sheet.VacationPercent);
        var health = Money(sheet.HealthInsurance);
        var subD = Money(k401 + vacation + health);
        var baseTotal = Money(subA + subB + subC + subD);
        var overhead = Money(sheet.Overhead);
        var loaded = Money(baseTotal + overhead);

        return new LaborRateBreakdown
        {
            Kind = LaborRateKind.Shop,
            RateType = rateType,
            ClassificationName = classification.Name,
            Multiplier = multiplier,
            BaseRate = baseRate,
            BaseTimesMultiplier = baseTimesMultiplier,
            SubTotalA = subA,
            Liability = liability,
            WorkmensComp = comp,
            SubTotalB = subB,
            Fica = fica,
            Medicare = medicare,
            Futa = futa,
            Suta = suta,
            Ett = ett,
            SubTotalC = subC,
            K401 = k401,
            Vacation = vacation,
            HealthInsurance = health,
            SubTotalD = subD,
            BaseTotal = baseTotal,
            Overhead = overhead,
            LoadedRate = loaded
        };
    }

    /// <summary>
    /// The percent is applied as a plain multiplier, so 0.062 of 100.00 gives 6.20. Rounding is to
    /// two places with midpoints away from zero: 12.345 becomes 12.35.
    /// </summary>
    private static decimal Pct(decimal amount, decimal percent) => Money(amount * percent);
    private static decimal Money(decimal d) => Math.Round(d, 2, MidpointRounding.AwayFromZero);
}
