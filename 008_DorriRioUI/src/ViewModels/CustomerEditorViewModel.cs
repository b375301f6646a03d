using MudBlazor;
using Cards.Documents;
using Cards.Services;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Backs the "Customers" manager screen: lists the business documents that are customers
/// (<see cref="prospect.IsCustomer"/>). The list handling lives in
/// <see cref="ProspectEditorViewModelBase"/>; this class only supplies the customer-side
/// bits (the label, the customers query, and the customer edit authorization).
/// </summary>
public class CustomerEditorViewModel : ProspectEditorViewModelBase
{
    public CustomerEditorViewModel(BusinessFunctionService customerService, BusyService busy, ISnackbar snackbar,
        ILocator locator, ISyncService? sync = null)
        : base(customerService, busy, snackbar, locator, sync)
    {
    }

    public override string Title => "Customers";

    protected override string Noun => "customer";

    /// <summary>
    /// Customers are queried as the Customer business type; IsThisKind then keeps only those
    /// flagged as customers.
    /// </summary>
    protected override BusinessType BusinessType => BusinessType.Customer;

    protected override bool CanEditKind => ManagerSaveLogic.CanEditCustomers(Locator);

    /// <summary>
    /// The cast assumes every business passed in is a prospect; any other type throws
    /// InvalidCastException.
    /// </summary>
    protected override bool IsThisKind(business b) => b.IsCustomer;

    protected override Task<IEnumerable<business>> LoadKindAsync() => ProspectService.LoadCustomersIntoCache();
}
