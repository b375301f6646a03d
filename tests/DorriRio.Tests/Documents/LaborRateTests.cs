/*
 * Checks how a labour classification's base wage becomes a loaded hourly rate. The wage is
 * multiplied for the rate type; on a field sheet flat vacation is added to give subtotal A, and
 * percentage charges, payroll taxes rounded to cents, flat benefits and overhead are added on top.
 * On a shop sheet workers' comp and vacation are taken on the base wage, so overtime does not
 * raise them. Loaded rates can be written into the bid rates for the sheet's kind, and shop sheets
 * have no night rate.
 */
using Cards.Documents;

namespace DorriRio.Tests.Documents;

public class LaborRateTests
{
    // A sheet with only the charges a case names: the seeded taxes and overhead are cleared.
    static LaborRateSheet Sheet(LaborRateKind kind) => new()
    {
        Kind = kind,
        NightMultiplier = 1.15m,
        LiabilityPercent = 0m,
        FicaPercent = 0m,
        MedicarePercent = 0m,
        FutaPercent = 0m,
        SutaPercent = 0m,
        EttPercent = 0m,
        Overhead = 0m,
    };

    [Fact]
    public void Field_loaded_rate_adds_vacation_then_percent_charges_benefits_and_overhead()
    {
        var sheet = Sheet(LaborRateKind.Field);
        sheet.VacationAmount = 2m;
        sheet.LiabilityPercent = 0.10m;
        sheet.WorkmensCompPercent = 0.05m;
        sheet.FicaPercent = 0.062m;
        sheet.MedicarePercent = 0.0145m;
        sheet.Pension = 5m;
        sheet.Annuity = 1m;
        sheet.Overhead = 3m;
        var journeyman = sheet.AddClassification("Journeyman", 40m);

        // Overtime multiplies the 40 base by 1.5, giving 60, and vacation adds 2 to reach 62.
        var b = LaborRateCalculator.Calculate(sheet, journeyman, LaborRateType.Overtime);

        Assert.Equal(60m, b.BaseTimesMultiplier);
        Assert.Equal(62m, b.SubTotalA);       // wage plus flat vacation
        // Liability is 10 percent of 62 (6.20) and comp is 5 percent of 62 (3.10).
        Assert.Equal(9.30m, b.SubTotalB);     // liability 6.20 + comp 3.10
        // FICA is 6.2 percent of 62 = 3.844, rounded to 3.84, and Medicare is 1.45 percent of 62 =
        // 0.899, rounded to 0.90.
        Assert.Equal(4.74m, b.SubTotalC);     // FICA 3.84 + Medicare 0.90, each rounded to cents
        Assert.Equal(6m, b.SubTotalD);        // pension 5 + annuity 1
        // The sum is 62 + 9.30 + 4.74 + 6 + 3 of overhead = 85.04.
        Assert.Equal(85.04m, b.LoadedRate);
    }

    [Fact]
    public void Shop_comp_and_vacation_are_on_the_base_rate_so_overtime_does_not_raise_them()
    {
        var sheet = Sheet(LaborRateKind.Shop);
        sheet.LiabilityPercent = 0.10m;
        sheet.WorkmensCompPercent = 0.05m;
        sheet.FicaPercent = 0.062m;
        sheet.K401Percent = 0.04m;
        sheet.VacationPercent = 0.04m;
        sheet.HealthInsurance = 2m;
        var welder = sheet.AddClassification("Welder", 30m);

        var b = LaborRateCalculator.Calculate(sheet, welder, LaborRateType.Overtime);

        // Comp is 5 percent of the 30 base, not of the 45 overtime wage.
        Assert.Equal(1.50m, b.WorkmensComp);
        Assert.Equal(1.20m, b.Vacation);
        // The 30 base becomes 45 at overtime; the expected total splits as liability 4.50 plus
        // comp 1.50, FICA 6.2 percent of 45 = 2.79, and 401k 1.80 plus health 2 plus vacation
        // 1.20.
        Assert.Equal(58.79m, b.LoadedRate);   // 45 + 6.00 + 2.79 + 5.00
    }

    [Fact]
    public void Loaded_rates_go_into_the_bid_rates_of_the_sheet_kind()
    {
        var sheet = Sheet(LaborRateKind.Field);
        var c = sheet.AddClassification("Helper", 20m);
        var rates = new BidRates();

        // With every charge cleared, each loaded rate is the 20 base times that rate type's
        // multiplier: 1.5 for overtime, 2 for double time and the sheet's 1.15 for night.
        LaborRateCalculator.ApplyLoadedRates(sheet, c, rates);

        Assert.Equal(20m, rates.fieldRate);
        Assert.Equal(30m, rates.fieldOTRate);
        Assert.Equal(40m, rates.fieldDTRate);
        Assert.Equal(23m, rates.fieldNightRate);
        // A field sheet writes only the field rates and leaves the shop rates untouched.
        Assert.Equal(0m, rates.shopRate);
    }

    [Fact]
    public void Shop_sheets_have_no_night_rate()
    {
        var sheet = Sheet(LaborRateKind.Shop);
        var c = sheet.AddClassification("Fitter", 25m);

        // Asking a shop sheet directly for a night rate throws, while building a worksheet for
        // night falls back to the regular rate type.
        Assert.Throws<InvalidOperationException>(() => LaborRateCalculator.Calculate(sheet, c, LaborRateType.Night));
        Assert.Equal(LaborRateType.Regular, LaborRateCalculator.BuildWorksheet(sheet, LaborRateType.Night).RateType);
    }
}
