using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.ViewModels;

/// <summary>
/// The save and edit rules the manager screens share: a save writes every pending change of the
/// repository, and a document kind may be edited only by a signed-in user holding its edit role.
/// </summary>
public static class ManagerSaveLogic
{
    /// <summary>
    /// Saves all pending changes of the repository; the token stops the wait, not the save.
    /// </summary>
    public static Task SaveRepositoryAsync(IRepository repository, CancellationToken cancellationToken = default) =>
        repository.SaveChanges().WaitAsync(cancellationToken);

    public static bool CanEditBids(ILocator locator) => User(locator) is { } u && BidSaveAuthorization.MaySave(u);

    public static bool CanEditCompany(ILocator locator) => User(locator) is { } u && CompanySaveAuthorization.HasFullCompanyWrite(u);

    public static bool CanEditCustomers(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.Customers);

    public static bool CanEditInventory(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.Inventory);

    public static bool CanEditJobs(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.Jobs);

    public static bool CanEditPurchaseOrders(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.PurchaseOrders);

    /// <summary>Report layouts are written by administrators only, as ReportDoc's policy says.</summary>
    public static bool CanEditReports(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.Administrator);

    public static bool CanEditShippers(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.Shippers);

    /// <summary>Tasks follow the roles marked on TaskItem.</summary>
    public static bool CanEditTasks(ILocator locator) => User(locator) is { } u && u.IsEditAuthorized(typeof(TaskItem));

    public static bool CanEditTimeCards(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.TimeCards);

    public static bool CanEditVendors(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.Vendors);

    public static bool CanEditWorkOrders(ILocator locator) => HoldsEditRole(locator, CardsAuthorization.WorkOrders);

    private static bool HoldsEditRole(ILocator locator, string role) =>
        User(locator) is { } u && CardsAuthorization.IsEditAuthorized(u, role);

    /// <summary>The user whose rights apply (a permission override included); null when signed out.</summary>
    private static user? User(ILocator locator) => locator.Current.CurrentUser();
}
