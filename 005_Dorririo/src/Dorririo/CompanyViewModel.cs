using System.Linq;
using Cards.Documents;
using Cards.Services;
using DorriRio.Services;
using Calteto.Repository;

namespace DorriRio;

public class CompanyViewModel : CardsViewModelBase
{
    IBidRates? _currentScopeItem;
    Company _company;
    CompanyDepartment? _currentDepartment;
    /// <summary>
    /// Loading finishes after construction. Until then CurrentCompany is null and both Can
    /// properties are false.
    /// </summary>
    public CompanyViewModel(ILocator loc) : base(loc)
    {
        LoadCompany();
    }
    public override string DisplayName => "Edit Company";

    async Task LoadCompany()
    {
        var co = await Company();
        // Default departments are added before storing, so the stored company has them.
        co.EnsureDefaultDepartments();
        // The instance StoreItem returns becomes the current company.
        co = Repository.StoreItem(co);
        CurrentCompany = co;
    }

    public Company CurrentCompany
    {
        get => _company;
        set
        {
            if (Set(ref _company, value))
            {
                // Keep the rates editor in step with the company's default rates.
                CurrentScopeItem = _company?.DefaultBiddingRates;
                RaisePropertyChanged(nameof(CanAddDepartment));
            }
        }
    }

    public CompanyDepartment? CurrentDepartment
    {
        get => _currentDepartment;
        set
        {
            if (Set(ref _currentDepartment, value))
                RaisePropertyChanged(nameof(CanRemoveDepartment));
        }
    }

    /// <summary>
    /// The company's default bidding rates, shown in the rates editor.
    /// </summary>
    public IBidRates? CurrentScopeItem
    {
        get => _currentScopeItem;
        set => Set(ref _currentScopeItem, value);
    }

    /// <summary>The rates editor's buttons, as BidsViewModel has them for a bid's rates.</summary>
    public void CopyBidRates()
    {
        if (CurrentScopeItem is BidRates rates)
            Locator.Current.Resolve<IInternalClipboardService>().CopyItem(rates);
    }

    public void PasteBidRates()
    {
        if (Locator.Current.Resolve<IInternalClipboardService>().PasteItem<BidRates>().FirstOrDefault() is { } rates)
            CurrentScopeItem.UpdateRates(rates);
    }

    /// <summary>Puts back the default rates the company has saved.</summary>
    public void SetDefaultRates() => Busy(async () =>
        CurrentScopeItem.UpdateRates((await Locator.ActiveData().LoadCompany(Locator.Current)).DefaultBiddingRates));

    /// <summary>Looks up the tax rate of the company's address and puts it on the default rates.</summary>
    public void GetTaxRate() => Busy(async () =>
    {
        if (await Locator.Current.LookUpTaxRate(CurrentCompany?.CloneAddress(), "company") is { } rate && CurrentScopeItem is { } rates)
            rates.taxRate = rate;
    });

    public bool CanAddDepartment => CurrentCompany != null;

    public bool CanRemoveDepartment => CurrentDepartment != null && CurrentCompany != null;

    public void AddDepartment()
    {
        if (CurrentCompany == null)
            return;

        // One above the highest number, so 1, 2, 5 gives 6. With no departments it gives 1, and
        // numbers freed by removal are not reused.
        var nextNumber = CurrentCompany.Departments.Select(d => d.Number).DefaultIfEmpty(0).Max() + 1;
        var d = new CompanyDepartment { Name = string.Empty, Number = nextNumber };
        CurrentCompany.Departments.Add(d);
        CurrentDepartment = d;
    }

    public void RemoveDepartment()
    {
        if (CurrentCompany == null || CurrentDepartment == null)
            return;

        CurrentCompany.Departments.Remove(CurrentDepartment);
        // Clearing the selection also turns CanRemoveDepartment false.
        CurrentDepartment = null;
    }
}
