/*
 * Extension methods that open whatever a Glue record links to, chosen by the part of LinkToId
 * before its first '~'. A job link loads a JobInfoViewModel and sends it as an OpenTabMessage
 * through the resolved TMessenger. A bid link loads a BidsViewModel and opens it with
 * BidHybridTab. Folder opening checks SharePointFolderLookup first and reports results through
 * FileOpenFeedback.
 */
using System;
using System.Threading.Tasks;

using Dorririo.ViewModels;

using Cards.Documents;
using DorriRio.Bids;
using DorriRio.Jobs;

using Calteto.Repository;
using Calteto.Tools;
using Cards.Services.Files;

namespace DorriRio.Tasks
{
    public static class DocumentGlueExtensions
    {
        /// <summary>
        /// LinkToId is expected to contain '~', and the text before it picks the handler; for
        /// example, "bid~42" selects OpenBid. Returns 1 once a job or bid handler has run and 0 for
        /// any other prefix.
        /// </summary>
        static public async Task<int> OpenGluedToItem(this Cards.Documents.Glue g, ILocator  loc) {
            var _caller = loc.Resolve<TMessenger>();
            var spl = g.LinkToId.Substring(0, g.LinkToId.IndexOf('~'));

            return spl switch {
            "job" => await g.OpenJob(_caller),
            "bid" => await g.OpenBid(_caller),
            _ => 0
        };
        }

        static public async Task OpenGluedFolder(this Cards.Documents.Glue g, ILocator loc) {

            await g.OpenGluedToFolder(loc);
        }

        /// <summary>
        /// When no folder is known for the glue, a NoFolder result is shown and returned without
        /// trying to open anything. Otherwise a "job~" link opens the job folder and any other link
        /// opens the bid folder.
        /// </summary>
        static public async Task<FileOpenResult> OpenGluedToFolder(this Cards.Documents.Glue g, ILocator loc) {

            if (!SharePointFolderLookup.HasFolder(g)) {
                return FileOpenFeedback.ShowIfNotOpened(FileOpenResult.NoFolder(), loc);
            }

            var task = g.LinkToId.StartsWith("job~", StringComparison.Ordinal)
                ? g.OpenJobFolderAsync(loc)
                : g.OpenBidFolderAsync(loc);

            return await FileOpenFeedback.ShowIfNotOpened(task, loc);
        }

        static public async Task<int> OpenJob(this Glue g, TMessenger caller) {
            await OpenJobInfoAsync(g.LinkToId, caller);

            return 1;
        }

        static public async Task<int> OpenBid(this Glue g, TMessenger caller)
        {
            await OpenBidAsync(g.LinkToId, caller);

            return 1;
        }

        /// <summary>
        /// Ids without the "job~" prefix are ignored silently. The view model runs Load and then
        /// LoadJob before the tab message is sent.
        /// </summary>
        async static private Task OpenJobInfoAsync(string id, TMessenger _caller)
        {
            if (id.StartsWith("job~"))
            {
                var vm = _caller.Locator.Resolve<JobInfoViewModel>(id);

                await vm.Load();
                await vm.LoadJob(id);

                OpenTabMessage msg = new OpenTabMessage(vm);

                _caller.Send(msg);
            }

        }

        /// <summary>
        /// Ids without "bid~" are ignored, as is a null instance from the locator; the bid is
        /// loaded before the hybrid tab opens.
        /// </summary>
        async static public Task OpenBidAsync(string id, TMessenger caller)
        {
            if (id.StartsWith("bid~"))
            {
                var vm = caller.Locator.GetInstance<BidsViewModel>(id);

                if (vm == null) return;

                await vm.Loading();
                await vm.LoadBid(id);

                DorriRio.Blazor.BidHybridTab.Open(vm, id, caller, caller.Locator);
            }
        }
    }
}
