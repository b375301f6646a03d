/*
 * Specializes the shared prospect editor for vendors. It supplies the title, noun and
 * BusinessType, decides whether editing is allowed through ManagerSaveLogic.CanEditVendors, treats
 * businesses with IsVendor set as this kind, and loads them through the service's vendor cache
 * loader.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.ViewModels;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Vendor editor, built on <see cref="ProspectEditorViewModelBase"/>; editing
/// depends on <see cref="CanEditKind"/>.
/// </summary>
public class VendorEditorViewModel : ProspectEditorViewModelBase
{
    /// <summary>
    /// The sync service is optional and is passed to the base as null when it is not given.
    /// </summary>
    public VendorEditorViewModel(
        BusinessFunctionService vendorService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator,
        ISyncService? sync = null)
        : base(vendorService, busy, snackbar, locator, sync)
    {
    }

    public override string Title => "Vendors";
    protected override string Noun => "vendor";
    protected override BusinessType BusinessType => BusinessType.Vendor;

    protected override bool CanEditKind =>
        ManagerSaveLogic.CanEditVendors(Locator);

    protected override bool IsThisKind(business b) => b.IsVendor;
    protected override Task<IEnumerable<business>> LoadKindAsync() => ProspectService.LoadVendorsIntoCache();
}
