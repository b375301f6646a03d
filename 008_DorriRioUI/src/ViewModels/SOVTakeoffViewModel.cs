/*
 * View model behind an SOV takeoff screen. It tracks one current document inside a bound job's
 * tree (job, SOV, price, group, part) and exposes that item's children, breadcrumbs, menus,
 * tooltip and copy state, raising OnChange whenever visible state moves. BindAsync installs the
 * repository and calculator and picks a starting item. All navigation funnels through
 * SetCurrentItem, which clears the takeoff selection, rebuilds children and breadcrumbs, and
 * publishes on ItemSelected. Create, paste, delete and reorder commands write through the
 * repository or the documents' own helpers, then publish on ItemAdded or start ReCalcCurrentJob,
 * which runs the calculator under the busy service and refreshes the job summaries. The busy
 * service's change event is forwarded to OnChange, so Dispose must be called to detach that
 * handler.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using System.Collections;
using System.Collections.Immutable;
using System.Reactive.Subjects;
using IDialogService = MudBlazor.IDialogService;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// Holds all takeoff state for one bound job. A component reads its properties, calls its
    /// commands and listens to OnChange, ItemAdded and ItemSelected to re-render.
    /// </summary>
    public class SOVTakeoffViewModel : IDisposable
    {
        private readonly JobFunctionService _jobService;
        private readonly BidFunctionService _bidService;
        private readonly IMTypeMSizeCache _sizeCache;
        private readonly IInternalClipboardService _clipboard;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly IDialogService _dialogs;
        private readonly ILocator _locator;
        /// <summary>
        /// Started once in the constructor from the size cache; Loading() hands back this same
        /// task, so every caller awaits one shared load.
        /// </summary>
        private readonly Task _loadMTypesTask;

        /// <summary>
        /// Sorted by Name once and shared by all instances. SetAncillaryMenusWithGroupPart appends
        /// it after the Part and Group entries and a separator.
        /// </summary>
        private static readonly ImmutableList<MenuName> _baseAncillaryMenus =
            AncillaryFields.MenuItems.OrderBy(mi => mi.Name).ToImmutableList();

        /// <summary>
        /// Created in BindAsync only when a repository is supplied. While it is null,
        /// ReCalcCurrentJobAsync returns at once and nothing is recalculated.
        /// </summary>
        private MaterialPartCalculator? _calculator;
        private IRepository? _repository;
        private job? _currentJob;
        private IDocument? _currentItem;
        private DocumentSet<ISOV>? _currentChildren;
        private bool _autoAddAssemblies;
        private bool _canAddAncillary;
        private bool _copyCurrentVisible;
        /// <summary>
        /// Combined menu list, built lazily the first time a price or group becomes current and
        /// then reused for the life of this instance.
        /// </summary>
        private IEnumerable<MenuName>? _menusWithGroup;

        private readonly Subject<ISOV> _itemAdded = new();
        private readonly Subject<IHaveParent> _itemSelected = new();
        /// <summary>
        /// Only the public CurrentItem setter pushes here. SetCurrentItem does not push, so GoUp,
        /// GoBack, SelectDefaultCurrentItem and BindAsync leave no entries. GoBack pops, and
        /// BindAsync clears the stack.
        /// </summary>
        private readonly Stack<object> _currentItemHistory = new();
        /// <summary>
        /// Kept in step with _selectedTakeoffItems: the set gives order-free comparison and the
        /// list keeps the order the caller supplied.
        /// </summary>
        private readonly HashSet<string> _selectedTakeoffItemIds = new();
        private IReadOnlyList<ISOV> _selectedTakeoffItems = Array.Empty<ISOV>();

        public List<BreadcrumbItem> Breadcrumbs { get; set; } = new();
        public IReadOnlyList<ISOV> SelectedTakeoffItems => _selectedTakeoffItems;
        public IReadOnlyCollection<string> SelectedTakeoffItemIds => _selectedTakeoffItemIds;
        public bool HasTakeoffSelection => _selectedTakeoffItemIds.Count > 0;

        /// <summary>
        /// Drops null entries, then compares id sets with ordinal comparison. An identical set
        /// returns before anything changes: passing [B, A] after [A, B] leaves SelectedTakeoffItems
        /// as [A, B] and raises no OnChange. With duplicate ids the list keeps both entries but the
        /// set holds one.
        /// </summary>
        public void SetTakeoffSelection(IEnumerable<ISOV?> items)
        {
            var nextItems = items.Where(i => i is not null).Cast<ISOV>().ToList();
            var nextIds = nextItems.Select(i => i.Id).ToHashSet(StringComparer.Ordinal);
            if (nextIds.SetEquals(_selectedTakeoffItemIds))
            {
                return;
            }

            _selectedTakeoffItemIds.Clear();
            foreach (var id in nextIds)
            {
                _selectedTakeoffItemIds.Add(id);
            }
            _selectedTakeoffItems = nextItems;
            Notify();
        }

        /// <summary>
        /// Returns early when nothing is selected so no redundant OnChange is raised.
        /// SetCurrentItem calls this on every real navigation.
        /// </summary>
        public void ClearTakeoffSelection()
        {
            if (_selectedTakeoffItemIds.Count == 0)
            {
                return;
            }

            _selectedTakeoffItemIds.Clear();
            _selectedTakeoffItems = Array.Empty<ISOV>();
            Notify();
        }

        public event Action? OnChange;
        public IObservable<ISOV> ItemAdded => _itemAdded;
        public IObservable<IHaveParent> ItemSelected => _itemSelected;

        public SOVTakeoffViewModel(JobFunctionService jobService, BidFunctionService bidService,
            IMTypeMSizeCache sizeCache, IInternalClipboardService clipboard, BusyService busy,
            ISnackbar snackbar, IDialogService dialogs, ILocator locator)
        {
            _jobService = jobService;
            _bidService = bidService;
            _sizeCache = sizeCache;
            _clipboard = clipboard;
            _busy = busy;
            _snackbar = snackbar;
            _dialogs = dialogs;
            _locator = locator;
            _loadMTypesTask = sizeCache.Loading();
            // Busy changes alter IsBusy and, through IsAuthorized, CanCreateGroup and
            // CanCreatePart, so they are re-raised as OnChange. Dispose removes this handler.
            _busy.OnChange += Notify;
        }

        private void Notify() => OnChange?.Invoke();

        public bool IsBusy => _busy.IsBusy;
        public IRepository? Repository => _repository;
        public IMTypeMSizeCache SizeCache => _sizeCache;
        public ILocator Locator => _locator;
        /// <summary>
        /// Uses a reference comparison. The display name is recomputed before Notify so listeners
        /// already see the new job number.
        /// </summary>
        public job? CurrentJob
        {
            get => _currentJob;
            private set
            {
                if (ReferenceEquals(_currentJob, value))
                {
                    return;
                }

                _currentJob = value;
                UpdateDisplayName();
                Notify();
            }
        }

        /// <summary>
        /// Walks Parent links upward from the item while each parent is an ISOV, then reverses the
        /// chain so the root comes first. Example: part → group → price → SOV yields crumbs [SOV,
        /// price, group, part], with only the part marked last. A null item resets the list to
        /// empty. Breadcrumbs are replaced without Notify; SetCurrentItem notifies afterwards.
        /// </summary>
        public void SetBreadcrumbs(ISOV? currentitem)
        {
            if (currentitem is null)
            {
                Breadcrumbs = new();
                return;
            }

            var chain = new List<ISOV>();
            ISOV? current = currentitem;
            while (current is not null)
            {
                chain.Add(current);
                // The walk stops when Parent returns null or anything that is not an ISOV, so a
                // non-ISOV owner such as the job is not added.
                current = current.Parent(_locator) as ISOV;
            }
            chain.Reverse();

            Breadcrumbs = chain.Select((item, i) =>
            {
                var text = item.SOVName;
                var id = item.Id;
                var isLast = i == chain.Count - 1;
                // Picks inline SVG markup by the item's interface. Patterns are tried in order, so
                // an item implementing several of these interfaces gets the first match, and
                // anything else gets the default markup.
                var icon = item switch
                {
                    IJob => """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M13.5,18.199993L23.5,18.199993 23.5,20.199993 13.5,20.199993z M13.5,14.299996L27,14.299996 27,16.299997 13.5,16.299997z M13.5,10.4L27,10.4 27,12.400001 13.5,12.400001z M4.6000366,7.5999802L2.2999878,7.7999925 4.5,27.000017 6.5,26.800003z M13.5,6.5000042L27,6.5000042 27,8.5000056 13.5,8.5000056z M8.4000244,3.8999962L6.2999878,4.0999783 8.4000244,25.900009 8.4000244,7.1999859 8.4000244,5.1999849z M10.5,2.0000014L10.5,3.699984 10.5,5.0000032 10.5,7.0000042 10.5,24.599991 23.700012,24.599991 25.799988,24.599991 27.799988,24.599991 29.900024,24.599991 29.900024,2.0000014 27.700012,2.0000014z M8.5,0L32,0 32,26.699997 28.799988,26.699997 6.6000366,28.800005 2.5,29.199999 0,6.0999793 4.4000244,5.6999854 4.1000366,2.2999891 8.5,1.8999953z" /></svg>""",
                    IJobSOV => """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M2.6660156,2.6660156L2.6660156,6.6660156 25.333008,6.6660156 25.333008,10.666016 2.6660156,10.666016 2.6660156,14.666016 18.666016,14.666016 18.666016,18.666016 2.6660156,18.666016 2.6660156,22.666016 13.333008,22.666016 13.333008,26.666016 2.6660156,26.666016 2.6660156,29.333008 29.333008,29.333008 29.333008,2.6660156z M0,0L32,0 32,32 0,32z" /></svg>""",
                    ISOVPrice => """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.563 34.563"><path fill="currentColor" d="M1.6700134,23.702006L13.007996,23.702006C13.095001,23.956004 13.188019,24.210002 13.295013,24.460002 13.813019,25.683009 14.552002,26.779002 15.493011,27.721003 15.576996,27.803996 15.664001,27.883998 15.747009,27.964L1.6700134,27.964C0.74801636,27.964,0,27.215999,0,26.294001L0,25.372004C0,24.450007,0.74801636,23.702006,1.6700134,23.702006z M4.3390198,17.722003L12.864014,17.722003C12.617004,18.611003 12.493011,19.529002 12.493011,20.468005 12.493011,20.978999 12.529999,21.487002 12.604004,21.985003L4.3390198,21.985003C3.4170227,21.985003,2.6690063,21.236003,2.6690063,20.314006L2.6690063,19.392001C2.6690063,18.470004,3.4170227,17.722003,4.3390198,17.722003z M22.179993,14.468004L22.179993,15.517C21.338013,15.636003 20.722015,15.961 20.330017,16.492 19.938019,17.024005 19.740997,17.624003 19.740997,18.288005 19.740997,18.794001 19.851013,19.240001 20.072021,19.623004 20.290009,20.004001 20.575012,20.298999 20.928009,20.511004 21.279022,20.726001 21.768005,20.937999 22.393005,21.156001 23.08902,21.402003 23.539001,21.605006 23.740021,21.765002 23.94101,21.922999 24.042999,22.159999 24.042999,22.471003 24.042999,22.771998 23.94101,23.025996 23.740021,23.239009 23.539001,23.452006 23.222015,23.557002 22.794006,23.557002 21.878021,23.557002 21.338013,23.061 21.175995,22.070002L19.417023,22.529002C19.772003,24.103999,20.692993,24.969996,22.179993,25.122996L22.179993,26.475001 23.317993,26.475001 23.317993,25.117C24.210999,25.023005 24.893005,24.711009 25.365997,24.180995 25.83902,23.650996 26.075012,22.991008 26.075012,22.197001 26.075012,21.679004 25.960022,21.228 25.731995,20.841006 25.501007,20.456004 25.196014,20.151004 24.811005,19.932002 24.428009,19.713 23.895996,19.478999 23.222015,19.232005 22.606018,19.008006 22.205994,18.818004 22.018005,18.666003 21.830017,18.511004 21.737,18.292003 21.737,18.006999 21.737,17.726001 21.834015,17.487002 22.029999,17.290004 22.223022,17.092006 22.481018,16.995006 22.802002,16.995006 23.442993,16.995006 23.912994,17.436 24.218994,18.318004L25.787994,17.675006C25.412994,16.389003,24.588013,15.67,23.317993,15.517L23.317993,14.468004z M1.6700134,11.851999L17.184021,11.851999C16.57901,12.242998 16.015015,12.698 15.497009,13.214998 14.652008,14.060999 13.96701,15.036005 13.462006,16.112002L1.6700134,16.112002C0.74801636,16.112002,0,15.364,0,14.442003L0,13.523004C0,12.601,0.74801636,11.851999,1.6700134,11.851999z M22.748993,11.214998C27.860016,11.214998 32.003021,15.357004 32,20.475001 32,25.586009 27.856995,29.728999 22.746002,29.728999 20.718018,29.728999 18.841003,29.074 17.317017,27.967997 15.858002,26.906001 14.714996,25.426005 14.074005,23.704997 13.867004,23.157008 13.713013,22.583003 13.615997,21.988002 13.536011,21.494006 13.492004,20.989001 13.492004,20.471003 13.492004,19.516002 13.636017,18.594005 13.907013,17.725001 14.084015,17.164004 14.307007,16.626002 14.582001,16.115001 15.606995,14.194002 17.287018,12.681002 19.325012,11.869005 20.384003,11.448 21.540009,11.214998 22.748993,11.214998z M1.6700134,5.9800042L19.088013,5.9800042C20.01001,5.9800042,20.759003,6.7279977,20.759003,7.6500024L20.759003,8.5719995C20.759003,9.4940042,20.01001,10.241998,19.088013,10.241998L1.6700134,10.241998C0.74801636,10.241998,0,9.4940042,0,8.5719995L0,7.6500024C0,6.7279977,0.74801636,5.9800042,1.6700134,5.9800042z M4.3390198,0L21.757019,0C22.679016,8.7958597E-08,23.427002,0.74800125,23.427002,1.6699987L23.427002,2.5920033C23.427002,3.5140003,22.679016,4.2630009,21.757019,4.2630009L4.3390198,4.2630009C3.4170227,4.2630009,2.6690063,3.5140003,2.6690063,2.5920033L2.6690063,1.6699987C2.6690063,0.74800125,3.4170227,8.7958597E-08,4.3390198,0z" /></svg>""",
                    ISOVGroup => """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M12.523005,22.489993L18.013999,22.489993 20.759999,27.244996 18.013999,31.999999 12.523005,31.999999 9.7780105,27.244996z M2.7440175,16.978992L8.2360193,16.978992 10.981013,21.733997 8.2360193,26.489 2.7440175,26.489 0,21.733997z M22.391011,16.890003L27.881,16.890003 30.627,21.644992 27.881,26.399995 22.391011,26.399995 19.645011,21.644992z M12.523005,11.289998L18.013999,11.289998 20.759999,16.043994 18.013999,20.798999 12.523005,20.798999 9.7780105,16.043994z M22.391011,5.6010044L27.881,5.6010044 30.627,10.355993 27.881,15.110005 22.391011,15.110005 19.645011,10.355993z M2.7440175,5.5119999L8.2360193,5.5119999 10.981013,10.267003 8.2360193,15.021 2.7440175,15.021 0,10.267003z M12.523005,0L18.013999,0 20.759999,4.7549961 18.013999,9.5099996 12.523005,9.5099996 9.7780105,4.7549961z" /></svg>""",
                    ISOVPart => """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M16.068003,10.178038C12.859996,10.178038 10.249996,12.78596 10.249996,15.992029 10.249996,19.199075 12.859996,21.806021 16.068003,21.806021 19.275995,21.806021 21.885996,19.199075 21.885996,15.992029 21.885996,12.78596 19.275995,10.178038 16.068003,10.178038z M16.068003,8.1780288C20.378992,8.1780289 23.885996,11.68305 23.885996,15.992029 23.885996,20.301008 20.378992,23.806029 16.068003,23.806029 11.756999,23.806029 8.2499958,20.301008 8.249996,15.992029 8.2499958,11.68305 11.756999,8.1780289 16.068003,8.1780288z M15.04,2.0000005L15.04,3.0700006C15.04,4.2210004 14.575,5.3070004 13.732,6.1280005 12.898,6.9290005 11.817,7.3660005 10.681,7.3660004 9.4849998,7.3660005 8.3739998,6.8770005 7.5519998,5.9890006L6.9479997,5.3860004 5.4159997,6.9110005 6.0069997,7.4950006C6.8859998,8.2980004 7.3859997,9.4190005 7.3859999,10.625 7.3859997,11.76 6.9439998,12.839 6.1400001,13.665 5.3339999,14.492001 4.2469997,14.947001 3.079,14.947001L2,14.947001 2,17.044001 3.0879998,17.044001C4.2559998,17.044001 5.3429997,17.5 6.148,18.326 6.9639997,19.163 7.3949997,20.211 7.3949997,21.358001 7.3949997,22.559 6.8959998,23.681001 5.9909999,24.519L5.4329998,25.072 6.9739997,26.605 7.5969999,25.982001C8.3789998,25.136001 9.5189998,24.634 10.698,24.634 11.834,24.634 12.915,25.071 13.743,25.866 14.587,26.687001 15.048,27.773 15.048,28.930001L15.048,30.000001 17.139,30.000001 17.139,28.930001C17.139,27.768001 17.597,26.681001 18.429999,25.871001 19.264,25.071 20.342,24.634 21.471,24.634 22.656,24.634 23.776,25.125001 24.625,26.018001L25.214001,26.605 26.757999,25.068 26.136999,24.454C25.268999,23.662001 24.775,22.547001 24.775,21.341001 24.775,20.190001 25.218,19.101001 26.021999,18.275001 26.854,17.421 27.940001,16.951 29.081999,16.951L30,16.951 30,14.947001 29.065001,14.947001C27.898001,14.947001 26.810999,14.492001 26.006001,13.666 25.190001,12.828001 24.757999,11.779001 24.757999,10.634001 24.757999,9.4380004 25.250999,8.3240004 26.143999,7.4970005L26.733,6.9160006 25.191999,5.3900006 24.581999,6.0000007C23.763,6.8730005 22.639,7.3660005 21.436999,7.3660004 20.290999,7.3660005 19.204,6.9290005 18.375999,6.1340005 17.516,5.2970004 17.045,4.2110004 17.045,3.0700006L17.045,2.0000005z M14.764,0L17.363,0C18.290999,0,19.045,0.79600048,19.045,1.7750006L19.045,3.0700006C19.045,3.6660004 19.301,4.2440004 19.764999,4.6950004 20.675,5.5680006 22.24,5.5740004 23.146,4.6090004L23.943,3.8110003C24.639,3.1590004,25.775999,3.1910005,26.406,3.7770004L28.327999,5.6810005C28.659,6.0130005 28.846001,6.4600004 28.846001,6.9120004 28.846001,7.3700004 28.662001,7.8170004 28.34,8.1380003L27.525999,8.9430006C27.023001,9.4090004 26.757999,10.001 26.757999,10.634001 26.757999,11.248 26.993,11.813 27.438,12.271 27.862999,12.707 28.441999,12.947001 29.065001,12.947001L30.361,12.947001C31.285,12.947001,31.975,13.68,31.999001,14.689001L32,17.278001C32,18.247001,31.317999,18.951,30.378,18.951L29.081999,18.951C28.485001,18.951 27.907,19.206 27.455,19.67 27.017,20.121 26.775,20.714001 26.775,21.341001 26.775,21.987 27.031,22.563001 27.514999,23.004001L28.353001,23.833C29.031,24.53,29.025999,25.629001,28.357,26.298001L26.455,28.191001C25.754999,28.849,24.587999,28.808,23.969,28.189L23.193999,27.415C22.231,26.405 20.75,26.417001 19.82,27.31 19.375999,27.741 19.139,28.303 19.139,28.930001L19.139,30.225001C19.139,31.187001,18.334,32.000001,17.381,32.000001L14.79,32.000001C13.845,32.000001,13.048,31.187001,13.048,30.225001L13.048,28.930001C13.048,28.318 12.801,27.741 12.353,27.304 11.45,26.437001 9.8969997,26.439 9.0379999,27.369L8.2169998,28.189C7.4969997,28.867,6.2949997,28.796,5.7219999,28.180001L3.8319998,26.3C3.1639996,25.632001,3.1589999,24.537,3.8189998,23.855L4.609,23.074C5.1239998,22.597 5.3949997,21.995001 5.3949997,21.358001 5.3949997,20.744 5.1599998,20.178 4.7149999,19.722 4.2899997,19.285001 3.7119999,19.044001 3.0879998,19.044001L1.7839999,19.044001C0.81699991,19.044001,0,18.243,0,17.295L0,14.697001C0,13.749001,0.81699991,12.947001,1.7839999,12.947001L3.079,12.947001C3.7119999,12.947001 4.2749999,12.713 4.707,12.27 5.1509998,11.813 5.3859997,11.245 5.3859999,10.625 5.3859997,9.9870005 5.1169999,9.3910005 4.6289999,8.9440005L3.8169999,8.1430004C3.4859996,7.8120005 3.3059998,7.3760005 3.3059998,6.9120004 3.3059998,6.4470005 3.4859996,6.0110004 3.8129997,5.6850007L5.707,3.8000007C6.4269998,3.1250005,7.6289998,3.1970005,8.1999996,3.8110003L8.9939997,4.6030004C9.9189998,5.6020005 11.415,5.5800004 12.341,4.6900008 12.797,4.2480004 13.04,3.6860003 13.04,3.0700006L13.04,1.7750006C13.04,0.81300068,13.829,0,14.764,0z" /></svg>""",
                    _ => """<svg xmlns="http://www.w3.org/2000/svg" viewBox="-1.28 -1.28 34.56 34.56"><path fill="currentColor" d="M1.9000015,1.4000239L7.6999969,31.300008 5.8000031,31.700002 0,1.8000178z M9.5999985,0C17.300003,1.653807E-07,28.699997,2.1000055,28.699997,2.1000057L26,11.100002 32,20.400018C14.800003,15.999994,6.6999969,18.999993,6.6999969,18.999993L3.1999969,1.2000117C4.1999969,0.30001835,6.5999985,1.653807E-07,9.5999985,0z" /></svg>"""
                };
                // Each crumb carries the item's name, its id and whether it is the last entry in
                // the chain.
                return new BreadcrumbItem(text, id, isLast, icon);
            }).ToList();
        }

        /// <summary>
        /// Before switching, pushes the previous item onto the history only when it is IHaveParent.
        /// The push happens before SetCurrentItem, so a selection that throws still leaves the
        /// entry. Assigning the current item again also pushes a duplicate entry and then only
        /// notifies. Exceptions are shown as a snackbar error and are not rethrown.
        /// </summary>
        public IDocument? CurrentItem
        {
            get => _currentItem;
            set
            {
                try
                {
                    if (_currentItem is IHaveParent iHave)
                    {
                        _currentItemHistory.Push(iHave);
                    }
                    SetCurrentItem(value);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error selecting item: " + ex.Message, Severity.Error);
                }
            }
        }

        /// <summary>
        /// The view model owns the assigned set: the previous set is disposed on replacement, and
        /// the current one is disposed in Dispose. Each assignment notifies.
        /// </summary>
        public DocumentSet<ISOV>? CurrentChildren
        {
            get => _currentChildren;
            private set
            {
                _currentChildren?.Dispose();
                _currentChildren = value;
                Notify();
            }
        }

        /// <summary>
        /// Only stored and announced here; nothing else in this view model reads it.
        /// </summary>
        public bool AutoAddAssemblies
        {
            get => _autoAddAssemblies;
            set
            {
                if (_autoAddAssemblies == value)
                {
                    return;
                }

                _autoAddAssemblies = value;
                Notify();
            }
        }

        public bool CanAddAncillary
        {
            get => _canAddAncillary;
            private set
            {
                if (_canAddAncillary == value)
                {
                    return;
                }

                _canAddAncillary = value;
                Notify();
            }
        }

        private string _currentItemToolTip = string.Empty;
        public string CurrentItemToolTip
        {
            get => _currentItemToolTip;
            private set
            {
                if (_currentItemToolTip == value)
                {
                    return;
                }

                _currentItemToolTip = value;
                Notify();
            }
        }

        private string _copyText = string.Empty;
        public string CopyText
        {
            get => _copyText;
            private set
            {
                if (_copyText == value)
                {
                    return;
                }

                _copyText = value;
                Notify();
            }
        }

        public bool CopyCurrentVisible
        {
            get => _copyCurrentVisible;
            private set
            {
                if (_copyCurrentVisible == value)
                {
                    return;
                }

                _copyCurrentVisible = value;
                Notify();
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies on every assignment, even when the same list
        /// is assigned again.
        /// </summary>
        private IEnumerable<MenuName> _ancillaryMenus = Enumerable.Empty<MenuName>();
        public IEnumerable<MenuName> AncillaryMenus
        {
            get => _ancillaryMenus;
            private set
            {
                _ancillaryMenus = value;
                Notify();
            }
        }

        private string _displayName = "SOV TAKEOFF";
        public string DisplayName => _displayName;

        /// <summary>
        /// Re-evaluated on each read. It needs a current user, the "Bids" authorization and no busy
        /// operation in progress, so it turns false while a recalculation runs.
        /// </summary>
        public bool CanCreateGroup => IsAuthorized();
        public bool CanCreatePart => IsAuthorized();

        /// <summary>
        /// Constant false; rates are never marked read-only by this view model.
        /// </summary>
        public bool RatesReadOnly => false;

        public Task Loading() => _loadMTypesTask;

        /// <summary>
        /// Runs synchronously and returns a completed task. _currentItem is cleared directly,
        /// bypassing SetCurrentItem, so that SelectDefaultCurrentItem, which returns early whenever
        /// an item is current, can choose a fresh start. When the job or repository is null it
        /// stops after clearing, and the toolbar state from the previous item remains.
        /// </summary>
        public Task BindAsync(job? job, IRepository? repository)
        {
            _repository = repository;
            _calculator = repository is null ? null : new SOVCalculator(repository, _sizeCache);
            _currentItemHistory.Clear();
            _currentItem = null;
            // Assigning null disposes the previous job's children set.
            CurrentChildren = null;
            CurrentJob = job;
            if (job is null || repository is null)
            {
                Notify();
                return Task.CompletedTask;
            }

            SelectDefaultCurrentItem();
            Notify();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing if an item is already current or no job or repository is bound. A job with
        /// exactly one SOV child opens that SOV directly; with zero or several, the job itself
        /// becomes current. The child set is disposed when the method ends, after it has been
        /// copied to a list.
        /// </summary>
        public void SelectDefaultCurrentItem()
        {
            if (CurrentItem is not null || CurrentJob is null || _repository is null)
            {
                return;
            }

            using var kids = sovEX.SOVChildren(_repository, CurrentJob);
            var only = kids.ToList();
            if (only.Count == 1)
            {
                SetCurrentItem(only[0]);
            }
            else
            {
                SetCurrentItem(CurrentJob);
            }
        }

        /// <summary>
        /// An empty stack leaves the current item unchanged. A popped entry that is not an
        /// IDocument is discarded without navigating. Navigation goes through SetCurrentItem, so
        /// going back adds no new history.
        /// </summary>
        public void GoBack()
        {
            if (_currentItemHistory.Count == 0)
            {
                return;
            }

            if (_currentItemHistory.Pop() is IDocument item)
            {
                SetCurrentItem(item);
            }
        }

        /// <summary>
        /// Moves to the parent only if the current item has one and that parent is an IDocument. It
        /// records no history, so GoBack does not return to the child.
        /// </summary>
        public void GoUp()
        {
            if (_currentItem is IHaveParent iHave)
            {
                var parent = iHave.Parent(_locator);
                if (parent is IDocument parentDoc)
                {
                    SetCurrentItem(parentDoc);
                }
            }
        }

        /// <summary>
        /// Reloads and recalculates through jobEX when a job is bound, and notifies in either case.
        /// </summary>
        public void ReloadSOV()
        {
            var job = CurrentJob;
            if (job is not null)
            {
                jobEX.ReloadAndRecalc(job, _locator);
            }

            Notify();
        }

        /// <summary>
        /// Lets outside code that changed the tree announce a new item on ItemAdded, then refresh
        /// listeners.
        /// </summary>
        public void NotifyStructureChanged(ISOV? item = null)
        {
            if (item is not null)
            {
                _itemAdded.OnNext(item);
            }

            Notify();
        }

        /// <summary>
        /// Fire-and-forget. Failures inside the calculation are caught in ReCalcCurrentJobAsync and
        /// reported through the snackbar.
        /// </summary>
        public void ReCalcCurrentJob() => _ = ReCalcCurrentJobAsync();

        /// <summary>
        /// A "Status" edit refreshes the item's own percentage and then its children's status. A
        /// "PercentComplete" edit is pushed down to descendants and then up to ancestors. Any other
        /// property name goes straight to the recalculation that follows.
        /// </summary>
        public void CommitTakeoffEdit(ISOV item, string propertyName)
        {
            switch (propertyName)
            {
                case "Status":
                    item.UpdatePercentageComplete(_locator);
                    item.UpdateChildrenStatus(_locator);
                    break;
                case "PercentComplete":
                    item.PushPercentageCompleteDown(_locator);
                    item.PushPercentageCompleteUp(_locator);
                    break;
            }

            ReCalcCurrentJob();
        }

        /// <summary>
        /// Runs inside _busy.While, so IsBusy is true for the whole calculation and the create
        /// commands report unauthorized meanwhile. After Process, every job SOV gets
        /// RecalculationComplete before RecalcJobSummaries receives copies of the extras, billings
        /// and SOV lists; the three sets are disposed when that block ends. Errors become a
        /// snackbar message, and Notify runs afterwards in either case.
        /// </summary>
        public async Task ReCalcCurrentJobAsync()
        {
            if (_calculator is null || CurrentJob is null)
            {
                return;
            }

            await _busy.While(async () =>
            {
                try
                {
                    await _calculator.Process(CurrentJob);

                    // CurrentJob is read again after the await because a rebind during processing
                    // can change or clear it.
                    var job = CurrentJob;
                    if (job is not null)
                    {
                        using var extras = job.Extras(_locator);
                        using var billed = job.Billings(_locator);
                        using var jobsov = job.ScheduleOfValues(_locator);
                        var jobsovs = jobsov.ToList();

                        foreach (var j in jobsovs)
                        {
                            j.RecalculationComplete(_locator);
                        }

                        job.RecalcJobSummaries(extras.ToList(), billed.ToList(), jobsovs, _locator);
                    }

                    CurrentJob.RefreshPercentComplete(_locator);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error recalculating: " + ex.Message, Severity.Error);
                }
            });

            Notify();
        }

        /// <summary>
        /// Creates the next level below the current item: job → SOV, SOV → price, price → group,
        /// group → part. A part, a null item or any other type does nothing.
        /// </summary>
        public void CreateItem()
        {
            switch (_currentItem)
            {
                case IJob:
                    CreateSov();
                    break;
                case IJobSOV:
                    CreatePrice();
                    break;
                case ISOVPrice:
                    CreateGroup();
                    break;
                case ISOVGroup:
                    CreatePart();
                    break;
            }
        }

        /// <summary>
        /// Creates a price only while an SOV is current, named "New Price".
        /// </summary>
        public sovPrice? CreatePrice() => CreatePrice("New Price");

        /// <summary>
        /// Groups created this way get the mark "New Group" rather than a name.
        /// </summary>
        public sovGroup? CreateGroup() => CreateGroupWithMark("New Group");

        public sovPart? AddPart() => CreatePart();

        /// <summary>
        /// The name must match an entry in the current AncillaryMenus. That list is empty for a
        /// job, SOV or part, so the call is ignored there. "Part" and "Group" map to the plain
        /// creators, and any other listed name becomes an ancillary part.
        /// </summary>
        public void CreateAncillaryPart(string name)
        {
            var exists = AncillaryMenus.Any(m => m.Name == name);
            if (!exists)
            {
                return;
            }

            NewAncillaryPart(name);
        }

        /// <summary>
        /// Keeps only ISOV entries and returns without asking when there are none or no repository
        /// is bound. The confirmation and deletion run fire-and-forget.
        /// </summary>
        public void DeleteSelection(IEnumerable<object?> items)
        {
            if (_repository is null)
            {
                return;
            }

            var docs = items.OfType<ISOV>().ToList();
            if (docs.Count == 0)
            {
                return;
            }

            _ = ConfirmAndDeleteAsync(docs);
        }

        /// <summary>
        /// ShowMessageBoxAsync yields a nullable bool, and a dismissed dialog gives null, so only
        /// an explicit true deletes. Each item is deleted without its own recalculation, the
        /// selection is cleared, and a single recalculation follows for the whole batch.
        /// </summary>
        private async Task ConfirmAndDeleteAsync(IList<ISOV> docs)
        {
            try
            {
                var confirmed = await _dialogs.ShowMessageBoxAsync(
                    "Delete?",
                    "Are you sure you want to delete the selected items and their sub parts?",
                    yesText: "Delete",
                    cancelText: "Cancel");
                if (confirmed != true)
                {
                    return;
                }

                foreach (var doc in docs)
                {
                    DeleteItem(doc, recalc: false);
                }
                ClearTakeoffSelection();
                ReCalcCurrentJob();
            }
            catch (Exception ex)
            {
                _snackbar.Add("Error deleting SOV items: " + ex.Message, Severity.Error);
            }
        }

        /// <summary>
        /// Deletes depth-first: every child subtree is removed, with recalc off, before the item
        /// itself. A view-model wrapper (IDocumentVM) is unwrapped and its inner document goes
        /// through the same path, so wrappers themselves are never passed to the repository. Only
        /// the four concrete document types reach Delete; any other ISOV only loses its children.
        /// Example: deleting a price with two groups of three parts each makes 9 repository
        /// deletions and one recalculation.
        /// </summary>
        public void DeleteItem(ISOV p, bool recalc = true)
        {
            if (_repository is null || p is null)
            {
                return;
            }

            using (var kids = p.SOVChildren(_locator))
            {
                foreach (var part in kids.FinalizeList())
                {
                    DeleteItem(part, recalc: false);
                }
            }

            if (p is IDocumentVM { Document: ISOV doc2 })
            {
                DeleteItem(doc2, recalc);
            }
            else
            {
                switch (p)
                {
                    case sovPrice sp2:
                        _repository.Delete(sp2);
                        break;
                    case sovGroup sp3:
                        _repository.Delete(sp3);
                        break;
                    case sovPart sp4:
                        _repository.Delete(sp4);
                        break;
                    case jobSOV sov:
                        _repository.Delete(sov);
                        break;
                }

                if (recalc)
                {
                    ReCalcCurrentJob();
                }
            }
        }

        /// <summary>
        /// Only ISOV entries are copied. With none, the clipboard is left unchanged rather than
        /// cleared.
        /// </summary>
        public void CopySelection(IEnumerable<object?> items)
        {
            var docs = items.OfType<ISOV>().ToList();
            if (docs.Count == 0)
            {
                return;
            }

            _clipboard.Copy(docs);
        }

        public void CopyItem(ISOV item)
        {
            _clipboard.CopyItem(item);
        }

        /// <summary>
        /// Copies the current item only when it is an ISOV; a plain job is not copied.
        /// </summary>
        public void CopyCurrent()
        {
            if (_currentItem is ISOV sov)
            {
                CopyItem(sov);
            }
        }

        public void PasteSelection()
        {
            if (_currentItem is ISOV ci)
            {
                PasteSelection(ci);
            }
        }

        /// <summary>
        /// Uses only the most recent clipboard entry. Pasting into an SOV adds prices (ISOVPrice
        /// via AddToSOV, IBidPrice via RefreshSOV) in sortNumber order without recalculating.
        /// Pasting into a price or group adds the ISOV items and then recalculates. Any other
        /// target pastes nothing.
        /// </summary>
        public void PasteSelection(ISOV ci)
        {
            var items = _clipboard.PasteLast();

            if (ci is IJobSOV b)
            {
                PastePrices(items, b);
            }

            if (ci is ISOVPrice bp)
            {
                PasteChildren(items, bp);
            }
            else if (ci is ISOVGroup bg)
            {
                PasteChildren(items, bg);
            }
        }

        /// <summary>
        /// Reorders within the item's sibling set: the ISOV parent's children, or the job's SOV
        /// children when the parent is the job. If the parent is neither, nothing moves, though
        /// listeners are still notified.
        /// </summary>
        public void MovePartPrevious(ISOV? item)
        {
            if (item is null)
            {
                return;
            }

            if (item.Parent(_locator) is ISOV parent)
            {
                var set = parent.SOVChildren(_locator);
                set.MovePartPrevious(item);
            }
            else if (item.Parent(_locator) is IJob job)
            {
                var set = job.SOVChildren(_locator);
                set.MovePartPrevious(item);
            }

            Notify();
        }

        /// <summary>
        /// Mirror of MovePartPrevious, moving the item one position later among the same siblings.
        /// </summary>
        public void MovePartNext(ISOV? item)
        {
            if (item is null)
            {
                return;
            }

            if (item.Parent(_locator) is ISOV parent)
            {
                var set = parent.SOVChildren(_locator);
                set.MovePartNext(item);
            }
            else if (item.Parent(_locator) is IJob job)
            {
                var set = job.SOVChildren(_locator);
                set.MovePartNext(item);
            }

            Notify();
        }

        /// <summary>
        /// The cases are tested in order, so an item that is both IBidItem and ISOV goes through
        /// RefreshSOV. Plain ISOV items use the ISOV AddToSOV overload, and any other material uses
        /// the IMaterial overload. A null parent or a null material returns null.
        /// </summary>
        public ISOV? PastePart(IMaterial im, ISOV parent)
        {
            if (parent is null)
            {
                return null;
            }

            return im switch
            {
                IBidItem imT => parent.RefreshSOV(imT, false, _locator),
                ISOV cip2 => parent.AddToSOV(cip2, _locator),
                _ => im is not null
                    ? parent.AddToSOV(im, _locator)
                    : null
            };
        }

        /// <summary>
        /// Allowed only when the current item is an ISOV other than a job, SOV or part, in practice
        /// a price or group. The new part takes its sovId and jobId from that parent. Its
        /// sortNumber comes from the current children set, which ResetCurrentChildren keeps
        /// pointing at that parent's children, or 0 when no set exists.
        /// </summary>
        public sovPart? CreatePart()
        {
            if (_repository is null)
            {
                return null;
            }

            switch (_currentItem)
            {
                case IJob:
                case IJobSOV:
                case ISOVPart:
                    return null;
            }

            if (_currentItem is not ISOV cis)
            {
                return null;
            }

            var np = new sovPart();
            np.SetNewId();
            np.parentId = cis.Id;
            np.sovId = cis.sovId;
            np.jobId = cis.jobId;
            np.sortNumber = _currentChildren?.NextPartSort() ?? 0;

            _repository.StoreNew(np);
            np.quanPer = 1;

            _itemAdded.OnNext(np);
            Notify();

            return np;
        }

        /// <summary>
        /// Requires a current SOV. Both parentId and sovId point at that SOV, and the price starts
        /// active.
        /// </summary>
        private sovPrice? CreatePrice(string? name)
        {
            if (_repository is null || _currentItem is not IJobSOV bb)
            {
                return null;
            }

            var p = new sovPrice { SOVName = name ?? "New Price" };
            p.SetNewId();
            p.parentId = bb.Id;
            p.jobId = bb.jobId;
            p.sovId = bb.Id;
            p.IsActive = true;
            _repository.StoreNew(p);

            _itemAdded.OnNext(p);
            Notify();

            return p;
        }

        /// <summary>
        /// Requires the current item to be a job. The SOV's sovId is its own id, which is what lets
        /// prices and groups below inherit it. jobId and parentId both hold the job id, and it
        /// starts with a new BidCalculation.
        /// </summary>
        private jobSOV? CreateSov(string? name = null)
        {
            if (_repository is null || _currentItem is not IJob bb)
            {
                return null;
            }

            var sov = new jobSOV { SOVName = name ?? "New SOV", Calculation = new BidCalculation() };
            sov.SetNewId();
            sov.jobId = bb.Id;
            sov.parentId = bb.Id;
            sov.sovId = sov.Id;
            sov.IsActive = true;
            _repository.StoreNew(sov);

            _itemAdded.OnNext(sov);
            Notify();

            return sov;
        }

        /// <summary>
        /// Allowed under a price, a group or an SOV. A view-model wrapper passes the first check,
        /// but creation continues only if it is also an ISOV. The group's sortNumber comes from a
        /// fresh children set of that parent rather than from CurrentChildren, and quan starts at
        /// 1.
        /// </summary>
        internal sovGroup? CreateGroupWithMark(string mark)
        {
            switch (_repository)
            {
                case null:
                    return null;
            }

            switch (_currentItem)
            {
                case ISOVVM { } cisV when cisV is ISOVPrice or ISOVGroup or IJobSOV:
                case ISOV { } cis when cis is ISOVPrice or ISOVGroup or IJobSOV:
                    break;
                default:
                    return null;
            }

            if (_currentItem is not ISOV cip)
            {
                return null;
            }

            var sp = new sovGroup { mark = mark, quan = 1 };

            sp.SetNewId();
            sp.parentId = cip.Id;
            sp.sovId = cip.sovId;
            sp.jobId = cip.jobId;
            sp.sortNumber = cip.SOVChildren(_locator).NextPartSort();

            _repository.StoreNew(sp);

            _itemAdded.OnNext(sp);
            Notify();

            return sp;
        }

        /// <summary>
        /// Prices from the clipboard are added before bid prices, each kind in its own sortNumber
        /// order; no recalculation is started here.
        /// </summary>
        private void PastePrices(IEnumerable items, IJobSOV b)
        {
            foreach (var cip in items.OfType<ISOVPrice>().OrderBy(p => p.sortNumber))
            {
                b.AddToSOV(cip, _locator);
            }

            foreach (var bip in items.OfType<IBidPrice>().OrderBy(p => p.sortNumber))
            {
                b.RefreshSOV(bip, false, _locator);
            }
        }

        private void PasteChildren(IEnumerable items, ISOV bp)
        {
            foreach (var bip in items.OfType<ISOV>().OrderBy(b => b.sortNumber))
            {
                bp.AddToSOV(bip, _locator);
            }

            ReCalcCurrentJob();
        }

        /// <summary>
        /// "Group" and "Part" are the two entries that SetAncillaryMenusWithGroupPart adds ahead of
        /// the separator. Any other menu name creates a part, then records that name as its type
        /// and flags it ancillary. Nothing is flagged when creation returns null.
        /// </summary>
        private void NewAncillaryPart(string type)
        {
            if (type == "Group")
            {
                CreateGroup();
                return;
            }
            if (type == "Part")
            {
                CreatePart();
                return;
            }

            var p = CreatePart();
            if (p is null)
            {
                return;
            }

            p.type = type;
            p.IsAncillary = true;
        }

        /// <summary>
        /// Re-selecting the same instance only notifies; the takeoff selection is kept. Otherwise
        /// the selection is cleared first, then tooltip, copy text, copy visibility and ancillary
        /// menus are set for the item's level. Children and breadcrumbs follow because both read
        /// _currentItem, and ItemSelected fires only for IHaveParent items. A null item matches no
        /// case and ends with no children and empty breadcrumbs.
        /// </summary>
        private void SetCurrentItem(IDocument? value)
        {
            if (ReferenceEquals(_currentItem, value))
            {
                Notify();
                return;
            }

            ClearTakeoffSelection();
            _currentItem = value;
            switch (_currentItem)
            {
                case IJob:
                    CurrentItemToolTip = "Add SOV";
                    CanAddAncillary = false;
                    CopyText = "Copy Job";
                    CopyCurrentVisible = false;
                    SetAncillaryMenusEmpty();
                    // CurrentJob follows the navigation only when the item is the concrete job
                    // type; other IJob implementations leave it unchanged.
                    if (_currentItem is job job)
                    {
                        CurrentJob = job;
                    }
                    break;
                case IJobSOV:
                    CurrentItemToolTip = "Add Price";
                    CanAddAncillary = false;
                    CopyText = "Copy Price";
                    CopyCurrentVisible = false;
                    SetAncillaryMenusEmpty();
                    break;
                case ISOVPrice:
                    CurrentItemToolTip = "Add Group";
                    CanAddAncillary = true;
                    CopyText = "Copy Price";
                    CopyCurrentVisible = true;
                    SetAncillaryMenusWithGroupPart();
                    break;
                case ISOVGroup:
                    CurrentItemToolTip = "Add Part";
                    CanAddAncillary = true;
                    CopyText = "Copy Group";
                    CopyCurrentVisible = true;
                    SetAncillaryMenusWithGroupPart();
                    break;
                case ISOVPart:
                    CopyCurrentVisible = false;
                    SetAncillaryMenusEmpty();
                    break;
            }

            ResetCurrentChildren();
            SetBreadcrumbs(_currentItem as ISOV);

            if (_currentItem is IHaveParent itemSelected)
            {
                _itemSelected.OnNext(itemSelected);
            }
            Notify();
        }

        /// <summary>
        /// A non-job ISOV gets a set wrapping its raw children. A job gets its SOV children only
        /// while a repository is bound. Everything else yields null, and each assignment disposes
        /// the previous set.
        /// </summary>
        private void ResetCurrentChildren()
        {
            switch (_currentItem)
            {
                case ISOV c when c is not IJob:
                    CurrentChildren = IRepositoryEX.DocumentSet<ISOV>(c.RawChildren(_locator));
                    break;
                case IJob cj when _repository is not null:
                    CurrentChildren = cj.SOVChildren(_locator);
                    break;
                default:
                    CurrentChildren = null;
                    break;
            }
        }

        private void SetAncillaryMenusEmpty()
        {
            AncillaryMenus = Enumerable.Empty<MenuName>();
        }

        /// <summary>
        /// Part and Group come first so CreateAncillaryPart accepts them, followed by a separator
        /// and the shared sorted entries.
        /// </summary>
        private void SetAncillaryMenusWithGroupPart()
        {
            if (_menusWithGroup is null)
            {
                var builder = ImmutableList.CreateBuilder<MenuName>();
                builder.Add(new MenuName("Part"));
                builder.Add(new MenuName("Group"));
                builder.Add(MenuName.Separator);
                builder.AddRange(_baseAncillaryMenus);
                _menusWithGroup = builder.ToImmutable();
            }

            AncillaryMenus = _menusWithGroup;
        }

        /// <summary>
        /// Updates the backing field only; the CurrentJob setter raises the notification.
        /// </summary>
        private void UpdateDisplayName()
        {
            _displayName = CurrentJob is null
                ? "SOV TAKEOFF"
                : "SOV TAKEOFF - " + CurrentJob.number;
        }

        /// <summary>
        /// Reads the current user through the locator each time, so permission and busy state are
        /// never cached.
        /// </summary>
        private bool IsAuthorized()
        {
            var user = _locator.Current.CurrentUser();
            return user is not null
                   && CardsAuthorization.IsAuthorized(user, "Bids")
                   && !IsBusy;
        }

        /// <summary>
        /// Detaches from the busy service, releases the owned children set, and disposes both
        /// subjects behind ItemAdded and ItemSelected.
        /// </summary>
        public void Dispose()
        {
            _busy.OnChange -= Notify;
            _currentChildren?.Dispose();
            _itemAdded.Dispose();
            _itemSelected.Dispose();
        }

        /// <summary>
        /// Returns null for a null id, when no repository is bound, or when the stored item is not
        /// an IDocument.
        /// </summary>
        public IDocument? Item(string? id)
        {
            return id is null
                ? null
                : Repository?.Item(id) as IDocument;
        }
    }
}
