/*
 * View model for the Quick Search home screen. When there is search text, FindNow hands the search
 * to the base class. With an empty box it rebuilds the list from the user's stored recent history:
 * it fetches the ids through the search service, turns each JSON result into a document and wraps
 * it in a SearchWrapper whose SortNumber is its position in that history. The Open methods pass a
 * chosen item to its own opener and run it inside Busy. RemoveSelection drops a document from both
 * the saved history and the list on screen. Local settings are loaded in LoadRecent and saved
 * again in CloseNow.
 */
using Cards.Documents;
using Cards.Micro;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using CommunityToolkit.Mvvm.Input;
using DevExpress.Xpf.RichEdit;
using DorriRio.Bids;
using DorriRio.Blazor;
using DorriRio.Jobs;
using DorriRio.Reports;
using DorriRio.Services;
using DorriRio.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio
{
    [View(typeof(HomeBlazorHostView))]
    public class HomeViewModel : SearchViewModelBase
    {
        IUserService _users;
        LocalSettingsService _locals;

        /// <summary>
        /// The base class receives the messenger's Locator, so Locator and the stored messenger
        /// point to the same service source.
        /// </summary>
        public HomeViewModel(SearchService service, TMessenger caller, IUserService users, LocalSettingsService lset)
            : base(caller.Locator)
        {
            _users = users;
            _caller = caller;
            _service = service;
            _locals = lset;
        }

        string? _version;
        public string Version => _version ??= ParseVersionNumber(Locator.Current.CurrentVersion());

        /// <summary>
        /// Completes at once; together with NeedsSaving being false, this means closing the screen
        /// never prompts to save.
        /// </summary>
        public override Task Save()
        {
            // home screen has nothing to save.

            return Task.FromResult(0);
        }

        public override bool NeedsSaving => false;

        public override string DisplayName => "Quick Search";

        /// <summary>
        /// Each Open method returns without doing anything when the item or the messenger is null,
        /// so a click on an empty row has no effect.
        /// </summary>
        public async Task OpenJob(IJob j)
        {
            if (j is not null && _caller is not null)
                await Busy(j.OpenJobInfoAsync(_caller, Locator));
        }

        public async Task OpenScope(IWorkScope j)
        {
            if (j is not null && _caller is not null)
                await Busy(j.OpenWorkScopeEditorAsync(_caller));
        }
        public async Task OpenJobTakeoff(IJob j)
        {
            if (j is not null && _caller is not null)
                await Busy(j.OpenJobTakeoffAsync(_caller, Locator));
        }
        /// <summary>
        /// Opening a folder needs only the Locator and not the messenger, so only the item is
        /// checked for null.
        /// </summary>
        public async Task OpenJobFolder(IJob j)
        {
            if (j is null) return;
            await Busy(j.OpenFolderAsync(Locator).ShowIfNotOpened(Locator));
        }
        public async Task OpenBid(IBid b)
        {
            if (b is not null && _caller is not null)
            {
                var m = b.OpenBidAsync(_caller, Locator);
                await Busy(m);
            }
        }

        public async Task OpenBidFolder(IBid b)
        {
            if (b is null) return;
            var res = b.OpenFolderAsync(Locator).ShowIfNotOpened(Locator);
            await Busy(res);
        }

        /// <summary>
        /// shoot a doc out of the history and 
        /// re-save the results.
        /// </summary>
        internal async Task RemoveSelection(SearchWrapper p)
        {
            // Only IDocument items can be removed. The row is taken off the screen even if the
            // history had no entry for it, in which case RemoveFromRecent returns false.
            if(p.Item is IDocument doc)
            {
                await RemoveFromRecent(doc.Id);
                RemoveFromSearch(p);
            }
        }

        public async Task OpenPO(IPurchaseOrder b)
        {
            if (b is not null && _caller is not null)
            {
                var m = b.OpenPOAsync(_caller);
                await Busy(m);
            }
        }

        public async Task OpenWO(IWorkOrder b)
        {
            if (b is not null && _caller is not null)
            {
                var m = b.OpenWOAsync(_caller);
                await Busy(m);
            }
        }

        /// <summary>
        /// A thin wrapper around the user service; the result may be null, and callers check for
        /// that.
        /// </summary>
        async Task<UserRecentHistory> GetRecentHistory()
        {
            return await _users.RecentHistory();
        }

        async Task SaveRecentHistory(UserRecentHistory h)
        {
            await _users.SaveRecentHistory(h);
        }

        public async Task OpenShipper(IShipper b)
        {
            if (b is not null && _caller is not null)
            {
                var m = b.OpenShipperAsync(_caller);
                await Busy(m);
            }
        }

        private static string ParseVersionNumber(Version ver)
        {
            return $"{ver.Major}.{ver.Minor}.{ver.Build}";
        }

        /// <summary>
        /// An empty or blank search box shows recent items instead of running an empty search.
        /// </summary>
        public override void FindNow()
        {

            // base find now checks for empty strings here.
            if (SearchText.NotEmpty())
            {
                base.FindNow();
                return;
            }
            // load recent items

            Busy(LoadRecent);
        }

        public async Task LoadRecent()
        {
            // Settings are reloaded for the current user on every refresh; CloseNow writes them
            // back.
            Settings = _locals.Load(User());

            var his = await GetRecentHistory();
            if (his is not null)
            {
                // Ids are requested in one batch. A null result becomes an empty list, so the
                // screen is then cleared instead of throwing.
                var ids = await _service.SearchIds(his.RecentItems);
                var objs = ids?
                    .Items
                    .ToList() ?? new List<System.Text.Json.JsonDocument>();

                // Results that do not convert to a document are dropped. Non-IDocument results get
                // SortNumber -1.
                var wos = objs
                    .Select(obj =>
                    {
                        var doc = GenericsService.AsDocument(obj);
                        if (doc == null) return null;

                        var w = new SearchWrapper(doc);
                        w.SortNumber = doc is IDocument document
                            ? RecentHistorySortNumber(his, document)
                            : -1;
                        return w;
                    })
                    .Where(w => w != null)
                    .Cast<SearchWrapper>();

                // The whole collection is replaced in the order the service returned. SortNumber
                // is only stored here; the reordering happens wherever it is read.
                SearchItems = new ObservableCollection<object>(wos);
            }
        }

        /// <summary>
        /// Position of a recent document's id within the stored recent
        /// history, or -1 when it was not recorded.
        /// Drives the recent list sort order.
        /// </summary>
        public int RecentHistorySortNumber(UserRecentHistory his, IDocument doc)
        {
            // For example, with history [a, b, c], document b gets 1 and an id not in the history
            // gets -1.
            return his.RecentItems.IndexOf(doc.Id);
        }


        bool MatchId(object doc, string id)
        {
            if (doc is SearchWrapper x)
                if (x.Id == id)
                    return true;
            return false;
        }

        protected override void CloseNow(bool success = true)
        {
            // Writes back the settings that LoadRecent loaded, before the base class closes the
            // screen.
            _locals.Save();  // save the settings . 

            base.CloseNow(success);
        }

        /// <summary>
        /// Returns true only when a history exists and RemoveItem reports that it removed the id.
        /// Only then is the history saved again.
        /// </summary>
        public async Task<bool> RemoveFromRecent(string id)
        {

            var his = await GetRecentHistory();
            if (his is not null && his.RemoveItem(id))
            {
                await SaveRecentHistory(his);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Does nothing when the list has not been built yet or the row is not in it.
        /// </summary>
        public void RemoveFromSearch(SearchWrapper w)
        {
            if (SearchItems != null)
                if (SearchItems.Contains(w))
                    SearchItems.Remove(w);
        }
    }

}
