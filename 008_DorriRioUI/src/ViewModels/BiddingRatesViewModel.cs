/*
 * Holds the selection and editing state for a company's labor rate sheets. LoadAsync fetches the
 * company, fills in default departments and sheets, stores it in the repository and picks a
 * starting sheet. The Select methods then keep department, sheet, classification and rate type
 * consistent with each other, and each one raises OnChange. Edits change the in-memory company
 * directly and return early without CanEdit; SaveAsync persists the repository later. Busy-state
 * changes from BusyService are forwarded through OnChange until Dispose unhooks them.
 */
using Cards.Documents;
using MudBlazor;
using Dorririo.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class BiddingRatesViewModel : IDisposable
{
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly Calteto.Repository.ILocator _locator;

    public event Action? OnChange;

    public BiddingRatesViewModel(
        BusyService busy,
        ISnackbar snackbar,
        Calteto.Repository.ILocator locator)
    {
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // The busy service keeps a reference to this view model through this handler until Dispose
        // removes it.
        _busy.OnChange += Notify;
    }

    public Calteto.Repository.ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;
    public string Title => "Bidding Rates";

    public Company? CurrentCompany { get; set; }
    public LaborRateSheet? SelectedSheet { get; private set; }
    public LaborRateClassification? SelectedClassification { get; private set; }
    public LaborRateType SelectedRateType { get; private set; }
    public string? SelectedDepartment { get; private set; }

    /// <summary>
    /// Recomputed on every read, so each access regroups the company's sheets; it is empty while no
    /// company is loaded.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<LaborRateDepartmentGroup> Tree =>
        CurrentCompany is not null
            ? LaborRateSheet.GroupByDepartment(
                CurrentCompany.LaborRateSheets,
                CurrentCompany.Departments)
            : Array.Empty<LaborRateDepartmentGroup>();

    /// <summary>
    /// The rate options the selected labor type has columns for.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<LaborRateType> RateTypes =>
        SelectedSheet?.AvailableRateTypes
        ?? new[] { LaborRateType.Regular, LaborRateType.Overtime, LaborRateType.DoubleTime };

    /// <summary>
    /// Rebuilt on each read from the selected sheet and rate type, and null until a sheet is
    /// selected.
    /// </summary>
    public LaborRateWorksheet? Worksheet =>
        SelectedSheet is null
            ? null
            : LaborRateCalculator.BuildWorksheet(SelectedSheet, SelectedRateType);

    public bool CanEdit => ManagerSaveLogic.CanEditBids(_locator);

    /// <summary>Label for the kind of the selected sheet.</summary>
    public string SelectedKindLabel =>
        SelectedSheet is null ? string.Empty :
        SelectedSheet.Kind != LaborRateKind.Field ? "Shop sheet" : "Field sheet";

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var company = await _locator.GetCompany();
                company.EnsureDefaultDepartments();
                company.EnsureDefaultLaborRateSheets();
                CurrentCompany = _locator.Repository()
                    .StoreItem(company);
                // With no sheets at all, SelectSheet is never reached, so the Notify below is what
                // still refreshes listeners.
                SelectDefaultSheet();
                Notify();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error loading bidding rates: " + ex.Message, Severity.Error);
            }
        });
    }

    public void SelectDepartment(string department)
    {
        SelectedDepartment = department;
        // The match ignores case, so shop finds a SHOP group. A missing or empty group leaves the
        // department selected with the sheet and classification cleared.
        var group = Tree.FirstOrDefault(g =>
            string.Equals(g.Department, department, StringComparison.OrdinalIgnoreCase));
        var sheet = group?.Sheets.FirstOrDefault();
        if (sheet is not null)
        {
            SelectSheet(sheet);
            return;
        }

        SelectedSheet = null;
        SelectedClassification = null;
        Notify();
    }

    public void SelectSheet(LaborRateSheet sheet)
    {
        SelectedSheet = sheet;
        SelectedDepartment = sheet.Department;
        // A classification survives a sheet change only if the new sheet contains it. Otherwise
        // the Journeyman-named one is chosen, or else the first, which is null for an empty sheet.
        if (SelectedClassification is null || !sheet.Classifications.Contains(SelectedClassification))
            SelectedClassification = DefaultClassification(sheet);
        // The rate type falls back to Regular when the new sheet does not list the current one.
        if (!sheet.AvailableRateTypes.Contains(SelectedRateType))
            SelectedRateType = LaborRateType.Regular;
        Notify();
    }

    public void SelectClassification(LaborRateClassification classification)
    {
        SelectedClassification = classification;
        // SelectSheet keeps the classification set above only if that sheet's Classifications
        // contains it.
        if (classification.GetParentDoc() is LaborRateSheet sheet)
        {
            SelectSheet(sheet);
            return;
        }
        Notify();
    }

    public void SelectRateType(LaborRateType rateType)
    {
        // The call is ignored, with no Notify, when the selected sheet lacks this type; with no
        // sheet selected, any type is accepted.
        if (SelectedSheet is not null && !SelectedSheet.AvailableRateTypes.Contains(rateType))
            return;
        SelectedRateType = rateType;
        Notify();
    }

    public void AddLaborType(string? department = null)
    {
        if (CurrentCompany is null || !CanEdit)
            return;

        // The argument comes first, then the current selection, then FIELD; only SHOP, in any
        // case, yields a Shop-kind sheet.
        string department_label = department ?? SelectedDepartment ?? "FIELD";
        LaborRateKind kind = LaborRateKindFor(department_label);

        LaborRateSheet sheet = LaborRateSheet.CreateBlank(department_label, kind);
        CurrentCompany.LaborRateSheets.Add(sheet);

        SelectSheet(sheet);
    }

    public void RemoveLaborType()
    {
        if (CurrentCompany is null || SelectedSheet is null || !CanEdit)
            return;

        CurrentCompany.LaborRateSheets.Remove(SelectedSheet);
        SelectedSheet = null;
        SelectedClassification = null;
        // Clearing the classification first keeps SelectSheet from carrying it over; if no sheets
        // remain, the selection stays empty.
        SelectDefaultSheet();
        Notify();
    }

    public void AddClassification()
    {
        if (SelectedSheet is null || !CanEdit)
            return;
        // The new classification gets a placeholder name and these two decimal values, and it
        // becomes the selection on the same sheet.
        LaborRateClassification added = SelectedSheet.AddClassification(
            "New Class",
            0m,
            1m);
        SelectedClassification = added;
        Notify();
    }

    public void RemoveClassification()
    {
        if (SelectedSheet is null || SelectedClassification is null || !CanEdit)
            return;
        SelectedSheet.Classifications.Remove(SelectedClassification);
        // The selection moves to the first remaining classification, or to null if the sheet is
        // now empty.
        SelectedClassification = SelectedSheet.Classifications.FirstOrDefault();
        Notify();
    }

    public void ApplyToBidDefaults()
    {
        if (CurrentCompany is null || SelectedSheet is null || !CanEdit)
            return;

        // The same fallback as DefaultClassification, applied only when nothing is selected; a
        // sheet without classifications reaches the warning below.
        LaborRateClassification? classification = SelectedClassification
            ?? SelectedSheet.Classifications.FirstOrDefault(c =>
                c.Name.Contains("Journeyman", StringComparison.OrdinalIgnoreCase))
            ?? SelectedSheet.Classifications.FirstOrDefault();

        if (classification is null)
        {
            _snackbar.Add("Pick a classification first.", Severity.Warning);
            return;
        }

        // Writes into the company's default bidding rates in memory; nothing is persisted until
        // SaveAsync.
        LaborRateCalculator.ApplyLoadedRates(
            SelectedSheet,
            classification,
            CurrentCompany.DefaultBiddingRates);

        _snackbar.Add(
            $"Copied {classification.Name} {SelectedSheet.Kind} loaded rates to bid defaults.",
            Severity.Success);
        Notify();
    }

    // A classification's edit stops at its sheet; the sheet's own save request marks the company, as a sheet edit does.
    public void NotifySheetChanged()
    {
        SelectedSheet?.RequestSave(nameof(LaborRateSheet.Classifications));
        Notify();
    }

    public async Task SaveAsync()
    {
        if (!CanEdit)
        {
            _snackbar.Add("You are not authorized to save bidding rates.", Severity.Warning);
            return;
        }

        // Errors are shown in the snackbar and not rethrown, and the Notify below runs either way.
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    private void SelectDefaultSheet()
    {
        // Flattens the groups in Tree order, so the first sheet of the first department group is
        // chosen.
        LaborRateSheet? first = Tree.SelectMany(g => g.Sheets).FirstOrDefault();
        if (first is not null)
            SelectSheet(first);
    }

    private static LaborRateClassification? DefaultClassification(LaborRateSheet sheet)
        => sheet.Classifications.FirstOrDefault(c =>
               c.Name.Contains("Journeyman", StringComparison.OrdinalIgnoreCase))
           ?? sheet.Classifications.FirstOrDefault();

    /// <summary>Shop department → <see cref="LaborRateKind.Shop"/>; everything else is field.</summary>
    private static LaborRateKind LaborRateKindFor(string department)
        => string.Equals(department, "SHOP", StringComparison.OrdinalIgnoreCase)
            ? LaborRateKind.Shop
            : LaborRateKind.Field;

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        // Detaches from the busy service so it stops invoking Notify on this instance.
        _busy.OnChange -= Notify;
    }
}
