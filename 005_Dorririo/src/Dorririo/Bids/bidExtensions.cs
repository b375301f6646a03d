/*
 * Opens bids into view models and hybrid tabs, and finds and opens the folder on disk for each
 * bid. Found directories are cached by bid id in a static dictionary shared by every call in the
 * process. OpenFolderAsync reads the cache first and falls back to FindFolderAsync, which searches
 * under the configured search location and stores any match. The two open methods report failures
 * through the locator and return null instead of throwing.
 */
using Cards.Documents;
using Cards.Services;
using Cards.Services.Files;
using DorriRio.Bids;
using DorriRio.Blazor;
using DorriRio.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;


namespace DorriRio.Bids
{
    public static class bidExtensions
    {
        /// <summary>
        /// Cache from bid Id to its directory. It fills from both FindFolderAsync and
        /// OpenFolderAsync, and GetFolder reads it.
        /// </summary>
        private static Dictionary<string, System.IO.DirectoryInfo> folders = new Dictionary<string, System.IO.DirectoryInfo>();

        /// <summary>
        /// Gets the view model registered under the bid's Id, then awaits Loading before LoadBid,
        /// and only then opens the tab. Any exception is sent through SendError and the caller gets
        /// null.
        /// </summary>
        public static async Task<BidsViewModel> OpenBidAsync(this IBid b, TMessenger caller, ILocator loc)
        {
            try
            {
                var id = b.Id;
                var vm = loc.GetInstance<BidsViewModel>(b.Id);
                await vm.Loading();
                await vm.LoadBid(id);


                BidHybridTab.Open(vm, id, caller, loc);
                return vm;
            }
            catch (Exception ex)
            {
                await loc.SendError(ex);
            }
            return null;
        }

        /// <summary>
        /// Same flow as OpenBidAsync but loads with LoadBidOnly.
        /// </summary>
        public static async Task<BidsViewModel> OpenBidOnlyAsync(this IBid b, TMessenger caller, ILocator loc)
        {
            try
            {
                var id = b.Id;
                var vm = loc.GetInstance<BidsViewModel>(b.Id);
                await vm.Loading();
                await vm.LoadBidOnly(id);
                BidHybridTab.Open(vm, id, caller, loc);
                return vm;
            }
            catch (Exception ex)
            {
                await loc.SendError(ex);
            }
            return null;
        }




        public static async Task<FileOpenResult> OpenFolderAsync(this IBid item, ILocator loc)
        {
            string? folder = null;
            // A cached entry is used only if it still exists on disk. Otherwise the folder is
            // searched for again.
            if (folders.ContainsKey(item.Id))
            {
                var f = folders[item.Id];
                if (f != null && f.Exists)
                {
                    folder = f.FullName;
                }
            }
            if (folder is null)
            {
                var val = await item.FindFolderAsync(loc);
                if (val != null)
                {
                    folders.SafeAdd(item.Id, val);
                    folder = val.FullName;
                }
            }


            // If nothing was found, folder is still null here. It is passed on together with the
            // result of SharePointLinks.TryBidFolder for the bid.
            return await loc.Files().OpenAsync(
                FileOpenRequest.ForFolder(
                    folder,
                    SharePointLinks.TryBidFolder(item)));

        }

        /// <summary>
        /// Reads only the cache. It does not search, so it can return null for a bid whose folder
        /// has not been found yet.
        /// </summary>
        public static System.IO.DirectoryInfo? GetFolder(this IBid b)
        {
            return folders.SafeGet(b.Id);
        }




        public static async Task<System.IO.DirectoryInfo?> FindFolderAsync(
        this Cards.Documents.IBid? item,
        Calteto.Repository.ILocator loc)
        {

            if (item is not null and IBid bid)
            {
                var search = bid.number;

                // The search root comes from LocalSettings. Without one, no search is made and
                // null is returned.
                var local = loc.Current.Resolve<LocalSettings>();

                var searchPath = local.SearchFolderLocation;
                if (searchPath is null)
                {
                    return null;
                }

                var searchService = new FolderSearchService();


                // Searches by bid number paired with jobNumber first, then with altnumber, then
                // with neither. The first match that exists on disk is cached and returned. For
                // example, a bid with an empty jobNumber goes straight to the altnumber search.
                if (bid.jobNumber.NotEmpty())
                {
                    var path = await searchService.FindBidAsync(
                            searchPath,
                            search,
                            bid.jobNumber);
                    if (path != null && path.Exists)
                    {
                        folders.SafeAdd(item.Id, path);
                        return path;
                    }
                }
                if (bid.altnumber.NotEmpty())
                {
                    var path = await searchService.FindBidAsync(
                            searchPath,
                            search,
                            bid.altnumber);
                    if (path != null && path.Exists)
                    {
                        folders.SafeAdd(item.Id, path);
                        return path;
                    }
                }
                {
                    // Last fallback, which searches by bid number alone.
                    var path = await searchService.FindBidAsync(
                            searchPath,
                            search,
                            null);
                    if (path != null && path.Exists)
                    {
                        folders.SafeAdd(item.Id, path);
                        return path;
                    }
                }

            }
            return null;
        }
    }
}
