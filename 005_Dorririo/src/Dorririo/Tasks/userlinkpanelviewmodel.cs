/*
 * View model that loads active user links from IUserLinkService and filters them by search text.
 * Construction resolves the service from a locator and runs a first search. If there is no
 * locator, the app is in design mode, the service is missing or an exception occurs, the service
 * stays null and both search methods return without effect. Each search replaces SearchItems with
 * a new collection.
 */
using Cards.Documents;
using Cards.Services;
using System.Collections.ObjectModel;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    public class UserLinkPanelViewModel : CardsViewModelBase
    {
        /// <summary>
        /// Null disables searching; FindNow and PolulateSearchItems both check it first.
        /// </summary>
        protected IUserLinkService _service;

        // design time constructor
        public UserLinkPanelViewModel()
            : this(TryLocatorFromApplication())
        { }

        public UserLinkPanelViewModel(ILocator loc)
            : base(loc)
        {
            if (loc?.Current == null)
            {
                return;
            }

            try
            {
                if (IsInDesignMode)
                { return; }

                _service = loc.Current.GetService(typeof(IUserLinkService)) as IUserLinkService;
                if (_service == null)
                {
                    return;
                }

                FindNow();
            }
            catch (Exception ex)
            {
                _service = null;
                ReportConstructionError(loc, ex);
                return;
            }
        }

        private static ILocator? TryLocatorFromApplication()
        {
            try
            {
                if (Application.Current == null) return null;
                // The locator comes from an application resource keyed services, which must be an
                // IServiceProvider; otherwise the result is null.
                IServiceProvider? services = Application.Current.TryFindResource("services") as IServiceProvider;
                return services?.GetService(typeof(ILocator)) as ILocator;
            }
            catch (Exception ex)
            {
                // With a null locator, ReportConstructionError returns at once, so this failure
                // only produces a null locator.
                ReportConstructionError(null, ex);
                return null;
            }
        }

        private static void ReportConstructionError(ILocator? loc, Exception ex)
        {
            if (loc == null) return;
            // Exceptions thrown by SendError are swallowed so that reporting cannot break
            // construction.
            try { loc.SendError(ex); } catch { }
        }

        private string _searchText = string.Empty;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                FindNow();
            }
        }

        public void ClearSearch()
        {
            (SearchItems as ObservableCollection<object>)?.Clear();
            // Writing the field instead of SearchText avoids the setter's FindNow, so clearing
            // leaves the list empty rather than reloading every link.
            _searchText = string.Empty;
            RaisePropertyChanged(nameof(SearchText));
        }

        public void FindNow()
        {
            if (_service == null)
            {
                return;
            }

            // The current text is read now and passed to PolulateSearchItems through Busy.
            this.Busy<string>(PolulateSearchItems, _searchText);
        }

        private async Task PolulateSearchItems(string searchText)
        {
            if (_service == null)
            {
                return;
            }

            await _service.EnsureUsersLoaded();
            IEnumerable<UserLink> users = _service.ActiveLinks ?? Enumerable.Empty<UserLink>();
            // When NotEmpty is false the filter is skipped and every active link is kept.
            // Otherwise the test is a case-insensitive substring match on DisplayName, so ann
            // matches PLANNER.
            if (searchText.NotEmpty())
            {
                users = users.Where((UserLink l) => { return l.DisplayName.Contains(searchText, StringComparison.OrdinalIgnoreCase); });
            }
            SearchItems = new ObservableCollection<object>(users);
        }

        private ObservableCollection<object> _searchItems = new ObservableCollection<object>();
        public ObservableCollection<object> SearchItems
        {
            get { return _searchItems; }
            set { Set(ref _searchItems, value, nameof(SearchItems)); }
        }
    }
}
