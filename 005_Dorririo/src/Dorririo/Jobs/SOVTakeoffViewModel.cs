/*
 * Backs a job's schedule-of-values takeoff tree, where CreateItem adds an SOV under a job, a price
 * under an SOV, a group under a price and a part under a group. Setting CurrentJob hands LoadSOV
 * to Busy, which stores the job's SOV documents in Repository and then picks a default current
 * item. Setting CurrentItem records the old item for GoBack, and SetCurrentItem then adjusts the
 * tooltip, copy label, ancillary menus and CurrentChildren by the new item's kind and publishes it
 * on ItemSelected. Create methods store new documents under the current item and publish them on
 * ItemAdded. Deletes and pastes end in a recalculation through Calculator.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI;
using Dorririo.ViewModels;
using DorriRio.Shell;
using Calteto.Data;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs
{
    public class SOVTakeoffViewModel : CardsViewModelBase
    {
        #region private fields
        private JobFunctionService _jobService;
        private BidFunctionService _bidService;
        private IMTypeMSizeCache _sizeCache;
        private InternalClipboardService _clipboard;
        private MaterialPartCalculator _calculator;
        /// <summary>
        /// Set only through the Calculator setter; while non-null it replaces _calculator for every
        /// recalculation.
        /// </summary>
        private MaterialPartCalculator _sharedCalculator;
        /// <summary>
        /// Publishes each SOV, price, group or part this class creates; it is exposed read-only
        /// through ItemAdded.
        /// </summary>
        private Subject<ISOV> _itemAdded = new Subject<ISOV>();
        private Subject<IHaveParent> _itemSelected = new Subject<IHaveParent>();
        private bool _autoAddAssemblies;
        private IDocumentVM _currentItem;
        private string _displayName;
        /// <summary>
        /// Holds earlier current items, but only those implementing IHaveParent; GoBack pops from
        /// it.
        /// </summary>
        private System.Collections.Generic.Stack<object> _currentItemHistory = new System.Collections.Generic.Stack<object>();
        #endregion

        #region constructor
        public SOVTakeoffViewModel(JobFunctionService jobService, 
            BidFunctionService bidService,
            IMTypeMSizeCache sizeCache,
            InternalClipboardService clipboard,
            TMessenger caller,
            ILocator loc) : base(loc)
        {
            _jobService = jobService;
            _bidService = bidService;
            _sizeCache = sizeCache;
            _clipboard = clipboard;
            _caller = caller;

            // The size-cache load starts once, here; Loading awaits this same task, so repeated
            // calls share the one load instead of starting another.
            _loadMTypesTask = sizeCache.Loading();

            // The class's own calculator is built over the repository and size cache and is used
            // whenever no shared calculator has been supplied.
            _calculator = new SOVCalculator(Repository, _sizeCache);
        }
        #endregion

        #region public methods
        public MaterialPartCalculator Calculator
        {
            // The shared calculator wins when set; assigning null makes the getter fall back to
            // the calculator built in the constructor.
            get { return _sharedCalculator ?? _calculator; }
            set { _sharedCalculator = value; }
        }

        public JobViewModel NewJobViewModel(IJob j)
        {
            return new JobViewModel(j, sizeCache, Repository);
        }

        public IMTypeMSizeCache sizeCache { get { return _sizeCache; } }

        private System.Threading.Tasks.Task _loadMTypesTask;
        public virtual async System.Threading.Tasks.Task Loading()
        {
            await _loadMTypesTask;
        }

        private jobVM _currentJob;
        public jobVM CurrentJob
        {
            get { return _currentJob; }
            set { Set(ref _currentJob, value, CurrentJobChanged); }
        }

        /// <summary>
        /// Runs when Set reports a new CurrentJob value. A null value does nothing, so CurrentJobs
        /// keeps the previous job list; otherwise the SOV load is handed to Busy and CurrentJobs
        /// becomes a one-element collection holding the new job.
        /// </summary>
        private void CurrentJobChanged(string prop, jobVM value)
        {
            if (value != null)
            {
                jobVM j = value;
                Busy(LoadSOV, j);
                ObservableCollection<jobVM> jobs = new ObservableCollection<jobVM>() { j };
                CurrentJobs = jobs;
            }
        }

        /// <summary>
        /// Acts only when nothing is selected yet, and reads CurrentJob.SOVs without a null check,
        /// so CurrentJob must already be set. A job with exactly one SOV opens that SOV; with zero
        /// or several SOVs the job itself becomes the current item.
        /// </summary>
        internal void SelectDefaultCurrentItem()
        {
            if (CurrentItem == null)
            {
                var job = CurrentJob;
                if (job.SOVs.Count == 1)
                {
                    CurrentItem = job.SOVs.FirstOrDefault();
                }
                else
                {
                    CurrentItem = job;
                }
            }
        }

        /// <summary>
        /// Every loaded document is stored before the default selection runs, so the SOV count it
        /// checks is taken after the load.
        /// </summary>
        private async System.Threading.Tasks.Task LoadSOV(jobVM j)
        {
            System.Collections.Generic.IEnumerable<object> docs = await _jobService.LoadJobSOV(j.Id);
            foreach (var doc in docs)
            {
                Repository.StoreDocument(doc);
            }
            SelectDefaultCurrentItem();
        }

        public event System.Action<part> AutoAssemblyChanged;

        public bool AutoAddAssemblies
        {
            get { return _autoAddAssemblies; }
            set { Set(ref _autoAddAssemblies, value); }
        }

        /// <summary>
        /// Nothing is deleted if the user declines. The ISOV items are copied into a list first so
        /// the deletions cannot disturb the enumeration, each is deleted with its sub-items without
        /// recalculating, and a single recalculation follows.
        /// </summary>
        internal void DeleteSelection(IEnumerable<object> items)
        {
            if (DialogService.Ask("Are you sure you want to delete the selected items and their sub parts?"))
            {
                foreach (var b in items.OfType<ISOV>().ToList())
                {
                    DeleteItem(b, false);
                }
                ReCalcCurrentJob(); // do 1 recalc after deleting all the items
            }
        }

        public void ReCalcCurrentJob()
        {
            Busy(ReCalcCurrentJobAsync);
        }

        /// <summary>
        /// The full calculation runs first, then percent complete, then the job price, so the price
        /// is computed from the freshly processed values; without a current job nothing happens.
        /// </summary>
        public async System.Threading.Tasks.Task ReCalcCurrentJobAsync()
        {
            if (CurrentJob == null) return;
            await Calculator.Process(CurrentJob);
            jobEX.RefreshPercentComplete(CurrentJob, Locator);
            CurrentJob.RecalcJobPrice();
        }

        public void RecalcJobPartial(ICalculation calc)
        {
            Busy(() =>
            {
                return RecalcJobPartialAsync(calc);
            });
        }

        /// <summary>
        /// A null calculation is a no-op; with no current job the calculation still runs but the
        /// percent and price refreshes are skipped.
        /// </summary>
        public async System.Threading.Tasks.Task RecalcJobPartialAsync(ICalculation calc)
        {
            if (calc == null) return;
            await Calculator.ProcessPartial(calc);
            if (CurrentJob != null) jobEX.RefreshPercentComplete(CurrentJob, Locator);
            CurrentJob?.RecalcJobPrice();
        }

        /// <summary>
        /// Only ISOV items reach the clipboard; other selected objects are ignored.
        /// </summary>
        internal void CopySelection(IEnumerable<object> items)
        {
            var selected = items.OfType<ISOV>();
            _clipboard.Copy(selected);
        }

        internal void CopyItem(ISOV item)
        {
            _clipboard.CopyItem(item);
        }

        internal void CopyCurrent()
        {
            var current = CurrentItem as ISOV;
            if (current != null)
            {
                CopyItem(current);
            }
        }

        /// <summary>
        /// Does nothing unless the current item is an ISOV.
        /// </summary>
        public void PasteSelection()
        {
            var current = this.CurrentItem as ISOV;
            if (current != null) PasteSelection(current);
        }

        /// <summary>
        /// Takes the most recent clipboard entry and routes it by target kind: an SOV receives the
        /// copied prices, while a price or group receives the copied ISOV items as children and
        /// triggers a recalculation. A target implementing both IJobSOV and ISOVPrice receives both
        /// pastes, and the early return stops a price from also taking the group path.
        /// </summary>
        public void PasteSelection(ISOV ci)
        {
            IPaste paste = _clipboard.PasteLast();
            var jobsov = ci as IJobSOV;
            if (jobsov != null)
            {
                PastePrices(paste, jobsov);
            }
            var sovprice = ci as ISOVPrice;
            if(sovprice != null)
            {
                PasteChildren(paste, sovprice);
                return;
            }
            var group = ci as ISOVGroup;
            if(group != null)
            {
                PasteChildren(paste, group);
            }
        }
        /// <summary>
        /// Copied prices are added in ascending sortNumber so they keep their source order; bid
        /// prices go through RefreshSOV instead. No recalculation is started here.
        /// </summary>
        private void PastePrices(System.Collections.IEnumerable items, IJobSOV b)
        {
            var prices = items.OfType<ISOVPrice>().OrderBy(p => p.sortNumber);
            foreach (ISOVPrice d in prices)
            {
                b.AddToSOV(d, Locator);
            }
            var bidPrices = items.OfType<IBidPrice>().OrderBy(p => p.sortNumber);
            foreach (IBidPrice d in bidPrices)
            {
                b.RefreshSOV(d, false, Locator);
            }
        }

        /// <summary>
        /// Children are added in ascending sortNumber so the copies keep their source order, then
        /// one recalculation covers the whole paste.
        /// </summary>
        private void PasteChildren(System.Collections.IEnumerable items, ISOV bp)
        {
            var parts = items.OfType<ISOV>().OrderBy(b => b.sortNumber);
            foreach (ISOV d in parts)
            {
                bp.AddToSOV(d, Locator);
            }
            ReCalcCurrentJob();
        }

        /// <summary>
        /// Deletes depth-first: each child from the finalized child list is deleted first with
        /// recalculation off, so only the top-level call recalculates. A view-model wrapper is
        /// redirected to its ISOV document and returns at once, so the recalculation is not run
        /// twice. The concrete types sovPrice, sovGroup, sovPart and jobSOV are then removed from
        /// the repository; any other type is not removed, but still recalculates when asked.
        /// </summary>
        internal void DeleteItem(ISOV p, bool recalc = true)
        {
            if (p != null)
            {
                foreach (var bp in p.SOVChildren(Locator).FinalizeList())
                {
                    DeleteItem(bp, false);
                }
            }
            IDocumentVM pv = p as IDocumentVM;
            if(pv != null)
            {
                ISOV psov = pv.Document as ISOV;
                if(psov != null)
                {
                    DeleteItem(psov, recalc);
                    return;
                }
            }
            var pr = p as sovPrice;
            if(pr != null)
            {
                Repository.Delete<sovPrice>(pr);
            }
            else if (p is sovGroup g)
            {
                Repository.Delete<sovGroup>(g);
            }
            else if (p is sovPart m)
            {
                Repository.Delete<sovPart>(m);
            }
            else if (p is jobSOV s)
            {
                Repository.Delete<jobSOV>(s);
            }
            if (recalc) ReCalcCurrentJob();
        }

        /// <summary>
        /// Exposed as IObservable so subscribers can listen but cannot publish.
        /// </summary>
        public IObservable<ISOV> ItemAdded { get { return _itemAdded; } }

        public IObservable<IHaveParent> ItemSelected { get { return _itemSelected; } }
        /// <summary>
        /// Both create flags require the user to be authorized for "Bids" and the view model not to
        /// be busy.
        /// </summary>
        public bool CanCreateGroup
        {
            get
            {
                return IsAuthorized();
            }
        }

        public bool CanCreatePart
        {
            get
            {
                return IsAuthorized();
            }
        }
        
        /// <summary>
        /// SetCurrentItem turns this on only for a price or group; jobs and SOVs turn it off, and a
        /// part leaves the previous value.
        /// </summary>
        private bool _canAddAncillary;
        public bool CanAddAncillary
        {
            get { return _canAddAncillary; }
            private set { Set(ref _canAddAncillary, value); }
        }

        #endregion

        #region public properties
        /// <summary>
        /// Entries that are not ISOVVM are popped and discarded. SetCurrentItem is called directly
        /// so the item being left is not pushed back, which keeps repeated GoBack calls from
        /// refilling the history.
        /// </summary>
        public void GoBack()
        {
            if (_currentItemHistory.Count > 0)
            {
                ISOVVM back = _currentItemHistory.Pop() as ISOVVM;
                if (back != null) SetCurrentItem(back);
            }
        }

        /// <summary>
        /// Moves to the parent through the CurrentItem setter, so the child is pushed onto the
        /// history and GoBack can return to it; a parent that is not an IDocumentVM leaves the
        /// selection unchanged.
        /// </summary>
        public void GoUp()
        {
            IHaveParent p = _currentItem as IHaveParent;
            if(p != null)
            {
                IDocumentVM pd = p.Parent(Locator) as IDocumentVM;
                if(pd != null)
                {
                    CurrentItem = pd;
                }
            }
        }

        /// <summary>
        /// Any exception while switching items is reported through Locator.SendError rather than
        /// propagating to the caller.
        /// </summary>
        public override IDocumentVM CurrentItem
        {
            get { return _currentItem; }
            set
            {
                try
                {
                    IHaveParent p = _currentItem as IHaveParent;
                    if(p != null)
                    {
                        _currentItemHistory.Push(p);
                    }
                    SetCurrentItem(value);
                }
                catch(Exception e)
                {
                    this.Locator.SendError(e);
                }
            }
        }

        /// <summary>
        /// Without a current job this is a no-op.
        /// </summary>
        internal void ReloadSOV()
        {
            jobVM j = this.CurrentJob;
            if (j == null) return;
            j.ReloadAndRecalc(Locator);
        }

        /// <summary>
        /// Does nothing unless Set reports a changed value. The kind checks run in order and the
        /// first match wins: job, SOV, price, group, part. A job that is not already a jobVM is
        /// resolved into one before becoming CurrentJob. Children, view selections and the
        /// ItemSelected path are refreshed for every change, including when the item matches none
        /// of the kinds.
        /// </summary>
        private void SetCurrentItem(IDocumentVM value)
        {
            if (Set(ref _currentItem, value, "CurrentItem"))
            {
                IJob jl = _currentItem as IJob;
                if (jl != null)
                {
                    jobVM j = jl as jobVM;
                    if (j != null) CurrentJob = j;
                    else CurrentJob = Locator.ResolveVM<jobVM>(jl);
                    // Selecting a job shows "Add SOV" and hides the ancillary menus.
                    CurrentItemToolTip = "Add SOV";
                    CanAddAncillary = false;
                    CopyText = "Copy Job";
                    CopyCurrentVisibility = Visibility.Collapsed;
                    SetAncillaryMenusEmpty();
                }
                else if (_currentItem is IJobSOV)
                {
                    CurrentItemToolTip = "Add Price";
                    CanAddAncillary = false;
                    CopyText = "Copy Price";
                    CopyCurrentVisibility = Visibility.Collapsed;
                    SetAncillaryMenusEmpty();
                }
                else if (_currentItem is ISOVPrice)
                {
                    // Selecting a price shows "Add Group", enables ancillary parts and loads the
                    // Part/Group menu.
                    CurrentItemToolTip = "Add Group";
                    CanAddAncillary = true;
                    CopyText = "Copy Price";
                    CopyCurrentVisibility = Visibility.Visible;
                    SetAncillaryMenusWithGroupPart();
                }
                else if (_currentItem is ISOVGroup)
                {
                    CurrentItemToolTip = "Add Part";
                    CanAddAncillary = true;
                    CopyText = "Copy Group";
                    CopyCurrentVisibility = Visibility.Visible;
                    SetAncillaryMenusWithGroupPart();
                }
                else if (_currentItem is ISOVPart)
                {
                    // A part updates only the copy visibility and menus; tooltip, copy label and
                    // CanAddAncillary keep the values from the previously selected item.
                    CopyCurrentVisibility = Visibility.Collapsed;
                    SetAncillaryMenusEmpty();
                }
                ResetCurrentChildren();
                ClearChildSelections();
                CurrentItemPath();
            }
        }

        /// <summary>
        /// Publishes the current item only when it implements IHaveParent.
        /// </summary>
        protected void CurrentItemPath()
        {
            IHaveParent p = _currentItem as IHaveParent;
            if(p != null)
            {
                _itemSelected.OnNext(p);
            }
        }
        /// <summary>
        /// Clears the child selection in each SOVTakeoffView returned by GetViews.
        /// </summary>
        private void ClearChildSelections()
        {
            var views = this.GetViews<SOVTakeoffView>();
            views.Apply(v => v.DeselectChildren());
        }

        public string CopyText
        {
            get { return _copyText; }
            set { Set(ref _copyText, value); }
        }
        private string _copyText;

        public Visibility CopyCurrentVisibility
        {
            get { return _copyVisibility; }
            set { Set(ref _copyVisibility, value); }
        }
        private Visibility _copyVisibility = Visibility.Collapsed;

        public ReadOnlyObservableCollection<sovPart> parts
        { get { return Repository.DocumentSet<sovPart>(); } }

        /// <summary>
        /// CommitEdit returns true, so saving always proceeds.
        /// </summary>
        public override bool BeforeSave()
        {
            return CommitEdit();
        }

        public void CreateGroup()
        {
            CreateGroupWithMark("New Group");
        }
        public void CreatePrice()
        {
            CreatePrice("New Price");
        }

        public sovPart AddPart()
        {
            return CreatePart();
        }

        /// <summary>
        /// The name must match one of the current menu entries; while the menus are empty (job, SOV
        /// or part selected) nothing is created.
        /// </summary>
        public void CreateAncillaryPart(string name)
        {
            if (AncillaryMenus.Any(m => m.Name == name))
            {
                NewAncillaryPart(name);
            }
        }

        private void SetAncillaryMenusEmpty()
        {
            AncillaryMenus = Enumerable.Empty<MenuName>();
        }

        IEnumerable<MenuName> _ancillaryMenus;
        public IEnumerable<MenuName> AncillaryMenus
        {
            get { return _ancillaryMenus; }
            set { Set(ref _ancillaryMenus, value); }
        }

        /// <summary>
        /// Built lazily once and reused: "Part", "Group", a separator, then the base ancillary
        /// items sorted by Name.
        /// </summary>
        IEnumerable<MenuName> _menusWithGroup;
        private void SetAncillaryMenusWithGroupPart()
        {
            if (_menusWithGroup == null)
            {
                var builder = ImmutableList.CreateBuilder<MenuName>();
                builder.Add(new MenuName("Part"));
                builder.Add(new MenuName("Group"));
                builder.Add(MenuName.Separator);
                builder.AddRange(_baseancillaryMenus);
                _menusWithGroup = builder.ToImmutable();
            }
            AncillaryMenus = _menusWithGroup;
        }
        /// <summary>
        /// Filled when the field is initialized, sorted by Name.
        /// </summary>
        System.Collections.Immutable.IImmutableList<MenuName> _baseancillaryMenus =
            AncillaryFields.MenuItems.OrderBy(mi => mi.Name).ToImmutableList();

        /// <summary>
        /// "Group" creates a group and "Part" a plain part. Any other menu name creates a part
        /// tagged with that type and marked ancillary. For example, with a group selected, a name
        /// such as "Hanger" yields a new part whose type is "Hanger". If CreatePart returns null,
        /// nothing is tagged.
        /// </summary>
        private void NewAncillaryPart(string type)
        {
            if (type == "Group")
            {
                CreateGroup();
                return;
            }
            if(type == "Part")
            {
                CreatePart();
                return;
            }
            var p = CreatePart();
            if(p != null)
            {
                p.type = type;
                p.IsAncillary = true;
            }
        }

        public string CurrentItemToolTip
        {
            get { return _currentItemToolTip; }
            private set { Set(ref _currentItemToolTip, value); }
        }
        private string _currentItemToolTip;

        //commands
        public void AddGroup()
        {
            CreateGroup();
        }

        /// <summary>
        /// Only an ISOV that is neither a job nor an SOV can hold a new part. The part inherits the
        /// parent's sovId and jobId, points to the parent's Id, and takes the next sort number from
        /// CurrentChildren, which ResetCurrentChildren has built for every ISOV current item.
        /// quanPer is set to 1 after the part is stored, and the part is then published on
        /// ItemAdded.
        /// </summary>
        public sovPart CreatePart()
        {
            if (CurrentItem is IJob) return null;
            if (CurrentItem is IJobSOV) return null;
            var parent = CurrentItem as ISOV;
            if (parent != null)
            {
                sovPart p = new sovPart();
                p.SetNewId();
                p.parentId = parent.Id;
                p.sovId = parent.sovId;
                p.jobId = parent.jobId;
                p.sortNumber = CurrentChildren.NextPartSort();
                Repository.StoreNew(p);
                p.quanPer = 1;
                _itemAdded.OnNext(p);
                return p;
            }
            return null;
        }

        private Calteto.Repository.DocumentSet<ISOV> _currentChildren;
        public Calteto.Repository.DocumentSet<ISOV> CurrentChildren
        {
            get { return _currentChildren; }
            set { Set(ref _currentChildren, value); }
        }

        /// <summary>
        /// The old child set is disposed before it is replaced. For a non-ISOV item the field is
        /// cleared directly, bypassing Set, so the change notification is raised explicitly, and
        /// that notification is raised in both cases.
        /// </summary>
        protected void ResetCurrentChildren()
        {
            _currentChildren?.Dispose();
            ISOV sov = CurrentItem as ISOV;
            if(sov != null)
            {
                CurrentChildren = sov.RawChildren(Locator).DocumentSet<ISOV>();
            }
            else
            {
                _currentChildren = null;
            }
            RaisePropertyChanged("CurrentChildren");
        }

        /// <summary>
        /// Moves within the parent's children when the parent is an ISOV; otherwise it tries the
        /// job as parent, which covers top-level SOVs. A null item, or a parent of neither kind,
        /// does nothing.
        /// </summary>
        public void MovePartPrevious(ISOV item)
        {
            if(item != null)
            {
                var parent = item.Parent(Locator) as ISOV;
                if(parent != null)
                {
                    parent.SOVChildren(Locator).MovePartPrevious(item);
                    return;
                }
            }
            if(item != null)
            {
                IJob job = item.Parent(Locator) as IJob;
                if(job != null)
                {
                    job.SOVChildren(Locator).MovePartPrevious(item);
                }
            }
        }

        /// <summary>
        /// Same lookup as MovePartPrevious, first the ISOV parent and then the job, but it moves
        /// the item one position later.
        /// </summary>
        public void MovePartNext(ISOV item)
        {
            if(item != null)
            {
                var parent = item.Parent(Locator) as ISOV;
                if (parent != null)
                {
                    parent.SOVChildren(Locator).MovePartNext(item);
                    return;
                }
            }
            if(item != null)
            {
                IJob job = item.Parent(Locator) as IJob;
                if(job != null)
                {
                    job.SOVChildren(Locator).MovePartNext(item);
                }
            }
        }

        /// <summary>
        /// CurrentJobChanged replaces this with a one-element collection each time a new job is
        /// set.
        /// </summary>
        public ObservableCollection<jobVM> CurrentJobs
        {
            get { return _currentJobs; }
            set { Set(ref _currentJobs, value); }
        }
        ObservableCollection<jobVM> _currentJobs;

        public Calteto.Repository.DocumentSet<jobSOVVM> CurrentSOVs
        {
            get { return _currentSOVs; }
            set { Set(ref _currentSOVs, value); }
        }
        private Calteto.Repository.DocumentSet<jobSOVVM> _currentSOVs;

        /// <summary>
        /// Needs a stored SOV (non-null Id) and a bid item, and returns null otherwise. The
        /// refreshed entry copies the bid item's rates relative to the SOV under "Rates" and is
        /// placed after the SOV's existing children; a null result returns before any
        /// recalculation.
        /// </summary>
        protected ISOV PasteToSov(ISOV sov, IBidItem bidItem)
        {
            if (sov != null && sov.Id != null)
            {
                if (bidItem != null)
                {
                    var newsov = sov.RefreshSOV(bidItem, false, Locator);
                    if (newsov == null) return null;
                    newsov.Rates = bidItem.CopyRates(sov, "Rates", Locator);
                    newsov.sortNumber = sov.SOVChildren(Locator).NextPartSort();
                    ReCalcCurrentJob();
                    return newsov;
                }
            }
            return null;
        }

        public bool RatesReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Checks run in this order: a bid item is refreshed into the parent, an ISOV uses the ISOV
        /// AddToSOV overload, and any other non-null material uses the IMaterial overload. An
        /// object that is both a bid item and an ISOV takes the refresh path. No recalculation
        /// happens here.
        /// </summary>
        public ISOV PastePart(IMaterial im, ISOV parent)
        {
            if(parent != null)
            {
                var bim = im as IBidItem;
                if(bim != null)
                {
                    return parent.RefreshSOV(bim, false, Locator);
                }
                var sim = im as ISOV;
                if(sim != null)
                {
                    return parent.AddToSOV(sim, Locator);
                }
                if(im != null)
                {
                    return parent.AddToSOV(im, Locator);
                }
            }
            return null;
        }

        public override string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        /// <summary>
        /// For example, a job whose number is 1042 gives "BID TAKEOFF - 1042". Until this runs,
        /// DisplayName returns null.
        /// </summary>
        public void UpdateDisplayName()
        {
            if (CurrentJob != null)
            {
                _displayName = "BID TAKEOFF - " + CurrentJob.number;
            }
            else
            {
                _displayName = "BID TAKEOFF";
            }
            RaisePropertyChanged("DisplayName");
        }

        /// <summary>
        /// Creates the next level down from the current item; with a part or nothing selected,
        /// nothing is created.
        /// </summary>
        public void CreateItem()
        {
            var cv = CurrentItem;
            if (cv is IJob)
            {
                CreateSov();
                return;
            }
            if (cv is IJobSOV)
            {
                CreatePrice();
                return;
            }
            if (cv is ISOVPrice)
            {
                CreateGroup();
                return;
            }
            if (cv is ISOVGroup)
            {
                CreatePart();
            }
        }

        #endregion

        /// <summary>
        /// The current item must be an ISOVVM that is a price, group or SOV, otherwise null is
        /// returned. The group starts with quan 1, copies sovId and jobId from the parent, and
        /// takes its sort number from the parent's SOVs rather than from CurrentChildren.
        /// </summary>
        internal sovGroup CreateGroupWithMark(string mark)
        {
            var parent = CurrentItem as ISOVVM;
            if (parent != null)
            {
                if (parent is ISOVPrice || parent is ISOVGroup || parent is IJobSOV)
                {
                    sovGroup p = new sovGroup() { mark = mark, quan=1 };
                    p.SetNewId();
                    p.parentId = parent.Id;
                    p.sovId = parent.sovId;
                    p.jobId = parent.jobId;
                    p.sortNumber = parent.SOVs.NextPartSort();
                    Repository.StoreNew(p);
                    _itemAdded.OnNext(p);
                    return p;
                }
            }
            return null;
        }

        protected override void IsBusyChanged()
        {
            base.IsBusyChanged();
        }

        private bool CommitEdit()
        {
            return true;
        }
        /// <summary>
        /// Only an SOV can hold a price. The price's sovId is the SOV's own Id, and it starts
        /// active; a null name falls back to "New Price".
        /// </summary>
        private sovPrice CreatePrice(string name = null)
        {
            var prices = CurrentItem as IJobSOV;
            if (prices != null)
            {
                sovPrice p = new sovPrice() {SOVName = name ?? "New Price" };
                p.SetNewId();
                p.parentId = prices.Id;
                p.jobId = prices.jobId;
                p.sovId = prices.Id;
                p.IsActive = true;
                Repository.StoreNew(p);
                _itemAdded.OnNext(p);
                return p;
            }
            return null;
        }

        /// <summary>
        /// Only a job can hold an SOV. The new SOV uses its own Id as sovId, so it is the root its
        /// prices point to, and the job is both its jobId and parentId.
        /// </summary>
        private jobSOV CreateSov(string name = null)
        {
            var parent = CurrentItem as IJob;
            if (parent != null)
            {
                jobSOV p = new jobSOV() { SOVName = name ?? "New Price" };
                p.SetNewId();
                p.jobId = parent.Id;
                p.parentId = parent.Id;
                p.sovId = p.Id;
                p.IsActive = true;
                Repository.StoreNew(p);
                _itemAdded.OnNext(p);
                return p;
            }
            return null;
        }



        /// <summary>
        /// A null part skips the delete, but the recalculation still runs when requested.
        /// </summary>
        private void DeletePart(sovPart part, bool recalc = true)
        {
            if (part != null)
            {
                Repository.Delete<sovPart>(part);
            }
            if (recalc)
                ReCalcCurrentJob();
        }

        private bool IsAuthorized()
        {
            return CardsAuthorization.IsAuthorized(User(), "Bids") && !IsBusy;
        }

        /// <summary>
        /// Invokes the event only when it has subscribers.
        /// </summary>
        private void RaiseAutoAssemblyChanged(part p)
        {
            if (AutoAssemblyChanged != null)
                AutoAssemblyChanged(p);
        }
        #region methods
        /// <summary>
        /// The SOV is passed as the calculation, so only that part of the job is reprocessed before
        /// percent and price refresh.
        /// </summary>
        public void RefreshSOVRecalculate(IJobSOV s)
        {
            RecalcJobPartial(s);
        }
        #endregion
    }
}
