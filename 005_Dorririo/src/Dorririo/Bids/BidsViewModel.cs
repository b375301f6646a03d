/*
 * View model for one bid, held in a repository of its own that LoadBid resolves by bid id before
 * loading. Setting CurrentBid joins the bid's live-update group and rebuilds the task tab.
 * CurrentItem picks the level being edited (bid, price, group, part or nest). That level decides
 * what CreateItem adds, which menus and captions show, which rows the takeoff list binds, and
 * which parts the reprice table covers. Takeoff edits (add, paste, link, merge, delete, reprice,
 * nest) change the repository and then recalculate the whole bid. Report printers are created on
 * first use and read the current bid each time they run.
 */
using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using DorriRio.Blazor;
using DorriRio.Jobs;
using DorriRio.Nesting;
using DorriRio.Services;
using DorriRio.Shell;
using DorriRio.Tasks;
using DorriRio.Tools;
using Dorririo.UI.Services;
using Dorririo.ViewModels.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Calteto.Data;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Bids
{
    /// <summary>
    /// The classic bid editor: one tab per bid, resolved per bid id. The bid rules shared with the
    /// Blazor editor (load, save as, revision, job from bid, notes, maps, email) run in
    /// <see cref="WpfBidsViewModel"/>, which reads this screen's bid and repository.
    /// </summary>
    public class BidsViewModel : CardsSyncViewModelBase
    {
        private readonly BidFunctionService _bidService;
        private readonly IInternalClipboardService _clipboard;
        private readonly IMTypeMSizeCache _sizeCache;
        private readonly WpfBidsViewModel _shared;
        /// <summary>
        /// The back stack for GoBack. Only the CurrentItem setter pushes onto it, and SetBid clears
        /// it for each bid.
        /// </summary>
        private readonly Stack<object> _currentItemHistory = new Stack<object>();
        /// <summary>
        /// Every new price, group, part or link is pushed here after it is stored; Dispose ends it.
        /// </summary>
        private readonly Subject<IBidItem> _itemAdded = new Subject<IBidItem>();
        private bidVM? _currentBid;
        private IDocumentVM? _currentItem;
        /// <summary>
        /// This screen owns the notes set, so the Notes setter and Dispose dispose it.
        /// </summary>
        private DocumentSet<bidNote>? _notes;
        private bidNote? _currentNote;
        private TaskTabViewModel? _taskVM;
        /// <summary>
        /// The update group joined for the current bid; DeleteRegistrations leaves it when it is
        /// set.
        /// </summary>
        private GroupSync? _bidUpdates;
        private string? _copyText;
        private Visibility _copyVisibility = Visibility.Collapsed;
        private string? _currentItemToolTip;
        private bool _canAddAncillary;
        /// <summary>
        /// Starts empty, so the menu binding never sees null.
        /// </summary>
        private IEnumerable<MenuName> _ancillaryMenus = Enumerable.Empty<MenuName>();
        private IEnumerable<repricePart>? _scopeRepriceItems;
        private bool _filterRepriceOnSelection;
        /// <summary>
        /// The four printers are built on first use and kept; each one reads CurrentBid when it
        /// runs, so the same printer serves whichever bid is loaded.
        /// </summary>
        private DxReportPrint? _proposalPrinter;
        private DxReportPrint? _summaryPrinter;
        private DxReportPrint? _takeoffPrinter;
        private DxReportPrint? _breakdownPrinter;

        public BidsViewModel(TMessenger caller, BidFunctionService bidService, JobFunctionService jobService,
            IInternalClipboardService clipboard, IMTypeMSizeCache sizeCache, MapService maps,
            IBrowserService browser, IUiNotifier notifier, ILocator loc) : base(loc)
        {
            // The messenger is used later to open job tabs, to open new bid tabs and to drive the
            // report printers.
            _caller = caller;
            _bidService = bidService;
            _clipboard = clipboard;
            _sizeCache = sizeCache;
            _shared = new WpfBidsViewModel(this, loc, bidService, jobService, clipboard, maps, browser, notifier);
        }

        #region Bid

        /// <summary>
        /// A bid numbered 1234 gives "Bid 1234"; with no bid it is just "Bid".
        /// </summary>
        public override string DisplayName => CurrentBid is { } b ? "Bid " + b.number : "Bid";

        /// <summary>
        /// A new bid rejoins its update group, restarts the task tab on it and opens on its default
        /// item.
        /// </summary>
        public bidVM? CurrentBid
        {
            get => _currentBid;
            set
            {
                // The follow-up work runs only when Set reports a change, so assigning the same
                // bid again does not rejoin the group or rebuild the tasks.
                if (Set(ref _currentBid, value))
                {
                    RaisePropertyChanged(nameof(CurrentBids));
                    RaisePropertyChanged(nameof(DisplayName));
                    // Joins the live-update group keyed by the new bid's id.
                    RegisterForUpdates();
                    InitializeTasks();
                }
            }
        }

        /// <summary>
        /// A one-element sequence for bindings that expect a list; it holds null when no bid is
        /// loaded.
        /// </summary>
        public IEnumerable<bidVM?> CurrentBids => new bidVM?[] { CurrentBid };

        /// <summary>The part of the bid the scope panels show: the bid or its current price.</summary>
        public IDocumentVM? CurrentScopeItem => CurrentItem is IBidPrice ? CurrentItem : CurrentBid;

        /// <summary>
        /// Checks creation rights for "Bids" on every read; the create methods test it before
        /// adding anything.
        /// </summary>
        public bool CanCreate => IsCreateAuthorized("Bids");

        public bool MaySave => _shared.MaySave;

        /// <summary>
        /// Editing follows save rights.
        /// </summary>
        protected override bool CanEdit => MaySave;

        /// <summary>
        /// Rates can be edited only while a price is the current item; at the bid or any lower
        /// level they are read-only.
        /// </summary>
        public bool RatesReadOnly => CurrentItem is not IBidPrice;

        public bool HideZeroLinesOnSummary
        {
            get => _shared.HideZeroLinesOnSummary;
            set => _shared.HideZeroLinesOnSummary = value;
        }

        public IEnumerable<contact> CustomerContacts => _shared.CustomerContacts;

        /// <summary>Waits for the material sizes the takeoff editors look up.</summary>
        public Task Loading() => _sizeCache.Loading();

        /// <summary>
        /// Loads the bid with all its prices, groups, parts, links and nests into this bid's own
        /// repository; a bid loaded as its root alone gets its Base Price.
        /// </summary>
        public async Task LoadBid(string id)
        {
            // ReloadBid is registered as the refresh action before loading, so later refreshes
            // load changes into this bid.
            SetRefresh(ReloadBid);
            // The repository must be switched to the bid's own before loading, because the shared
            // load and SetBid both read from this property.
            Repository = Locator.Repository(id);
            await SetRecentHistory(id);
            await _shared.LoadBidAsync(id);
            // If the repository holds no bid with this id, SetBid returns and the screen keeps its
            // previous bid.
            SetBid(Repository.Item<bid>(id));
        }

        /// <summary>The bid header alone, without its takeoff.</summary>
        public async Task LoadBidOnly(string id)
        {
            // Unlike LoadBid, this registers no refresh and records no recent history.
            Repository = Locator.Repository(id);
            var b = await _bidService.GetBidFromId(id);
            if (b != null)
                SetBid(Repository.StoreItem(b));
        }

        private void SetBid(bid? b)
        {
            if (b is null)
                return;
            // Setting CurrentBid here already triggers the group join and the task tab, before the
            // notes set exists.
            CurrentBid = Locator.ResolveVM<bidVM>(b);
            // Notes are a cached set filtered to this bid's id; assigning them disposes the
            // previous bid's set.
            Notes = Repository.CacheDocumentSet<bidNote>(n => n.bidId == b.Id);
            _shared.UpdateLatestNotes();
            // The history is cleared, so GoBack cannot land on a row of the bid loaded before.
            _currentItemHistory.Clear();
            // Goes through InternalSetCurrentItem, so the starting item is not pushed onto the
            // history.
            InternalSetCurrentItem(Dorririo.ViewModels.Bids.BidTakeoffSelection.ChooseDefaultCurrentItem(null, CurrentBid));
        }

        private async Task ReloadBid(DateTime stamp)
        {
            if (CurrentBid is not { } b)
                return;
            // Every document the service returns for this bid and stamp is stored back into the
            // bid's repository.
            foreach (var obj in await _bidService.LoadBid(b.Id, stamp))
                Repository.StoreDocument(obj);
        }

        #endregion

        #region Current item

        /// <summary>
        /// Moving to another item pushes the previous one onto the back history; setting the same
        /// item again does nothing.
        /// </summary>
        public override IDocumentVM? CurrentItem
        {
            get => _currentItem;
            set
            {
                // Errors from changing the item are sent through Locator.SendError instead of
                // being thrown into the binding that set the value.
                try
                {
                    // This is a reference comparison, so only the same instance counts as
                    // unchanged.
                    if (_currentItem == value)
                        return;
                    // A previous item that is not an IBidItem is simply not recorded, so GoBack
                    // cannot return to it.
                    if (_currentItem is IBidItem bi)
                        _currentItemHistory.Push(bi);
                    InternalSetCurrentItem(value);
                }
                catch (Exception er)
                {
                    Locator.SendError(er);
                }
            }
        }

        /// <summary>The rows of the current item, the takeoff list shows: a bid's are its prices.</summary>
        public DocumentSet<IBidItemVM>? CurrentChildren => (CurrentItem as IBidItemVM)?.children ?? (CurrentItem as bidVM)?.children;

        public string? CopyText
        {
            get => _copyText;
            set => Set(ref _copyText, value);
        }

        public Visibility CopyCurrentVisibility
        {
            get => _copyVisibility;
            set => Set(ref _copyVisibility, value);
        }

        public string? CurrentItemToolTip
        {
            get => _currentItemToolTip;
            private set => Set(ref _currentItemToolTip, value);
        }

        public bool CanAddAncillary
        {
            get => _canAddAncillary;
            private set => Set(ref _canAddAncillary, value);
        }

        /// <summary>Part and Group first, then the ancillary types by name.</summary>
        public IEnumerable<MenuName> AncillaryMenus
        {
            get => _ancillaryMenus;
            private set
            {
                // Raises on every assignment without comparing values, since each call passes a
                // new sequence.
                _ancillaryMenus = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Subscribers see every newly stored price, group, part or link, in the order they are
        /// created.
        /// </summary>
        public IObservable<IBidItem> ItemAdded => _itemAdded;

        /// <summary>
        /// The add tooltip, copy caption and ancillary menu follow the level of the new item: a
        /// bid adds prices, a price groups, a group parts.
        /// </summary>
        private void InternalSetCurrentItem(IDocumentVM? value)
        {
            // The notification carries the CurrentItem name; when the value is unchanged, nothing
            // below runs.
            if (!Set(ref _currentItem, value, nameof(CurrentItem)))
                return;
            // There is no default case, so an item of any other kind, such as a nest, keeps the
            // captions and menus of the item before it.
            switch (_currentItem)
            {
                case IBid:
                    CurrentItemToolTip = "Add Price";
                    CopyText = "Copy Bid";
                    CopyCurrentVisibility = Visibility.Collapsed;
                    CanAddAncillary = false;
                    AncillaryMenus = Enumerable.Empty<MenuName>();
                    break;
                case IBidPrice:
                    CurrentItemToolTip = "Add Group";
                    CopyText = "Copy Price";
                    CopyCurrentVisibility = Visibility.Visible;
                    CanAddAncillary = true;
                    AncillaryMenus = MenusWithGroup;
                    break;
                case IBidGroup:
                    CurrentItemToolTip = "Add Part";
                    CopyText = "Copy Group";
                    CopyCurrentVisibility = Visibility.Visible;
                    CanAddAncillary = true;
                    AncillaryMenus = MenusWithGroup;
                    break;
                case IBidPart:
                    // CopyText is left unchanged here, but the copy button is hidden at part
                    // level.
                    CurrentItemToolTip = "";
                    CopyCurrentVisibility = Visibility.Collapsed;
                    CanAddAncillary = false;
                    AncillaryMenus = Enumerable.Empty<MenuName>();
                    break;
            }
            // Clears the takeoff list's row selection in every attached BidsView before the list
            // switches to the new item's children.
            this.GetViews<BidsView>().Apply(v => v.takeoffView?.DeselectChildren());
            RaisePropertyChanged(nameof(CurrentChildren));
            RaisePropertyChanged(nameof(CurrentScopeItem));
            RaisePropertyChanged(nameof(RatesReadOnly));
            RaisePropertyChanged(nameof(CurrentNest));
            // The reprice rows follow the selection only while the filter is on; otherwise they
            // keep covering the whole bid.
            if (FilterRepriceOnSelection)
                UpdateScopeRepriceItems();
        }

        /// <summary>
        /// The list is rebuilt on each read. Example: with ancillary items named Stair and Angle it
        /// gives Part, Group, a separator, Angle, Stair.
        /// </summary>
        private static IEnumerable<MenuName> MenusWithGroup =>
            new[] { new MenuName("Part"), new MenuName("Group"), MenuName.Separator }
                .Concat(AncillaryFields.MenuItems.OrderBy(mi => mi.Name)).ToList();

        /// <summary>Pops one entry; an entry that is not a bid item is dropped.</summary>
        public void GoBack()
        {
            // The entry is popped before its type is tested, so an entry that is not a bid item is
            // consumed. The move goes through InternalSetCurrentItem, so going back pushes nothing
            // new.
            if (_currentItemHistory.Count > 0 && _currentItemHistory.Pop() is IBidItem item)
                InternalSetCurrentItem(AsVM(item));
        }

        /// <summary>Going up through CurrentItem pushes the child, so GoBack returns to it.</summary>
        public void GoUp()
        {
            // A price goes up to the bid. Any other non-bid item goes to its parent when that
            // parent resolves to an IBidItemVM. A bid, or a row without such a parent, stays where
            // it is.
            if (_currentItem is IBidPrice)
                CurrentItem = CurrentBid;
            else if (_currentItem is IBidItem item && item is not IBid && item.ParentVM(Locator) is IBidItemVM parent)
                CurrentItem = parent;
        }

        /// <summary>
        /// View models pass through, documents are resolved to their view model, and anything else
        /// gives null.
        /// </summary>
        private IDocumentVM? AsVM(object? item) => item switch
        {
            IDocumentVM vm => vm,
            IDocument doc => Locator.ResolveVM(doc),
            _ => null
        };

        #endregion

        #region Takeoff

        /// <summary>
        /// Adds one level below the current item: a price under the bid, a group under a price, a
        /// part under a group.
        /// </summary>
        public void CreateItem()
        {
            // Without create rights this returns silently.
            if (!CanCreate)
                return;
            // A part or any other kind of item adds nothing here.
            switch (_currentItem)
            {
                case IBid b:
                    AddPrice(b);
                    break;
                case IBidPrice:
                    CreateGroup();
                    break;
                case IBidGroup:
                    CreatePart();
                    break;
            }
        }

        public void AddGroup()
        {
            if (CanCreate)
                CreateGroup();
        }

        /// <summary>"Part" and "Group" add those; any other menu name is an ancillary part type.</summary>
        public void CreateAncillaryPart(string name)
        {
            // The name must be one of the current menus, and those are empty at bid and part
            // level, so nothing is added there.
            if (!CanCreate || !AncillaryMenus.Any(m => m.Name == name))
                return;
            if (name == "Group")
            {
                CreateGroup();
                return;
            }
            var part = CreatePart();
            // A plain "Part", or a failed create, keeps the part as it was created.
            if (part is null || name == "Part")
                return;
            // The type and ancillary flag are set on the part after it has been stored in
            // CreatePart.
            part.type = name;
            part.IsAncillary = true;
        }

        private bidPrice AddPrice(IBid b)
        {
            // A new price takes the bid's number and a placeholder name.
            var price = new bidPrice { number = b.number, Name = "New Price" };
            price.SetNewId();
            price.bidId = b.Id;
            // The bid's rates are copied onto the price; this cast throws if the bid does not
            // implement IBidRates.
            price.UpdateRates((IBidRates)b);
            // The children set is only needed for the next sort number and is disposed right
            // after, so the price sorts after the bid's existing rows.
            using (var children = bidPartEX.Children(b, Locator))
                price.sortNumber = children.NextPartSort();
            price.useDifferentRates = false;
            price.RoundPrice = true;
            price.IsActive = true;
            // The price is stored only once every field is set, and listeners are told only after
            // the store.
            Repository.StoreNew(price);
            _itemAdded.OnNext(price);
            return price;
        }

        private bidGroup? CreateGroup()
        {
            // Groups can sit under a price or under another group; at any other level this returns
            // null.
            if (_currentItem is not IBidItem container || (container is not IBidPrice && container is not IBidGroup))
                return null;
            var group = new bidGroup { mark = "New Group", quan = 1 };
            group.SetNewId();
            group.SetParent(container, Locator, true);
            using (var children = bidPartEX.Children(container, Locator))
                group.sortNumber = children.NextPartSort();
            // The group's totals are updated only after it is stored.
            Repository.StoreNew(group);
            group.UpdateTotalQuan(Locator);
            _itemAdded.OnNext(group);
            return group;
        }

        private bidPart? CreatePart()
        {
            // Any bid item but the bid itself can hold a part, including a part or a link.
            if (_currentItem is not IBidItem container || container is IBid)
                return null;
            var part = new bidPart();
            part.SetNewId();
            part.SetParent(container, Locator, true);
            // The bid and price ids are copied from the container, so the part belongs to the same
            // bid and price.
            part.bidId = container.bidId;
            part.priceId = container.priceId;
            using (var children = bidPartEX.Children(container, Locator))
                part.sortNumber = children.NextPartSort();
            Repository.StoreNew(part);
            // The quantity per is set after StoreNew, on the stored part.
            part.quanPer = 1;
            _itemAdded.OnNext(part);
            return part;
        }

        public void MovePartPrevious(IBidItemVM item)
        {
            if (item != null && CurrentChildren is { } set)
                ChildSorterEX.MovePartPrevious(set, item);
        }

        public void MovePartNext(IBidItemVM item)
        {
            if (item != null && CurrentChildren is { } set)
                ChildSorterEX.MovePartNext(set, item);
        }

        public void CopySelection(IEnumerable<object> items)
        {
            // Only bid items are copied, and the clipboard is left unchanged when nothing remains
            // after normalizing.
            var copies = BidPastePlanner.NormalizeForClipboard(items.OfType<IBidItem>(), Locator);
            if (copies.Count > 0)
                _clipboard.Copy(copies);
        }

        public void CutSelection(IEnumerable<object> items)
        {
            // Rows that BidPastePlanner.CanCut rejects are dropped before normalizing, so only
            // those rows can be moved.
            var cuts = BidPastePlanner.NormalizeForClipboard(items.OfType<IBidItem>().Where(BidPastePlanner.CanCut), Locator);
            if (cuts.Count > 0)
                _clipboard.Cut(cuts);
        }

        public void CopyCurrent()
        {
            if (CurrentItem is IBidItem item)
                CopySelection(new object[] { item });
        }

        /// <summary>
        /// When the current item is not a bid item, paste does nothing.
        /// </summary>
        public Task PasteSelection() =>
            CurrentItem is IBidItem item ? PasteSelection(item) : Task.CompletedTask;

        /// <summary>
        /// Prices go under the target's bid, other rows under the container resolved from the
        /// target, each in their sort order; a cut moves the rows instead of copying them.
        /// </summary>
        public async Task PasteSelection(IBidItem target)
        {
            var board = _clipboard.PasteLast();
            // Copied bids are expanded into rows through BidPastePlanner before any paste.
            var payload = BidPastePlanner.ExpandCopiedBids(board.OfType<IBidItem>(), Locator);
            var user = User();
            // An empty payload or a missing user pastes nothing and leaves the clipboard as it is.
            if (payload.Count == 0 || user is null)
                return;
            var copier = new BidCopyService(Locator, Repository, user);
            // Prices are pasted in their sort order; the cast assumes every price implements
            // ISortNumber.
            foreach (var price in payload.Where(BidPastePlanner.IsPrice).OrderBy(p => ((ISortNumber)p).sortNumber))
            {
                // The target's bid is looked up again for each price, and a price is skipped when
                // none is found.
                if (BidPastePlanner.FindBid(target, Locator) is IBid b)
                    await copier.PasteItemAsync(price, b, board.Cut);
            }
            // Non-price rows need a container resolved from the target; without one, only prices
            // are pasted.
            var parent = BidPastePlanner.ResolveChildContainer(target, Locator);
            if (parent is not null)
            {
                foreach (var child in payload.Where(BidPastePlanner.IsTakeoffChild).OrderBy(p => ((ISortNumber)p).sortNumber))
                {
                    // A row is never pasted into itself or into one of its own descendants; such
                    // rows are skipped.
                    if (!BidPastePlanner.IsSelfOrDescendant(child, parent, Locator))
                        await copier.PasteItemAsync(child, parent, board.Cut);
                }
            }
            // After a cut the clipboard is emptied; after a copy it stays for further pastes.
            if (board.Cut)
                _clipboard.Clear();
            // The recalculation is awaited here directly rather than started through Busy.
            await RecalcCurrentBidAsync();
        }

        /// <summary>Links the last copied row under the current item instead of copying it.</summary>
        public void PasteLink()
        {
            // Links are only made under a price, group, part or other non-bid bid item.
            if (_currentItem is not IBidItem parent || parent is IBid)
                return;
            using (var kids = bidPartEX.Children(parent, Locator))
            {
                foreach (var source in _clipboard.PasteLast().OfType<IBidItem>().Select(BidPastePlanner.Unwrap))
                {
                    // Bids are never linked, and neither is the parent itself or a row above it.
                    if (source is IBid || BidPastePlanner.IsSelfOrDescendant(source, parent, Locator))
                        continue;
                    // The link records the source row's id and takes the parent's bid and price
                    // ids.
                    var link = new bidItemLink { linkId = source.Id, bidId = parent.bidId, priceId = parent.priceId };
                    link.SetNewId();
                    link.parentId = parent.Id;
                    link.sortNumber = kids.NextPartSort();
                    Repository.StoreNew(link);
                    _itemAdded.OnNext(link);
                }
            }
            // The bid is recalculated even when no link was made.
            RecalcCurrentBid();
        }

        /// <summary>Replaces each selected link by a copy of the row it links to.</summary>
        public async Task ExplodeLink(IEnumerable<object> items)
        {
            var user = User();
            if (user is null)
                return;
            var copier = new BidCopyService(Locator, Repository, user);
            // The links are listed before any copy or delete, so the loop does not depend on the
            // changing repository.
            foreach (var link in items.OfType<IBidItem>().Select(BidPastePlanner.Unwrap).OfType<bidItemLink>().ToList())
            {
                var parent = BidPastePlanner.ParentOf(link, Locator);
                // A link with no parent, an empty linkId or a target missing from the cache is
                // left as it is.
                if (parent is not null && link.linkId.NotEmpty() && Locator.CacheItem(link.linkId) is IBidItem linked)
                {
                    await copier.CopyToAsync(linked, parent);
                    // The link is deleted only after the copy under its parent has completed.
                    Repository.Delete(link);
                }
            }
            await RecalcCurrentBidAsync();
        }

        /// <summary>Moves the rows of the other selected groups into the first one and drops them.</summary>
        public void MergeSelection(IEnumerable<object> items)
        {
            var groups = items.OfType<IBidItem>().Select(BidPastePlanner.Unwrap).OfType<bidGroup>().ToList();
            // With fewer than two groups selected there is nothing to merge.
            if (groups.Count < 2)
                return;
            // The first selected group receives the rows, so the selection order decides which
            // group survives.
            var target = groups[0];
            foreach (var group in groups.Skip(1))
            {
                using (var kids = bidPartEX.Children(group, Locator))
                {
                    foreach (var kid in kids.FinalizeList())
                    {
                        // A fresh children set is read for each moved row, so each row's sort
                        // number comes after the rows already moved. Example: a target with sorts
                        // 1 and 2 takes the moved rows as 3, 4 and so on.
                        using (var siblings = bidPartEX.Children(target, Locator))
                            ((ISortNumber)kid).sortNumber = siblings.NextPartSort();
                        // The row gets its sort number before it is reparented.
                        kid.SetParent(target, Locator, true);
                    }
                }
                // The source group is deleted only after all its rows have moved.
                Repository.Delete(group);
            }
            RecalcCurrentBid();
        }

        public void DeleteSelection(IEnumerable<object> items)
        {
            var docs = items.OfType<IBidItem>().Select(BidPastePlanner.Unwrap).Where(i => i is not IBid).ToList();
            // The bid itself is never deleted; with nothing left, or when the user declines,
            // nothing is deleted and no recalculation runs.
            if (docs.Count == 0 || !DialogService.Ask("Are you sure you want to delete the selected items and their sub parts?"))
                return;
            foreach (var doc in docs)
                DeleteItem(doc);
            RecalcCurrentBid();
        }

        /// <summary>Depth first: the children go before their parent.</summary>
        private void DeleteItem(IBidItem p)
        {
            // Children are deleted before their parent, recursively, so no row is left pointing at
            // a deleted parent.
            using (var children = bidPartEX.Children(p, Locator))
                foreach (var child in children.FinalizeList())
                    DeleteItem(child);
            // Each kind has its own typed Delete call; a row of any other kind keeps itself,
            // although its children are still deleted.
            switch (p)
            {
                case bidPrice pr: Repository.Delete(pr); break;
                case bidGroup bg: Repository.Delete(bg); break;
                case bidPart bp: Repository.Delete(bp); break;
                case bidItemLink bl: Repository.Delete(bl); break;
                case bidNest bn: Repository.Delete(bn); break;
            }
        }

        /// <summary>
        /// Finds the row whose scope (or exclusions) text holds the count-th occurrence of the text
        /// in the current item's combined scope, and makes it the current item.
        /// </summary>
        public void SearchSelection(string text, bool forExclusions, int count)
        {
            // An empty search text, or a current item that is not a bid item, does nothing.
            if (text.IsEmpty() || _currentItem is not IBidItem item)
                return;
            // Rows are searched depth first in sort order, and the current item itself is not
            // counted.
            foreach (var row in Descendants(item))
            {
                // A row without ITextScope, or with null text, counts as zero occurrences.
                var scope = row is ITextScope ts ? (forExclusions ? ts.Exclusions : ts.Scope) : null;
                count -= (scope ?? string.Empty).GetCount(text);
                // Example: searching "beam" with count 3, row A has 2 occurrences and leaves 1,
                // then row B has 1 and reaches 0, so B is selected. A count of zero or less picks
                // the first row, and fewer matches than count leaves the current item as it is.
                if (count <= 0)
                {
                    CurrentItem = AsVM(row);
                    return;
                }
            }
        }

        private IEnumerable<IBidItem> Descendants(IBidItem item)
        {
            using var children = bidPartEX.Children(item, Locator);
            // Each level is ordered by sort number and listed before yielding. Each child's whole
            // subtree comes before its next sibling. The children set stays open until the
            // enumeration ends or is abandoned.
            foreach (var child in children.OrderBy(c => ((ISortNumber)c).sortNumber).ToList())
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        public void ShowInfo(IBidItem item)
        {
            DialogViewModel.ShowView(new BidItemInfo { DataContext = item }, Locator);
        }

        /// <summary>Gives every row of the bid the bid's id.</summary>
        public void FixBidIds()
        {
            // Does nothing without a loaded bid document.
            if (CurrentBid?.doc is { } b)
                b.FixBidIds(b.Id, Locator);
        }

        #endregion

        #region Recalculation

        /// <summary>
        /// Runs the full recalculation under Busy, so the screen shows busy while it works.
        /// </summary>
        public void RecalcCurrentBid() => Busy(RecalcCurrentBidAsync);

        public void MenuReCalcCurrentBid() => RecalcCurrentBid();

        public async Task RecalcCurrentBidAsync()
        {
            // Without a bid nothing is recalculated, but CurrentBid is still raised so the
            // bindings refresh.
            if (CurrentBid?.doc is { } b)
                await BidRecalculation.ProcessAsync(Repository, b, _sizeCache);
            RaisePropertyChanged(nameof(CurrentBid));
        }

        /// <summary>Rebuilds the totals above the edited row without recalculating its siblings.</summary>
        public void FastRecalculateScopes(ICalculation? item = null)
        {
            // An explicit item wins; otherwise the current item is used when it is an
            // ICalculation, and else nothing runs.
            if ((item ?? CurrentItem as ICalculation) is { } calc)
                new BidCalculator(Repository, _sizeCache).FastRecalculateUp(calc);
        }

        /// <summary>
        /// The audit menu is enabled only with a loaded bid while the screen is not busy.
        /// </summary>
        public bool CanMenuAuditCurrentBid => CurrentBid is not null && !IsBusy;

        /// <summary>Reports the rows whose bid id is not the bid's own.</summary>
        public void MenuAuditCurrentBid()
        {
            if (CurrentBid?.doc is not { } b)
                return;
            // The number of rows whose bid id differs from the bid's own; zero gets the all-clear
            // message.
            var wrong = b.ItemsWithDifferentBidId(Locator);
            DialogService.Alert(wrong == 0
                ? "Every item belongs to this bid."
                : $"{wrong} items carry another bid id. Use Fix Bid Ids to repair them.", null);
        }

        #endregion

        #region Rates

        /// <summary>The rates being edited: a price with its own rates, else the bid's.</summary>
        public IHaveBidRates? GetBidRates() =>
            CurrentItem is IBidPrice { useDifferentRates: true } price ? price : CurrentBid;

        public void CopyBidRates()
        {
            // Copies the rates being edited, which are the price's own or else the bid's.
            if (GetBidRates()?.Rates is { } rates)
                _clipboard.CopyItem(rates);
        }

        public void PasteBidRates()
        {
            if (GetBidRates() is { } target && _clipboard.PasteItem<BidRates>().FirstOrDefault() is { } rates)
            {
                // The rates are copied through a JSON round trip, so the target gets its own
                // object rather than the clipboard's instance.
                target.Rates = JsonSerializer.Deserialize<BidRates>(JsonSerializer.Serialize(rates));
                RecalcCurrentBid();
            }
        }

        public void SetDefaultRates() => Busy(async () =>
        {
            if (GetBidRates() is { } target)
            {
                // The default rates are applied to the same target that GetBidRates returns, and
                // the recalculation waits until they are set.
                await bidEX.SetDefaultRates(target, Locator);
                await RecalcCurrentBidAsync();
            }
        });

        /// <summary>Looks up the tax rate of the bid's address and puts it on the edited rates.</summary>
        public void GetTaxRate() => Busy(async () =>
        {
            // Both a looked-up rate and editable rates are needed; otherwise nothing changes and
            // no recalculation runs.
            if (await Locator.Current.LookUpTaxRate(CurrentBid?.address, "bid") is { } rate && GetBidRates()?.Rates is { } rates)
            {
                // The rate goes on the price's own rates when it uses different rates, and on the
                // bid's otherwise.
                rates.taxRate = rate;
                await RecalcCurrentBidAsync();
            }
        });

        #endregion

        #region Reprice

        public bool FilterRepriceOnSelection
        {
            get => _filterRepriceOnSelection;
            set
            {
                // Turning the filter on or off rebuilds the reprice rows at once.
                if (Set(ref _filterRepriceOnSelection, value))
                    UpdateScopeRepriceItems();
            }
        }

        /// <summary>One row per material type, size and grade, over the parts it covers.</summary>
        public IEnumerable<repricePart>? ScopeRepriceItems
        {
            get => _scopeRepriceItems;
            private set => Set(ref _scopeRepriceItems, value);
        }

        /// <summary>
        /// Builds the rows from the bid's parts, or with the filter on from the current item's
        /// parts.
        /// </summary>
        public Task UpdateScopeRepriceItems()
        {
            // Without a bid document the rows are empty.
            IEnumerable<bidPart> parts = CurrentBid?.doc is { } b ? b.AllParts(Locator) : Enumerable.Empty<bidPart>();
            // With the filter on but the bid as the current item, all of the bid's parts are still
            // used.
            if (FilterRepriceOnSelection && CurrentItem is IBidItem item && item is not IBid)
                parts = Descendants(item).OfType<bidPart>();
            // Rows are grouped on type, size and grade trimmed, with nulls counted as empty, so
            // "A36" and "A36 " fall into one row.
            ScopeRepriceItems = parts
                .GroupBy(p => (type: (p.type ?? string.Empty).Trim(), size: (p.size ?? string.Empty).Trim(), grade: (p.grade ?? string.Empty).Trim()))
                .Select(g =>
                {
                    // The row shows the first part's untrimmed type, size, grade and cost
                    // designation.
                    var first = g.First();
                    // A row shows a cost only when all its parts agree. Example: parts at 1.25,
                    // 1.25 and 1.40 give two distinct costs, so the row shows 0.
                    var prices = g.Select(p => p.costper).Distinct().ToList();
                    // Parts without IGalv count as 0, so mixing them with galvanized parts also
                    // shows 0.
                    var galv = g.Select(p => (p as IGalv)?.galvanize ?? 0m).Distinct().ToList();
                    // Each row keeps links to its parts, sorted, so RePriceScope can write back to
                    // them.
                    return new repricePart
                    {
                        type = first.type,
                        size = first.size,
                        grade = first.grade,
                        costper = prices.Count == 1 ? prices[0] : 0m,
                        costdesig = first.costdesig,
                        galvanize = galv.Count == 1 ? galv[0] : 0m,
                        parts = g.Select(p => new partLink(p, Locator)).OrderBy(p => p).ToList(),
                    };
                })
                .OrderBy(r => r.type).ThenBy(r => r.size)
                .ToList();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gives every part of the chosen rows (all rows for null) the row's price, designation and
        /// galvanizing, then recalculates.
        /// </summary>
        public void RePriceScope(IEnumerable<repricePart>? items)
        {
            // A null argument reprices every current row; the rows are listed first because the
            // rebuild below replaces ScopeRepriceItems.
            foreach (var row in (items ?? ScopeRepriceItems ?? Enumerable.Empty<repricePart>()).ToList())
            {
                foreach (var link in row.parts)
                {
                    // Every part in the row gets the row's cost and designation, even if they
                    // differed before.
                    link.Part.Reprice(row.costper, row.costdesig);
                    // Galvanizing is written only to parts that implement IGalv.
                    if (link.Part is IGalv galvanized)
                        galvanized.galvanize = row.galvanize;
                }
            }
            // The bid is recalculated, then the rows are rebuilt so they show the new uniform
            // values.
            RecalcCurrentBid();
            UpdateScopeRepriceItems();
        }

        #endregion

        #region Nesting

        /// <summary>The nest the nest view shows: the current item when it is a nest.</summary>
        public bidNest? CurrentNest => (CurrentItem as bidNestVM)?.doc ?? CurrentItem as bidNest;

        /// <summary>Nests the parts of the current nest into stock lengths and prices the bid again.</summary>
        public void RunNest() => Busy(async () =>
        {
            // Nothing happens unless the current item is a nest.
            if (CurrentNest is not { } nest)
                return;
            await NestEngineEX.DoNesting(nest, _sizeCache, 0d, true);
            await RecalcCurrentBidAsync();
        });

        /// <summary>Copies the current nest's cut list summary as text.</summary>
        public Task CopyNest() =>
            CurrentNest is { } nest ? CopyToClipboardAsync(DorriRio.Jobs.NestEX.Summarize(nest)) : Task.CompletedTask;

        /// <summary>Applies an edited stock price to the nest's results.</summary>
        public void RepriceNest(bidNest nest, NestingResultGroup group) => Busy(async () =>
        {
            // The reprice must finish before the bid is recalculated.
            await nest.Reprice(group, _sizeCache);
            await RecalcCurrentBidAsync();
        });

        #endregion

        #region Notes and tasks

        public DocumentSet<bidNote>? Notes
        {
            get => _notes;
            private set
            {
                var old = _notes;
                // The old set is disposed only when a different set replaces it.
                if (Set(ref _notes, value))
                    old?.Dispose();
            }
        }

        public bidNote? CurrentNote
        {
            get => _currentNote;
            set => Set(ref _currentNote, value);
        }

        public bidNote? NewNote() => _shared.NewNote();

        public void UpdateLatestNotes() => _shared.UpdateLatestNotes();

        public void DeleteNote() => _shared.DeleteNote();

        public TaskTabViewModel? TaskVM
        {
            get => _taskVM;
            set => Set(ref _taskVM, value);
        }

        private void InitializeTasks()
        {
            if (CurrentBid?.doc is not { } b)
                return;
            // Each bid gets a new task view model that shares this bid's repository.
            var vm = Locator.Current.Resolve<TaskTabViewModel>();
            vm.Repository = Repository;
            vm.SetDocument(b);
            // The task tab hides its own save button.
            vm.ShowSave = false;
            // Loading the users runs under Busy and is not awaited before the tasks are searched.
            Busy(Locator.Current.Resolve<IUserLinkService>().EnsureUsersLoaded());
            TaskVM = vm;
            // Tasks are searched only after the view model is assigned, so the tab binds before
            // its list fills.
            TaskVM.FindTasks();
        }

        #endregion

        #region Save and bid commands

        public override async Task Save()
        {
            // Save does nothing while CanSave is false.
            if (CanSave)
                await base.Save();
        }

        /// <summary>Without save rights the edits are discarded before the save.</summary>
        protected override async Task InternalSave()
        {
            // Edits are discarded but the base save still runs.
            if (!MaySave)
                BidSaveAuthorization.DiscardEdits(Repository);
            await base.InternalSave();
        }

        /// <summary>Asks for a new bid or a revision and opens the copy.</summary>
        public void SaveAs() => Busy(async () =>
        {
            // With no bid, no dialog is shown.
            if (CurrentBid is not { } b)
                return;
            var choice = new BidSaveAsViewModel(b.number, Locator);
            // Cancelling the dialog does nothing.
            if (!await DialogViewModel.ShowAsync(choice, true, false, Locator))
                return;
            // A revision wins if both choices are set.
            if (choice.BidRevision)
                await OpenNewBid(await _shared.SaveRevisionAsync());
            else if (choice.NewBid)
                await OpenNewBid(await _shared.SaveAsAsync());
        });

        public void SaveRevision() => Busy(async () => await OpenNewBid(await _shared.SaveRevisionAsync()));

        private async Task OpenNewBid(string? number)
        {
            // An empty number means no copy was made, so nothing opens.
            if (number.IsEmpty())
                return;
            // The new bid's id is looked up by its number, and nothing opens if none is found.
            var id = await _bidService.BidId(number!);
            if (id.IsEmpty())
                return;
            // A separate view model is resolved for the new id, loaded and opened as its own tab.
            var vm = Locator.GetInstance<BidsViewModel>(id);
            await vm.Loading();
            await vm.LoadBid(id);
            BidHybridTab.Open(vm, id, _caller, Locator);
        }

        /// <summary>Creates the job, links the bid to it and opens the job.</summary>
        public void MakeJobFromBid() => Busy(async () =>
        {
            // Nothing opens when no job is returned.
            if (await _shared.CreateJobFromBidAsync() is { } job)
            {
                var vm = Locator.GetInstance<JobInfoViewModel>(job.Id);
                await vm.Load();
                await vm.LoadJob(job.Id);
                _caller.Send(new OpenTabMessage(vm));
            }
        });

        public void CopyBid() => _shared.CopyBid();

        public Task PasteBid() => _shared.PasteBidAsync();

        public void CopyJobInfoToClipboard() => _shared.CopyJobInfoToClipboardAsync();

        public Task CopyToClipboardAsync(string text) => _shared.CopyToClipboardAsync(text);

        /// <summary>Writes the bid and all its rows to a JSON file, in the bid's folder when found.</summary>
        public void ExportBid() => Busy(async () =>
        {
            if (CurrentBid?.doc is not { } b)
                return;
            // The export goes to the bid's folder when found, and to My Documents otherwise.
            var folder = (await b.FindFolderAsync(Locator))?.FullName ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            using var file = FileService.SaveFile("json", b.number, folder);
            // A cancelled save dialog returns null and nothing is written.
            if (file == null)
                return;
            // The file holds the bid first, then every descendant row in depth-first sort order.
            var rows = new List<object> { b };
            rows.AddRange(Descendants(b));
            await JsonSerializer.SerializeAsync(file, rows, new JsonSerializerOptions { WriteIndented = true });
        });

        /// <summary>Opens the current item's parts in the takeoff list.</summary>
        public void ShowParts()
        {
            this.GetViews<BidsView>().Apply(v => v.takeoffView.takeOffTabs.SelectedItem = v.takeoffView.takeOffTab);
        }

        public Task UpdateJobId() => _shared.UpdateJobIdAsync();

        public Task UpdateMainBidId() => _shared.UpdateMainBidIdAsync();

        public Task<IReadOnlyList<JobPriceChoice>> SearchJobPricesAsync(string? typed, System.Threading.CancellationToken cancellationToken = default) =>
            _shared.SearchJobPricesAsync(typed, cancellationToken);

        public void RoundPriceChanged() => _shared.RoundPriceChanged();

        #endregion

        #region Customer, folder, map, email

        /// <summary>The new customer is stored and given to the bid only when the dialog is confirmed.</summary>
        public void AddCustomer()
        {
            if (CurrentBid is not { } b)
                return;
            // The new customer gets an id at once but is stored only if the dialog is confirmed.
            business prospect = new();
            prospect.SetNewId();
            var vm = Locator.Current.Resolve<CustomerEditorViewModel>();
            var editor = new ContactCommunicationEditor { SearchVisible = false, DataContext = vm };
            vm.Prospect = prospect;
            // On OK the prospect is stored and becomes the bid's customer; on cancel it is
            // dropped.
            DialogViewModel.ShowViewOkCancel(editor, Locator, () => b.customer = Repository.StoreNew<business>(prospect));
        }

        /// <summary>The customer is edited in place; confirming gives it to the bid again.</summary>
        public void EditCustomer()
        {
            // A bid document and an existing customer are both needed.
            if (CurrentBid?.doc is not { } b || b.Customer(Locator) is not { } customer)
                return;
            var vm = Locator.Current.Resolve<CustomerEditorViewModel>();
            var editor = new ContactCommunicationEditor { SearchVisible = false, DataContext = vm };
            vm.Prospect = customer;
            DialogViewModel.ShowViewOk(editor, Locator, () =>
            {
                // The customer is reassigned only when the editor still holds one.
                if (vm.Prospect is { } cust)
                    b.customer = cust;
            });
        }

        public void UpdateCustomer() => _shared.UpdateCustomer();

        public void OpenFolder()
        {
            // The folder opens under Busy; ShowIfNotOpened handles the case where it could not be
            // opened.
            if (CurrentBid is { } b)
                Busy(bidExtensions.OpenFolderAsync(b, Locator).ShowIfNotOpened(Locator));
        }

        public void Email() => Busy(_shared.EmailAsync);

        public void OpenMap() => _shared.OpenMap();

        public Task OpenMapDistance() => _shared.OpenMapDistanceAsync();

        public void OpenMapCityHall() => _shared.OpenMapCityHall();

        #endregion

        #region Reports

        /// <summary>
        /// Each printer is created once, on first use, and reused after that.
        /// </summary>
        public DxReportPrint ProposalReportPrinter => _proposalPrinter ??= BidPrinter(BidReportKind.Proposal);

        public DxReportPrint SummaryReportPrinter => _summaryPrinter ??= BidPrinter(BidReportKind.Summary);

        public DxReportPrint TakeoffReportPrinter => _takeoffPrinter ??= BidPrinter(BidReportKind.Takeoff);

        public DxReportPrint BidBreakdownPrinter => _breakdownPrinter ??= BidPrinter(BidReportKind.Breakdown);

        public Task PreviewSummary() => SummaryReportPrinter.Preview();

        public Task PrintSummary() => SummaryReportPrinter.Print();

        public Task SaveToPdfSummary() => SummaryReportPrinter.SaveToPdf();

        public Task DesignSummary() => SummaryReportPrinter.Design();

        /// <summary>
        /// The bid's report of this kind (the layout of the kind's name, over the bid), titled by
        /// the bid and saved to the bid's folder.
        /// </summary>
        private DxReportPrint BidPrinter(BidReportKind kind) => new DxReportPrint(async rp =>
        {
            // Without a loaded bid the printer gets no report.
            if (CurrentBid?.doc is not { } b)
                return null;
            // The save path is the bid's folder, or empty when none is found.
            rp.DefaultPath = (await b.FindFolderAsync(Locator))?.FullName ?? string.Empty;
            // Example: bid 1234 with the Summary kind is titled "1234 Summary".
            rp.Title = $"{b.number} {kind}";
            // The company is looked up only for proposals; other kinds get null.
            var company = kind == BidReportKind.Proposal ? await Locator.GetCompany() : null;
            return new DxReport().Named(kind.ToString()).With(BidReportBuilder.GetDataSources(kind, b, Locator, HideZeroLinesOnSummary, company));
        }, _caller, Locator);

        #endregion

        #region Shared bid rules

        /// <summary>
        /// Lets the shared rules run their work under this screen's busy state.
        /// </summary>
        public Task InvokeBusy(Func<Task> action) => Busy(action);

        /// <summary>Refreshes the bindings the shared rules change.</summary>
        public void NotifyFromShared()
        {
            RaisePropertyChanged(nameof(CurrentBid));
            RaisePropertyChanged(nameof(CurrentNote));
            RaisePropertyChanged(nameof(HideZeroLinesOnSummary));
            RaisePropertyChanged(nameof(CustomerContacts));
        }

        /// <summary>Copies a row under the parent, or under the bid when there is none.</summary>
        public async Task PasteToItemForShared(IBidItem? parent, IBidItem child)
        {
            var user = User();
            // A null parent pastes under the current bid; with no bid or no user, nothing is
            // copied.
            var target = parent ?? (IBidItem?)CurrentBid?.doc;
            if (user is null || target is null)
                return;
            await new BidCopyService(Locator, Repository, user).CopyToAsync(child, target);
        }

        #endregion

        #region Live updates

        protected override async Task DeleteRegistrations()
        {
            // Leaves the group only if one was joined.
            if (_bidUpdates != null)
                await LeaveGroup(_bidUpdates);
        }

        protected override async Task RegisterForUpdates()
        {
            if (CurrentBid is { } b)
            {
                // The group is keyed by the bid's id, with the company id included.
                _bidUpdates = new GroupSync { GroupName = "Bids", GroupId = b.Id, IncludeCompanyId = true };
                await JoinGroup(_bidUpdates);
            }
        }

        /// <summary>A changed row of this bid is stored with its ETag.</summary>
        protected override void CacheSync(object obj)
        {
            // Only the bid itself or rows carrying its bid id are stored with their ETag; other
            // updates are ignored.
            if (CurrentBid is { } b && obj is IBidItem item && (item.Id == b.Id || item.bidId == b.Id))
                StoreItemEtag(obj);
        }

        #endregion

        public override void Dispose()
        {
            // The notes set is owned by this screen and disposed here.
            _notes?.Dispose();
            // After disposal the subject stops notifying, and any later OnNext would throw.
            _itemAdded.Dispose();
            base.Dispose();
        }
    }
}
