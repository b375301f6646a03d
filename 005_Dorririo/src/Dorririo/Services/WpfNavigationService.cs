/*
 * Turns an in-app route into an opened tab. The route is normalized to a path, then checked for
 * job, bid, po, wo and shipper segments in that order, and the first match loads its view model
 * and asks for a tab. When none match, a path equal to the clock punches key opens the shell's
 * punch editor. Navigation is fire-and-forget, and OpenInNewTab behaves exactly like NavigateTo.
 */
using System;
using System.Threading.Tasks;
using Cards.Services;
using Dorririo.ViewModels.Abstractions;
using DorriRio.Blazor;
using Microsoft.AspNetCore.WebUtilities;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Services
{
    /// <summary>
    /// Opens job, bid, purchase order, work order and shipper tabs from in-app links, and the clock
    /// punches from their route. A route that matches no known segment is ignored.
    /// </summary>
    public sealed class WpfNavigationService : INavigationService
    {
        readonly ILocator _locator;

        public WpfNavigationService(ILocator locator) => _locator = locator;

        public string BaseUri => "dorririo://";

        /// <summary>
        /// The task is discarded, so callers return at once; errors are caught inside NavigateAsync
        /// instead of being thrown here.
        /// </summary>
        public void NavigateTo(string route) => _ = NavigateAsync(route);

        public void OpenInNewTab(string route) => NavigateTo(route);

        async Task NavigateAsync(string route)
        {
            if (string.IsNullOrWhiteSpace(route))
                return;

            try
            {
                var path = NormalizePath(route);

                // The order matters because each prefix is searched anywhere in the path. For
                // "/x/job/42/po/7" the job check wins and opens job 42.
                if (TryGetSegment(path, "/job/", out var jobNumber))
                {
                    await OpenJobByNumberAsync(jobNumber);
                    return;
                }

                if (TryGetSegment(path, "/bid/", out var bidNumber))
                {
                    await OpenBidByNumberAsync(bidNumber);
                    return;
                }

                if (TryGetSegment(path, "/po/", out var poNumber))
                {
                    await OpenPoByNumberAsync(poNumber);
                    return;
                }

                if (TryGetSegment(path, "/wo/", out var woNumber))
                {
                    await OpenWoByNumberAsync(woNumber);
                    return;
                }

                if (TryGetSegment(path, "/shipper/", out var shipperNumber))
                {
                    await OpenShipperByNumberAsync(shipperNumber);
                    return;
                }

                // Timecards' go-to-punches opens the shell's Edit Punches screen on the card's employee and week,
                // which come in the query. The week's list is still loading, so the employee is loaded by id.
                if (path.TrimEnd('/').Equals("/" + HybridFeatureKeys.ClockPunches, StringComparison.OrdinalIgnoreCase)
                    && _locator.Current.Resolve<ShellViewModel>()?.EditPunches() is { } punches)
                {
                    // The query comes from the original route after its first question mark. Week
                    // is set only if it parses as a date, and the employee is then fetched by id
                    // before becoming the current item.
                    var query = QueryHelpers.ParseQuery(route.Split('?', 2).ElementAtOrDefault(1));
                    if (DateTime.TryParse(query["week"].ToString(), out var week))
                        punches.empSummary.WeekEndingDate = week;
                    if (query.TryGetValue("employee", out var employee))
                        punches.empSummary.CurrentItem = await punches.empSummary.Employee(employee.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures in normalizing, lookup or loading end up here, so a bad link is
                // reported instead of escaping the discarded task.
                await _locator.SendError(ex);
            }
        }

        static string NormalizePath(string route)
        {
            var path = route;

            // Other absolute URIs keep only their path, which drops scheme, host, query and fragment.
            if (route.StartsWith("dorririo://", StringComparison.OrdinalIgnoreCase))
            {
                path = route["dorririo://".Length..];
            }
            else if (Uri.TryCreate(route, UriKind.Absolute, out var absolute))
            {
                path = absolute.AbsolutePath;
            }

            // Whitespace is removed before the slash check, so " job/1" becomes "/job/1" rather
            // than "/ job/1".
            path = path.Trim();

            if (!path.StartsWith('/'))
                path = "/" + path;

            return path;
        }

        async Task OpenJobByNumberAsync(string jobNumber)
        {
            if (string.IsNullOrWhiteSpace(jobNumber))
                return;

            var jobLookup = _locator.Current.Resolve<JobFunctionService>();
            if (jobLookup is null)
                return;

            // A job number with no matching id ends navigation without any message.
            var jobId = await jobLookup.JobId(jobNumber);
            if (string.IsNullOrWhiteSpace(jobId))
                return;

            var messenger = _locator.Current.Resolve<TMessenger>();
            var vm = _locator.Current.Resolve<DorriRio.Jobs.JobInfoViewModel>(jobId);
            if (messenger is null || vm is null) return;

            // The view model is loaded generally and then for this job, both before the tab is
            // requested.
            await vm.Load();
            await vm.LoadJob(jobId);
            messenger.Send(new OpenTabMessage(vm));
        }

        async Task OpenBidByNumberAsync(string bidNumber)
        {
            if (string.IsNullOrWhiteSpace(bidNumber))
                return;

            var bidLookup = _locator.Current.Resolve<BidFunctionService>();
            if (bidLookup is null)
                return;

            string bidId;
            try
            {
                bidId = await bidLookup.BidId(bidNumber);
            }
            catch (BidAccessDeniedException)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(bidId))
                return;

            var messenger = _locator.Current.Resolve<TMessenger>();
            var vm = _locator.GetInstance<DorriRio.Bids.BidsViewModel>(bidId);
            if (messenger is null || vm is null) return;

            await vm.Loading();
            await vm.LoadBid(bidId);
            BidHybridTab.Open(vm, bidId, messenger, _locator);
        }

        async Task OpenPoByNumberAsync(string poNumber)
        {
            // Purchase orders, work orders and shippers need a whole number. Each view model is
            // resolved with a fresh GUID string as its key.
            if (!TryParseLong(poNumber, out var number)) return;
            var messenger = _locator.Current.Resolve<TMessenger>();
            var vm = _locator.Current.Resolve<Cards.Material.PoViewModel>(Guid.NewGuid().ToString());
            if (messenger is null || vm is null) return;
            await vm.LoadPO(number);
            PurchaseOrderHybridTab.Open(vm, messenger, _locator);
        }

        async Task OpenWoByNumberAsync(string woNumber)
        {
            if (!TryParseLong(woNumber, out var number)) return;
            var messenger = _locator.Current.Resolve<TMessenger>();
            var vm = _locator.Current.Resolve<Cards.Material.WorkOrderViewModel>(Guid.NewGuid().ToString());
            if (messenger is null || vm is null) return;
            await vm.LoadWO(number);
            messenger.Send(new OpenTabMessage(vm));
        }

        async Task OpenShipperByNumberAsync(string shipperNumber)
        {
            if (!TryParseLong(shipperNumber, out var number)) return;
            var messenger = _locator.Current.Resolve<TMessenger>();
            var vm = _locator.Current.Resolve<Cards.Material.ShipperViewModel>(Guid.NewGuid().ToString());
            if (messenger is null || vm is null) return;
            await vm.LoadShipper(number);
            messenger.Send(new OpenTabMessage(vm));
        }

        /// <summary>
        /// Fails on text such as "12a" or on a value beyond the long range, so nothing opens.
        /// </summary>
        static bool TryParseLong(string raw, out long value) =>
            long.TryParse(raw, out value);

        /// <summary>
        /// Example: for path "/job/123/notes" and prefix "/job/", the index is 0, start is 5 and
        /// the next slash is at 8, giving "123". Matching ignores case. Text after ? or # is cut
        /// and percent escapes are decoded. A blank value returns false, so the next prefix is
        /// tried.
        /// </summary>
        static bool TryGetSegment(string path, string prefix, out string value)
        {
            value = string.Empty;
            var idx = path.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
            if (idx < 0)
                return false;

            var start = idx + prefix.Length;
            var end = path.IndexOf('/', start);
            var raw = end >= 0 ? path[start..end] : path[start..];
            value = Uri.UnescapeDataString(raw.Split('?', '#')[0]);
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
