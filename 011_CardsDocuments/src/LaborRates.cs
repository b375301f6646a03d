/*
 * Models a labor rate sheet: rate-type multipliers, percentage burdens, flat benefit amounts,
 * overhead, and a list of classifications that each carry a base rate and a pension factor. The
 * sheet's Kind decides whether the Night rate exists; SupportsNight gates AvailableRateTypes,
 * MultiplierFor and SetMultiplier alike. Static factories build a field preset and a shop preset,
 * CreateBlank starts a new sheet from one of them, and EnsureDefaults seeds an empty collection
 * with both. CopyFrom and CloneDetached copy every value and rebuild the classifications.
 * GroupByDepartment buckets sheets under department names in company order, appending any extra
 * department names found on the sheets.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public class LaborRateSheet : SubDocument
{
    /// <summary>
    /// Not initialized here; InitCollections creates it, so AddClassification and CopyFrom need
    /// that override to have run first.
    /// </summary>
    private ObservableDocumentCollection<LaborRateClassification> _classifications;
    private string _name = string.Empty;
    private string _department = string.Empty;
    private string _trade = string.Empty;
    private string _unionLocal = string.Empty;
    private DateTime _effectiveDate = new DateTime(2026, 1, 1);
    private decimal _regularMultiplier = 1.00m;
    private decimal _overtimeMultiplier = 1.50m;
    private decimal _doubleTimeMultiplier = 2.00m;
    private decimal _nightMultiplier = 1.25m;
    /// <summary>
    /// The field preset fills VacationAmount and the shop preset fills VacationPercent, so on those
    /// presets the other one stays zero.
    /// </summary>
    private decimal _vacationAmount;
    private decimal _vacationPercent;
    /// <summary>
    /// The ...Percent defaults are written as fractions, for example 0.08 rather than 8.
    /// </summary>
    private decimal _liabilityPercent = 0.08m;
    private decimal _workmensCompPercent;
    private decimal _ficaPercent = 0.062m;
    private decimal _medicarePercent = 0.0145m;
    private decimal _futaPercent = 0.012m;
    private decimal _sutaPercent = 0.062m;
    private decimal _ettPercent = 0.001m;
    /// <summary>
    /// These flat benefit amounts have no default; the field preset fills them and the shop preset
    /// leaves them at zero.
    /// </summary>
    private decimal _annuity;
    private decimal _apprenticeshipTraining;
    private decimal _contractAdministration;
    private decimal _healthWelfare;
    private decimal _laborManagement;
    private decimal _pension;
    private decimal _otherBenefits;
    /// <summary>
    /// Only the shop preset sets K401Percent and HealthInsurance; the field preset leaves both at
    /// zero.
    /// </summary>
    private decimal _k401Percent;
    private decimal _healthInsurance;
    private decimal _overhead = 26.00m;

    protected override void InitCollections() => _classifications =
        new ObservableDocumentCollection<LaborRateClassification>(this, nameof(Classifications));

    public string Name { get => _name; set => Set(ref _name, value); }

    public string Department { get => _department; set => Set(ref _department, value); }

    public LaborRateKind Kind { get => _kind; set => Set(ref _kind, value); }
    /// <summary>
    /// Declared without an initializer, so a new sheet has the enum's default value until Kind is
    /// set, and SupportsNight follows from that.
    /// </summary>
    private LaborRateKind _kind;

    public string Trade { get => _trade; set => Set(ref _trade, value); }
    public string UnionLocal { get => _unionLocal; set => Set(ref _unionLocal, value); }
    public DateTime EffectiveDate { get => _effectiveDate; set => Set(ref _effectiveDate, value); }

    public decimal RegularMultiplier { get => _regularMultiplier; set => Set(ref _regularMultiplier, value); }
    public decimal OvertimeMultiplier { get => _overtimeMultiplier; set => Set(ref _overtimeMultiplier, value); }
    public decimal DoubleTimeMultiplier { get => _doubleTimeMultiplier; set => Set(ref _doubleTimeMultiplier, value); }
    public decimal NightMultiplier { get => _nightMultiplier; set => Set(ref _nightMultiplier, value); }
    public decimal VacationAmount { get => _vacationAmount; set => Set(ref _vacationAmount, value); }
    public decimal VacationPercent { get => _vacationPercent; set => Set(ref _vacationPercent, value); }
    public decimal LiabilityPercent { get => _liabilityPercent; set => Set(ref _liabilityPercent, value); }
    public decimal WorkmensCompPercent { get => _workmensCompPercent; set => Set(ref _workmensCompPercent, value); }
    public decimal FicaPercent { get => _ficaPercent; set => Set(ref _ficaPercent, value); }
    public decimal MedicarePercent { get => _medicarePercent; set => Set(ref _medicarePercent, value); }
    public decimal FutaPercent { get => _futaPercent; set => Set(ref _futaPercent, value); }
    public decimal SutaPercent { get => _sutaPercent; set => Set(ref _sutaPercent, value); }
    public decimal EttPercent { get => _ettPercent; set => Set(ref _ettPercent, value); }
    public decimal Annuity { get => _annuity; set => Set(ref _annuity, value); }
    public decimal ApprenticeshipTraining { get => _apprenticeshipTraining; set => Set(ref _apprenticeshipTraining, value); }
    public decimal ContractAdministration { get => _contractAdministration; set => Set(ref _contractAdministration, value); }
    public decimal HealthWelfare { get => _healthWelfare; set => Set(ref _healthWelfare, value); }
    public decimal LaborManagement { get => _laborManagement; set => Set(ref _laborManagement, value); }
    public decimal Pension { get => _pension; set => Set(ref _pension, value); }
    public decimal OtherBenefits { get => _otherBenefits; set => Set(ref _otherBenefits, value); }
    public decimal K401Percent { get => _k401Percent; set => Set(ref _k401Percent, value); }
    public decimal HealthInsurance { get => _healthInsurance; set => Set(ref _healthInsurance, value); }
    public decimal Overhead { get => _overhead; set => Set(ref _overhead, value); }

    public ObservableDocumentCollection<LaborRateClassification> Classifications
    {
        get => _classifications;
        set => SetCollection(ref _classifications, value, nameof(Classifications));
    }

    /// <summary>Night differential applies to field labor only.</summary>
    public bool SupportsNight => Kind == LaborRateKind.Field;

    /// <summary>Rate types available for this labor category.</summary>
    public IReadOnlyList<LaborRateType> AvailableRateTypes =>
        SupportsNight
            ? new[] { LaborRateType.Regular, LaborRateType.Overtime, LaborRateType.DoubleTime, LaborRateType.Night }
            : new[] { LaborRateType.Regular, LaborRateType.Overtime, LaborRateType.DoubleTime };

    /// <summary>
    /// Returns the stored multiplier for a rate type; with the presets, Overtime gives 1.50. Night
    /// on a non-field sheet throws rather than returning a value, and any rate type not listed
    /// falls back to RegularMultiplier.
    /// </summary>
    public decimal MultiplierFor(LaborRateType rateType) =>
        rateType switch
        {
            LaborRateType.Regular => RegularMultiplier,
            LaborRateType.Overtime => OvertimeMultiplier,
            LaborRateType.DoubleTime => DoubleTimeMultiplier,
            LaborRateType.Night when SupportsNight => NightMultiplier,
            LaborRateType.Night => throw new InvalidOperationException("Shop labor has no Night rate. Use Field Night only."),
            _ => RegularMultiplier
        };

    /// <summary>
    /// Mirrors MultiplierFor for writes. A rate type with no case is ignored, so nothing is stored,
    /// whereas MultiplierFor would read RegularMultiplier for it.
    /// </summary>
    public void SetMultiplier(LaborRateType rateType, decimal value)
    {
        switch (rateType)
        {
            case LaborRateType.Regular:
                RegularMultiplier = value;
                break;
            case LaborRateType.Overtime:
                OvertimeMultiplier = value;
                break;
            case LaborRateType.DoubleTime:
                DoubleTimeMultiplier = value;
                break;
            case LaborRateType.Night:
                // The guard runs before any assignment, so a rejected Night write leaves
                // NightMultiplier unchanged.
                if (!SupportsNight)
                    throw new InvalidOperationException("Shop labor has no Night rate. Use Field Night only.");
                NightMultiplier = value;
                break;
        }
    }

    /// <summary>
    /// Builds a new classification, appends it to Classifications and returns it so the caller can
    /// keep editing it. The pension factor defaults to 1.00, and names are not checked for
    /// duplicates.
    /// </summary>
    public LaborRateClassification AddClassification(string name, decimal baseRate, decimal pensionFactor = 1.00m)
    {
        var classification = new LaborRateClassification
        {
            Name = name,
            BaseRate = baseRate,
            PensionFactor = pensionFactor
        };
        Classifications.Add(classification);
        return classification;
    }

    /// <summary>
    /// Makes a new sheet and copies this one into it. Because CopyFrom rebuilds the
    /// classifications, the clone's classification objects are separate from the source's.
    /// </summary>
    public LaborRateSheet CloneDetached()
    {
        var clone = new LaborRateSheet();
        clone.CopyFrom(this);
        return clone;
    }

    public void CopyFrom(LaborRateSheet other)
    {
        ArgumentNullException.ThrowIfNull(other);
        // Copying a sheet onto itself would clear Classifications at the end and then enumerate
        // the now-empty list, losing every classification, so self-copy returns early.
        if (ReferenceEquals(this, other))
            return;

        Name = other.Name;
        Department = other.Department;
        Kind = other.Kind;
        Trade = other.Trade;
        UnionLocal = other.UnionLocal;
        EffectiveDate = other.EffectiveDate;
        RegularMultiplier = other.RegularMultiplier;
        OvertimeMultiplier = other.OvertimeMultiplier;
        DoubleTimeMultiplier = other.DoubleTimeMultiplier;
        // NightMultiplier is assigned through the property rather than SetMultiplier, so copying a
        // shop sheet never hits the Night guard.
        NightMultiplier = other.NightMultiplier;
        VacationAmount = other.VacationAmount;
        VacationPercent = other.VacationPercent;
        LiabilityPercent = other.LiabilityPercent;
        WorkmensCompPercent = other.WorkmensCompPercent;
        FicaPercent = other.FicaPercent;
        MedicarePercent = other.MedicarePercent;
        FutaPercent = other.FutaPercent;
        SutaPercent = other.SutaPercent;
        EttPercent = other.EttPercent;
        Annuity = other.Annuity;
        ApprenticeshipTraining = other.ApprenticeshipTraining;
        ContractAdministration = other.ContractAdministration;
        HealthWelfare = other.HealthWelfare;
        LaborManagement = other.LaborManagement;
        Pension = other.Pension;
        OtherBenefits = other.OtherBenefits;
        K401Percent = other.K401Percent;
        HealthInsurance = other.HealthInsurance;
        Overhead = other.Overhead;

        // Existing classifications are discarded and re-created through AddClassification. Only
        // Name, BaseRate and PensionFactor carry over.
        Classifications.Clear();
        foreach (var classification in other.Classifications)
            AddClassification(classification.Name, classification.BaseRate, classification.PensionFactor);
    }

    /// <summary>
    /// Seeds only a non-null, empty collection, adding the field sheet and then the shop sheet; a
    /// collection that already holds even one sheet is left alone.
    /// </summary>
    public static void EnsureDefaults(ObservableDocumentCollection<LaborRateSheet> sheets)
    {
        if (sheets is null || sheets.Count > 0)
            return;

        sheets.Add(Create2026Field());
        sheets.Add(Create2026Shop());
    }

    /// <summary>
    /// Builds the field preset with Kind Field, so Night is available and NightMultiplier is 1.25,
    /// plus four classifications.
    /// </summary>
    public static LaborRateSheet Create2026Field()
    {
        var sheet = new LaborRateSheet
        {
            Name = "Ironworker LA (Zone 3)",
            Department = "FIELD",
            Kind = LaborRateKind.Field,
            Trade = "Ironworker LA (Zone 3)",
            UnionLocal = "#433",
            EffectiveDate = new DateTime(2026, 1, 1),
            RegularMultiplier = 1.00m,
            OvertimeMultiplier = 1.50m,
            DoubleTimeMultiplier = 2.00m,
            NightMultiplier = 1.25m,
            VacationAmount = 6.35m,
            LiabilityPercent = 0.08m,
            WorkmensCompPercent = 0.01934m,
            FicaPercent = 0.062m,
            MedicarePercent = 0.0145m,
            FutaPercent = 0.012m,
            SutaPercent = 0.062m,
            EttPercent = 0.001m,
            Annuity = 6.56m,
            ApprenticeshipTraining = 0.72m,
            ContractAdministration = 0.03m,
            HealthWelfare = 13.80m,
            LaborManagement = 0.45m,
            Pension = 9.32m,
            OtherBenefits = 0.04m,
            Overhead = 26.00m
        };

        // The first classification gets a pension factor of 0.90; the rest use 1.00.
        sheet.AddClassification("Apprentice", 50.35m, 0.90m);
        sheet.AddClassification("Journeyman", 55.94m, 1.00m);
        sheet.AddClassification("Foreman", 61.53m, 1.00m);
        sheet.AddClassification("General Foreman", 67.68m, 1.00m);
        return sheet;
    }

    /// <summary>
    /// Builds the shop preset. NightMultiplier is not set, so it keeps the field default 1.25, but
    /// MultiplierFor never returns it because Kind is Shop. UnionLocal stays empty.
    /// </summary>
    public static LaborRateSheet Create2026Shop()
    {
        var sheet = new LaborRateSheet
        {
            Name = "Shop Labor",
            Department = "SHOP",
            Kind = LaborRateKind.Shop,
            Trade = "Shop Labor",
            EffectiveDate = new DateTime(2026, 1, 1),
            RegularMultiplier = 1.00m,
            OvertimeMultiplier = 1.50m,
            DoubleTimeMultiplier = 2.00m,
            VacationPercent = 0.058m,
            LiabilityPercent = 0.08m,
            WorkmensCompPercent = 0.015m,
            FicaPercent = 0.062m,
            MedicarePercent = 0.0145m,
            FutaPercent = 0.012m,
            SutaPercent = 0.062m,
            EttPercent = 0.001m,
            K401Percent = 0.03m,
            HealthInsurance = 13.20m,
            Overhead = 26.00m
        };

        // These calls omit the pension factor, so each shop classification gets 1.00.
        sheet.AddClassification("Skilled", 28.00m);
        sheet.AddClassification("Journeyman", 38.00m);
        sheet.AddClassification("Foreman", 41.50m);
        return sheet;
    }

    /// <summary>
    /// Starts from the preset matching kind, so all rates and classifications come from that
    /// preset, and then replaces the identifying fields. For example, CreateBlank("PAINT", Shop)
    /// yields Name "New Labor Type", Department "PAINT", Trade "Shop Labor", the shop rates and
    /// three classifications.
    /// </summary>
    public static LaborRateSheet CreateBlank(string department, LaborRateKind kind)
    {
        var sheet = kind == LaborRateKind.Field ? Create2026Field() : Create2026Shop();
        sheet.Name = "New Labor Type";
        sheet.Department = department;
        sheet.Kind = kind;
        sheet.Trade = kind == LaborRateKind.Field ? "Field Labor" : "Shop Labor";
        // A field sheet keeps the preset's UnionLocal; only shop sheets clear it.
        if (kind == LaborRateKind.Shop)
            sheet.UnionLocal = string.Empty;
        return sheet;
    }

    /// <summary>
    /// Null inputs count as empty. Group order is the sorted company department names with blanks
    /// dropped, followed by sheet departments not yet present, compared case-insensitively.
    /// Example: departments FIELD and SHOP with sheets in "field", "Shop" and "Paint" give groups
    /// FIELD, SHOP and Paint, and FIELD holds the "field" sheet.
    /// </summary>
    public static IReadOnlyList<LaborRateDepartmentGroup> GroupByDepartment(
        IEnumerable<LaborRateSheet> sheets,
        IEnumerable<CompanyDepartment> departments)
    {
        var list = (sheets ?? Array.Empty<LaborRateSheet>()).ToList();
        var ordered = CompanyDepartment.Sorted(departments ?? Array.Empty<CompanyDepartment>())
            .Select(d => d.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();

        // The check runs against the growing list, so a department that appears on several sheets
        // is appended only once, at its first appearance.
        foreach (var extra in list.Select(s => s.Department).Where(d => !string.IsNullOrWhiteSpace(d)))
            if (!ordered.Any(n => string.Equals(n, extra, StringComparison.OrdinalIgnoreCase)))
                ordered.Add(extra);

        // Reached only when no company department and no sheet has a usable name; the order then
        // comes from the first item of each CompanyDepartment.Defaults entry.
        if (ordered.Count == 0)
            ordered.AddRange(CompanyDepartment.Defaults.Select(d => d.Item1));

        // Each group gets its own list of matching sheets. A group may be empty, and a sheet whose
        // department is blank lands in no group.
        return ordered
            .Select(name => new LaborRateDepartmentGroup(
                name,
                list.Where(s => string.Equals(s.Department, name, StringComparison.OrdinalIgnoreCase)).ToList()))
            .ToList();
    }
}

/// <summary>
/// Pairs a department name with the sheets grouped under it; both are fixed at construction.
/// </summary>
public sealed class LaborRateDepartmentGroup
{
    /// <summary>
    /// Stores the arguments as given, without null checks or copying.
    /// </summary>
    public LaborRateDepartmentGroup(string department, IReadOnlyList<LaborRateSheet> sheets)
    {
        Department = department;
        Sheets = sheets;
    }

    public string Department { get; }
    public IReadOnlyList<LaborRateSheet> Sheets { get; }
}
