/*
 * Holds the state behind a bidding rates screen: one company's labor rate sheets grouped into a
 * department tree, plus the selected sheet, classification and rate type. Construction starts
 * loading the company, which fills in default departments and sheets, stores it in the repository
 * and selects the first sheet. Setting the company rebuilds the tree, and setting a sheet cascades
 * into department, classification and rate type before re-raising every sheet-derived property.
 * The add and remove commands edit the company's sheet and classification lists in place, each
 * guarded by the Bids edit permission, then rebuild or re-raise so bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace DorriRio.Bids;

public class BiddingRatesViewModel : CardsViewModelBase
{
    private Company _company;
    private LaborRateSheet _selectedSheet;
    private LaborRateClassification _selectedClassification;
    private LaborRateType _selectedRateType;
    private string _selectedDepartment;
    private IReadOnlyList<LaborRateDepartmentGroup> _tree = Array.Empty<LaborRateDepartmentGroup>();

    public BiddingRatesViewModel(ILocator loc) : base(loc)
    {
        Busy(LoadCompany);
    }

    public override string DisplayName => "Bidding Rates";

    protected override bool CanEdit => IsEditAuthorized("Bids");

    public Company CurrentCompany
    {
        get => _company;
        set
        {
            // Only a real change rebuilds the tree, so reassigning the same company leaves tree
            // and selection alone.
            if (Set(ref _company, value))
                RebuildTree();
        }
    }

    public IReadOnlyList<LaborRateDepartmentGroup> Tree
    {
        get => _tree;
        private set => Set(ref _tree, value);
    }

    public LaborRateSheet SelectedSheet
    {
        get => _selectedSheet;
        set
        {
            // Returning on no change skips the cascade below, so re-selecting the same sheet keeps
            // its classification and rate type.
            if (!Set(ref _selectedSheet, value))
                return;

            if (value is not null)
                SelectedDepartment = value.Department;

            // The classification is kept only when the new sheet contains it; otherwise the
            // Journeyman-or-first default is picked, or null for a null sheet.
            if (SelectedClassification is null || value is null || !value.Classifications.Contains(SelectedClassification))
                SelectedClassification = value is null ? null : DefaultClassification(value);

            // A sheet may not offer the current rate type; Regular is the fallback used
            // everywhere here.
            if (value is not null && !value.AvailableRateTypes.Contains(SelectedRateType))
                SelectedRateType = LaborRateType.Regular;

            RaiseSheetProperties();
        }
    }

    public LaborRateClassification SelectedClassification
    {
        get => _selectedClassification;
        set => Set(ref _selectedClassification, value);
    }

    public LaborRateType SelectedRateType
    {
        get => _selectedRateType;
        set
        {
            // Coerces a rate type the selected sheet does not offer to Regular; with no sheet
            // selected any value is accepted.
            if (SelectedSheet is not null && !SelectedSheet.AvailableRateTypes.Contains(value))
                value = LaborRateType.Regular;

            if (Set(ref _selectedRateType, value))
                RaisePropertyChanged(nameof(Worksheet));
        }
    }

    public string SelectedDepartment
    {
        get => _selectedDepartment;
        set => Set(ref _selectedDepartment, value);
    }

    public object SelectedTreeItem
    {
        get
        {
            // Reports the sheet when one is selected, else the group whose department matches
            // SelectedDepartment, or null if none matches.
            return SelectedSheet as object
                   ?? Tree.FirstOrDefault(g => g.Department == SelectedDepartment);
        }
        set
        {
            // A group or a department name selects that department's first sheet, null when it has
            // none; any other value changes nothing but still raises the change.
            if (value is LaborRateSheet sheet)
            {
                SelectedSheet = sheet;
            }
            else if (value is LaborRateDepartmentGroup group)
            {
                SelectedDepartment = group.Department;
                SelectedSheet = group.Sheets.FirstOrDefault();
            }
            else if (value is string department)
            {
                SelectedDepartment = department;
                SelectedSheet = Tree.FirstOrDefault(g => g.Department == department)?.Sheets.FirstOrDefault();
            }

            RaisePropertyChanged(nameof(SelectedTreeItem));
        }
    }

    /// <summary>
    /// With no sheet selected, the three standard rate types are offered.
    /// </summary>
    public IReadOnlyList<LaborRateType> RateTypes
        => SelectedSheet?.AvailableRateTypes ??
           new[] { LaborRateType.Regular, LaborRateType.Overtime, LaborRateType.DoubleTime };

    public LaborRateWorksheet Worksheet
        => SelectedSheet is null ? null : LaborRateCalculator.BuildWorksheet(SelectedSheet, SelectedRateType);

    public bool CanAddLaborType => CurrentCompany is not null && CanEdit;

    public bool CanRemoveLaborType => SelectedSheet is not null && CanEdit;

    public bool CanAddClassification => SelectedSheet is not null && CanEdit;

    public bool CanRemoveClassification => SelectedClassification is not null && CanEdit;

    public bool CanApplyToBidDefaults => SelectedSheet is not null && CanEdit;

    public void AddLaborType()
    {
        if (CurrentCompany is null || !CanEdit) return;

        // With no department chosen the sheet goes to FIELD; only SHOP, in any letter case, gives
        // a Shop kind, so shop gives Shop and Electrical gives Field.
        var department = SelectedDepartment ?? "FIELD";
        var kind = string.Equals(department, "SHOP", StringComparison.OrdinalIgnoreCase)
            ? LaborRateKind.Shop
            : LaborRateKind.Field;

        var sheet = LaborRateSheet.CreateBlank(department, kind);
        CurrentCompany.LaborRateSheets.Add(sheet);
        // The tree is rebuilt before selecting so the new sheet is already in it when
        // SelectedTreeItem is raised.
        RebuildTree();
        SelectedSheet = sheet;
    }

    public void RemoveLaborType()
    {
        if (CurrentCompany is null || SelectedSheet is null || !CanEdit) return;

        CurrentCompany.LaborRateSheets.Remove(SelectedSheet);
        // Clearing the selection first drops the removed sheet from view; afterwards the first
        // sheet in tree order, or null, is selected.
        SelectedSheet = null;
        RebuildTree();
        SelectedSheet = Tree.SelectMany(g => g.Sheets).FirstOrDefault();
    }

    public void AddClassification()
    {
        if (SelectedSheet is null || !CanEdit) return;
        SelectedClassification = SelectedSheet.AddClassification("New Class", 0m, 1m);
        RaiseSheetProperties();
    }

    public void RemoveClassification()
    {
        if (SelectedSheet is null || SelectedClassification is null || !CanEdit) return;
        SelectedSheet.Classifications.Remove(SelectedClassification);
        // Selection moves to the first remaining classification, or null once the list is empty,
        // which disables removal.
        SelectedClassification = SelectedSheet.Classifications.FirstOrDefault();
        RaiseSheetProperties();
    }

    public void ApplyToBidDefaults()
    {
        if (CurrentCompany is null || SelectedSheet is null || !CanEdit) return;

        // Falls back from the selected classification to the first whose name contains Journeyman,
        // ignoring case, then to the first of any kind; a sheet with no classifications applies
        // nothing.
        var classification = SelectedClassification
                             ?? SelectedSheet.Classifications.FirstOrDefault(c =>
                                 c.Name.Contains("Journeyman", StringComparison.OrdinalIgnoreCase))
                             ?? SelectedSheet.Classifications.FirstOrDefault();
        if (classification is null) return;

        LaborRateCalculator.ApplyLoadedRates(SelectedSheet, classification, CurrentCompany.DefaultBiddingRates);
    }

    public void RefreshWorksheet()
    {
        RebuildTree();
        RaiseSheetProperties();
    }

    private async Task LoadCompany()
    {
        var company = await Company();
        // The Ensure calls run before CurrentCompany is set, so the tree built by its setter
        // reflects whatever they add.
        company.EnsureDefaultDepartments();
        company.EnsureDefaultLaborRateSheets();
        CurrentCompany = Repository.StoreItem(company);
        SelectedSheet = Tree.SelectMany(g => g.Sheets).FirstOrDefault();
    }

    private static LaborRateClassification DefaultClassification(LaborRateSheet sheet)
    {
        return sheet.Classifications.FirstOrDefault(c =>
                   c.Name.Contains("Journeyman", StringComparison.OrdinalIgnoreCase))
               ?? sheet.Classifications.FirstOrDefault();
    }

    private void RebuildTree()
    {
        // A null company yields an empty tree rather than null, so the lookups on Tree need no
        // null check.
        Tree = CurrentCompany is null
            ? Array.Empty<LaborRateDepartmentGroup>()
            : LaborRateSheet.GroupByDepartment(CurrentCompany.LaborRateSheets, CurrentCompany.Departments);
        // CanAddLaborType depends on the company, so it is raised wherever the company's sheets
        // are regrouped.
        RaisePropertyChanged(nameof(CanAddLaborType));
    }

    private void RaiseSheetProperties()
    {
        RaisePropertyChanged(nameof(RateTypes));
        RaisePropertyChanged(nameof(Worksheet));
        RaisePropertyChanged(nameof(CanRemoveLaborType));
        RaisePropertyChanged(nameof(CanAddClassification));
        RaisePropertyChanged(nameof(CanRemoveClassification));
        RaisePropertyChanged(nameof(CanApplyToBidDefaults));
        // Raised last because its getter reads the current SelectedSheet and the rebuilt Tree.
        RaisePropertyChanged(nameof(SelectedTreeItem));
    }
}
