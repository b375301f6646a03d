/*
 * Carries out quick-search row actions by matching the row's Item against domain interfaces and
 * calling the matching open extension. OpenAsync covers jobs, bids, purchase orders, work orders,
 * shippers and work scopes. OpenFolderAsync covers only jobs and bids and passes the folder task
 * to FileOpenFeedback. OpenTakeoffAsync covers only jobs.
 */
using Cards.Documents;
using Cards.Services.Files;
using System;
using System.Threading.Tasks;
using DorriRio.Bids;
using DorriRio.Jobs;
using DorriRio.Tasks;
using Dorririo.UI.Hosting;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Blazor;

/// <summary>
/// Desktop adapter over desktop open logic.
/// </summary>
public sealed class DesktopQuickSearchDesktop : IQuickSearchDesktop
{
    private readonly ILocator _locator;

    public DesktopQuickSearchDesktop(ILocator locator)
    {
        _locator = locator;
    }

    public bool IsAvailable => true;

    public async Task OpenAsync(SearchWrapper row)
    {
        // If no messenger resolves, the row is not opened.
        TMessenger? caller = _locator.Current.Resolve<TMessenger>();
        if (caller is null) return;

        // Cases are tested in order, so an item implementing several interfaces opens as the first
        // match, for example as a job before a bid. Items matching none are ignored.
        switch (row.Item)
        {
            case IJob job:
                await job.OpenJobInfoAsync(caller, _locator);
                break;
            case IBid bid:
                await bid.OpenBidAsync(caller, _locator);
                break;
            case IPurchaseOrder po:
                await po.OpenPOAsync(caller);
                break;
            case IWorkOrder wo:
                await wo.OpenWOAsync(caller);
                break;
            case IShipper shipper:
                await shipper.OpenShipperAsync(caller);
                break;
            case IWorkScope scope:
                await scope.OpenWorkScopeEditorAsync(caller);
                break;
        }
    }

    public async Task OpenFolderAsync(SearchWrapper row)
    {
        switch (row.Item)
        {
            case IJob job:
                // Rows that are neither jobs nor bids fall through the switch and open no folder.
                await FileOpenFeedback.ShowIfNotOpened(
                    job.OpenFolderAsync(_locator), _locator);
                break;
            case IBid bid:
                await FileOpenFeedback.ShowIfNotOpened(
                    bid.OpenFolderAsync(_locator), _locator);
                break;
        }
    }

    public async Task OpenTakeoffAsync(SearchWrapper row)
    {
        // Only job rows have a takeoff. Other rows, or a missing messenger, return without opening
        // anything.
        if (row.Item is not IJob job) return;
        TMessenger? caller = _locator.Current.Resolve<TMessenger>();
        if (caller is null) return;
        await job.OpenJobTakeoffAsync(caller, _locator);
    }
}
