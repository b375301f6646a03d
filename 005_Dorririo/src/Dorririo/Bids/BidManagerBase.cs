/*
 * Keeps a live, sorted list of bid view models for a grid, along with the customer and user sets
 * that editing needs, and offers commands to search, create, delete, open, map, file and turn bids
 * into jobs. The constructor connects `_bidSource` to a sort processor that feeds `Bids`, starts
 * loading customers and users, and then runs the first load: wait for customers, load pins, reset
 * the parameters and search. Pinned and found bids share one source list. `SetPinnedBids` replaces
 * only the pinned entries, and `SetBids` replaces only the unpinned ones. Each change of selection
 * or busy state re-evaluates the commands' guards. Subclasses supply the initial query parameters
 * and can hook into parameter setup, the end of the first load and selection changes.
 */
using CommunityToolkit.Mvvm.Input;
using DorriRio.Controls;
using DevExpress.Xpf.Grid;

using Cards.Documents;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;

using Dorririo.UI;

using Calteto.Repository;
using Calteto.Tools;

using DynamicData;
using DynamicData.Binding;

using DorriRio.Material;
using DorriRio.Services;
using DorriRio.Shell;

using System.IO;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using System.Linq.Expressions;
using Cards.Micro;
using DorriRio.Jobs;
using DorriRio.Tools;
using System.Windows;
using System.Windows.Input;

namespace DorriRio.Bids;

public abstract class BidManagerBase : CardsSyncViewModelBase
{
	#region Commands

	/// <summary>
	/// Each command is built on first read and kept in the property's backing field, so bindings
	/// and `NotifyCommandsCanExecuteChanged` work on the same instance.
	/// </summary>
	public IRelayCommand FindBidsCommand => field ??= new RelayCommand(FindBids);

	public IRelayCommand ClearParametersCommand => field ??= new RelayCommand(ClearParameters);

	public IRelayCommand NewBidCommand => field ??= new RelayCommand(NewBid);

	public IAsyncRelayCommand SaveCommand => field ??= new AsyncRelayCommand(Save, () => CanSave);

	/// <summary>
	/// This guard and the ones below read `SelectedBid`, so they only change when
	/// `NotifyCommandsCanExecuteChanged` runs.
	/// </summary>
	public IRelayCommand CreateJobCommand => field ??= new RelayCommand(CreateJob, () => SelectedBid is not null);

	public IRelayCommand MakeBidFolderCommand => field ??= new RelayCommand(MakeBidFolder, () => SelectedBid is not null);

	public IRelayCommand DeleteBidCommand => field ??= new RelayCommand(DeleteBid, () => SelectedBid is not null);

	public IRelayCommand OpenBidCommand => field ??= new RelayCommand(OpenBid, () => SelectedBid is not null);

	public IRelayCommand AddCustomerCommand => field ??= new RelayCommand(AddCustomer, () => SelectedBid is not null);

	public IRelayCommand EditCustomerCommand => field ??= new RelayCommand(EditCustomer, () => SelectedBid is not null);

	public IRelayCommand UpdateCustomerCommand => field ??= new RelayCommand(UpdateCustomer, () => SelectedBid is not null);

	public IRelayCommand OpenFolderCommand => field ??= new RelayCommand(OpenFolder, () => SelectedBid is not null);

	public IRelayCommand OpenMapCommand => field ??= new RelayCommand(OpenMap, () => SelectedBid is not null);

	public IAsyncRelayCommand OpenMapDistanceCommand => field ??= new AsyncRelayCommand(OpenMapDistance, () => SelectedBid is not null);

	public IRelayCommand OpenMapCityHallCommand => field ??= new RelayCommand(OpenMapCityHall, () => SelectedBid is not null);

	#endregion Commands

	/// <summary>
	/// Find, clear and new-bid commands have no guard, so they are not notified here.
	/// </summary>
	private void NotifyCommandsCanExecuteChanged()
	{
		SaveCommand.NotifyCanExecuteChanged();
		CreateJobCommand.NotifyCanExecuteChanged();
		MakeBidFolderCommand.NotifyCanExecuteChanged();
		DeleteBidCommand.NotifyCanExecuteChanged();
		OpenBidCommand.NotifyCanExecuteChanged();
		AddCustomerCommand.NotifyCanExecuteChanged();
		EditCustomerCommand.NotifyCanExecuteChanged();
		UpdateCustomerCommand.NotifyCanExecuteChanged();
		OpenFolderCommand.NotifyCanExecuteChanged();
		OpenMapCommand.NotifyCanExecuteChanged();
		OpenMapDistanceCommand.NotifyCanExecuteChanged();
		OpenMapCityHallCommand.NotifyCanExecuteChanged();
	}

	public override bool ReleasesCacheOnClose => true;
	public override bool DropsRepositoryOnClose => true;

	#region Construction
	/// <summary>
	/// `LoadCustomers` stores its task before `InitActiveBidsAsync` is started, so the first search
	/// can await the customer cache.
	/// </summary>
	protected BidManagerBase(BidFunctionService service,
		BusinessFunctionService customers,
		JobFunctionService jobs,
		TMessenger messenger,
		MapService mapService,
		IUserLinkService users,
		ILocator loc) : base(loc)
	{
		_bidService = service;
		_custService = customers;
		_jobService = jobs;
		_caller = messenger;
		_mapService = mapService;
		_userService = users;
		// Pinned bids come first; then bids with `OnHold` false sort before those with it true,
		// because ascending puts false before true.
		_primarySort = NaturalSortExpressionComparer<bidVM>.Descending(j => j.IsPinned).
			ThenByAscending(j => j.OnHold);

		SetupBids();

		LoadCustomers();
		LoadUsers();
		SetupCustomers();

		Busy(InitActiveBidsAsync);
	}
	private readonly SourceList<bidVM> _bidSource = new();
	private readonly NaturalSortExpressionComparer<bidVM> _primarySort;
	#endregion Construction

	public object PrimarySort
	{
		get { return _primarySort;}
	}
	protected abstract BidQueryParameters CreateInitialParameters();
	public BidQueryParameters Parameters
	{
		// The parameters are built on first read from the subclass, so `Parameters` is never null
		// when read.
		get => _parameters ??= CreateInitialParameters();
		protected set => Set(ref _parameters, value);
	}

	public DocumentSet<bidVM> Bids
	{
		// Before `SetupBids` assigns the set, reads get an empty set instead of null.
		get => _bids ?? DocumentSet<bidVM>.Empty();
		private set
		{
			// The replaced set is disposed before the new one is stored.
			_bids?.Dispose();
			Set(ref _bids, value);
		}
	}
	public DocumentSet<business> Customers => _customers ?? DocumentSet<business>.Empty();

	public DocumentSet<UserLink> UserLinks => _userLinks ?? DocumentSet<UserLink>.Empty();
	/// <summary>
	/// Both totals are recomputed over the whole set on every read; `RefreshTotals` raises their
	/// change so bindings read them again.
	/// </summary>
	public decimal BidsSumTotal => Bids.Sum(b => b.DisplayPrice);

	public decimal BidsCount => Bids.Count();

	#region Refresh

	protected override async Task RegisterForUpdates()
	{
		// The "Bids" group is joined with the company id included.
		_updates = new GroupSync { GroupId = "Bids", IncludeCompanyId = true };
		await JoinGroup(_updates);
	}

	protected override async Task DeleteRegistrations()
	{
		if (_updates is not null)
			await LeaveGroup(_updates);
	}

	private async Task InitActiveBidsAsync()
	{
		if (_loadCustomersTask is not null)
			await _loadCustomersTask;

		// The pins are stored in the repository before the search stores its results.
		await LoadPinsAsync();

		// The parameters are replaced with a fresh set even if they were read earlier, and the
		// subclass hook can adjust them before `FindBids` uses them.
		Parameters = CreateInitialParameters();
		OnParametersInitialized();

		FindBids();

		await AfterInitialLoadAsync();
	}

	protected virtual void OnParametersInitialized() {}
	protected virtual Task AfterInitialLoadAsync() => Task.CompletedTask;
	#endregion Refresh

	#region Views
	/// <summary>
	/// The report is built lazily, and the delegate reads `Bids` and the filter text each time it
	/// runs. When there are no bids it returns null.
	/// </summary>
	public ReportPrint BidAnalizePrinter => _bidAnalizeprinter ??= new ( rp =>
	{
		if (Bids.Any())
		{
			return new ReportAdv("BidsAnalize", Locator).
				With("Bids", Bids.ToList()).With("Filter", Parameters.FilterString());
		}
		return null;
	}
		, _caller);

	#endregion Views

	#region CrudMethods

	/// <summary>
	/// `SelectedItem` may hold a `bidVM` or a raw `bid`. For a raw bid with no matching view model,
	/// `SelectedBid` still works but `SelectedBidVM` is null, so delete and create-job do nothing.
	/// </summary>
	protected bid SelectedBid => SelectedBidVM?.doc ?? SelectedItem as bid;
	protected bidVM SelectedBidVM => 
		SelectedItem switch
		{
			bidVM vm => vm,
			bid bid => _bidSource.Items.FirstOrDefault(v => v.doc == bid || v.Id == bid.Id),
			_ => null
		};
	#region BidSource

	protected void SetupBids()
	{
		// Changes are observed on the dispatcher, so the totals and the sorted set update on the
		// UI thread.
		var source = _bidSource.Connect().ObserveOnDispatcher();

		// `notifyOnInitialValue` fires once per item as it arrives, as well as on later
		// `DisplayPrice` changes.
		source.WhenPropertyChanged(b => b.DisplayPrice, notifyOnInitialValue: true)
		.Subscribe(_ => RefreshTotals());

		source.Count()
			.Subscribe(_ => RefreshTotals());

		_bidSorter = new SortProcessor<bidVM>(source, Locator.ErrorService())
		{
			InitialSort = b =>  b.IsPinned,
			InitialSortDirection = DynamicData.Binding.SortDirection.Descending,
			InitialSortProperties = [nameof(bidVM.IsPinned)],
		};

		Bids = _bidSorter.ApplySort().DocumentSet();
	}

	protected virtual void SetupCustomers()
	{
		_customers = Repository.CacheDocumentSet<business>();
	}

	public virtual IEnumerable<businessRecord> GetCustomers() => Customers.Select(c => (businessRecord)c);
	public virtual IEnumerable<contactRecord> GetCustomerContacts(object cust)
	{
		return cust switch
		{
			business cust1 => cust1.Contacts.AsRecords(),
			businessLink link => Customer(link)?.Contacts.AsRecords()  ?? [],
			businessRecord br => Customer(br)?.Contacts.AsRecords() ?? [],
			_ => []
		};
	}
	protected business? Customer(businessLink  link) => link == null ? null :
		Customers.FirstOrDefault(c => c?.Id == link.Id);
	protected business? Customer(businessRecord link) => link?.Id is null ? null :
		Locator.CacheItem<business>(link.Id);

	#endregion BidSource

	private void LoadCustomers()
	{
		// A new load starts only when none is running, so loads never overlap.
		if (_loadCustomersTask is null || _loadCustomersTask.IsCompleted)
		 _loadCustomersTask = Busy(LoadCustomersAsync);
	}

	/// <summary>
	/// Load the customers records and create customer documents.
	/// </summary>
	private async Task LoadCustomersAsync()
	{
		// The predicate accepts every `business`.
		Repository.AcceptGlobalAddedItems<business>( _ => true);
		var bs =  await _custService.LoadCustomersIntoCache();
		Repository.StoreItems<business>(bs);
	}
	private void LoadUsers()
	{
		Busy(LoadUsersAsync);
	}
	private async Task LoadUsersAsync()
	{
		await _userService.EnsureUsersLoaded();

		// The previous links set is disposed before it is replaced; the change is raised by hand
		// because `UserLinks` is computed.
		_userLinks?.Dispose();
		_userLinks = _userService.Links;
		RaisePropertyChanged(nameof(UserLinks));
	}
	#endregion CrudMethods


	#region BidFinding
	public virtual void ClearParameters()
	{
		Parameters.ClearParameters();
		// The old object is cleared first, then replaced with a fresh one from the subclass.
		Parameters = CreateInitialParameters();
	}

	public void FindBids()
	{
		// The search runs now, and the timestamp overload becomes the refresh action, which only
		// adds bids and removes none.
		Busy( FindBidsAsync );
		SetRefresh(FindBidsAsync);
	}

	private async Task FindBidsAsync()
	{
		var jbs = await _bidService.FindBids(Parameters);
		SetBids(jbs);
	}
	private async Task FindBidsAsync(DateTime stamp)
	{
		// A clone carries the timestamp, so the user's `Parameters` stay unchanged.
		var q = ObjectCopier.Clone(Parameters);
		q.Timestamp = stamp;
		var jbs = await _bidService.FindBids(q);
		AddBids(jbs);
	}
	#endregion BidFinding

	#region Pins

	public void LoadPins()
	{
		Busy(LoadPinsAsync);
	}
	public async Task LoadPinsAsync()
	{
		var pins = await _bidService.LoadBidPins();
		Repository.StoreItems(pins);
		// When there are no pins, pinned bids already in the list stay as they are.
		if (pins is not null && pins.Any())
		{
			// Load the pinned bids
			var ids = pins.Select(p => p.bidId);
			var jbs = await _bidService.LoadBids(ids);
			SetPinnedBids(jbs);
		}
	}

	protected void SetPinnedBids(IEnumerable<bid> bids)
	{
		var jbs = Repository.StoreItems(bids);

		// Only pinned entries are removed. Example: with 2 pinned and 10 found bids listed,
		// loading 3 pinned bids gives 3 + 10 = 13 entries.
		var ob = _bidSource.Items.Where(j => j.IsPinned).ToList();
		SafeClear(ob);
		SafeAdd(jbs);
		RefreshTotals();
	}
	#endregion Pins
	protected void SetBids(IEnumerable<bid> bids)
	{
		// Clear the old bids
		// Sort, and populate the new ones.
		var jbs = Repository.StoreItems(bids);
		bidPinEX.SetIsPinned(jbs, Locator);

		// The mirror of `SetPinnedBids`: found bids are replaced and pinned ones are kept.
		var ob = _bidSource.Items.Where(j => !j.IsPinned).ToList();
		SafeClear(ob);
		SafeAdd(jbs);
		RefreshTotals();
	}
	protected void AddBids(IEnumerable<bid> bids)
	{
		// Add the new bids
		var jbs = this.StoreItemsEtag(bids);
		bidPinEX.SetIsPinned(jbs, Locator);
		SafeAdd(jbs);
		RefreshTotals();
	}

	protected void SafeClear(IEnumerable<bidVM> bids)
	{
		foreach (var bid in bids)
		{
			_bidSource.SafeRemove(bid);
		}
	}
	protected void SafeAdd(IEnumerable<bid> bids)
	{
		foreach (var bid in bids)
		{
			InsertBid(bid);
		}
	}

	internal void InsertBid(bid bid)
	{
		// A null bid, or one for which no view model resolves, is skipped.
		if (bid == null) return;
		if (Locator.ResolveVM<bidVM>(bid) is { } v)
			_bidSource.SafeAdd(v);
	}
	#region Save
	// Save
	public override bool CanSave => IsEditAuthorized("Bids");
	public bool HideSave => NotEditAuthorized("Bids");

	// Low level save
	public override bool BeforeSave()
	{
		try
		{
			// A pending cell edit is committed so that it is part of the save. The method returns
			// true on every path, including after an error is reported.
			var grid = this.GetGrid("bidGrid");
			if (grid == null) return true;
			grid.CommitEdit();
			return true;
		}
		catch (Exception ex)
		{
			Locator.SendError(ex);
		}
		return true;
	}

	/// <summary>
	/// Bids whose estimator has a name but no user id get the user of that name; a save stores them.
	/// </summary>
	public void FixMissingEstimatorIds()
	{
		foreach (var b in Bids.Select(v => v.doc))
		{
			// Bids that already have an estimator id, or have no estimator name, are skipped.
			if (!string.IsNullOrWhiteSpace(b.estimator?.Id) || string.IsNullOrWhiteSpace(b.estimator?.DisplayName))
				continue;
			// Names are compared trimmed and case-insensitively, and the first match wins: " sales
			// desk" matches "Sales Desk".
			var user = UserLinks.FirstOrDefault(u =>
				string.Equals(u.DisplayName?.Trim(), b.estimator.DisplayName.Trim(), StringComparison.OrdinalIgnoreCase));
			if (user is not null)
				b.estimator = user;
		}
	}

	public void NewBid()
	{
		Busy(NewBidAsync);
	}

	public async Task NewBidAsync()
	{
		var bid = await _bidService.GetNewBid();
		// Both dates are set to now, rates are applied, and the bid is stored before it is
		// inserted and selected, which triggers `SelectedItemChanged`.
		bid.date = DateTime.Now;
		bid.Received = DateTime.Now;
		await bidEX.SetDefaultRates(bid, Locator);
		bid = Repository.StoreItem(bid);
		InsertBid(bid);
		SelectedItem = bid;
	}
	#region BidFolder

	public void MakeBidFolder()
	{
		var bid = SelectedBid;
		if (bid == null) return;

		// The folder is chosen by the current calendar year.
		var year = DateTime.Today;

		int x = year.Year;
		FolderSearchService foldS = new FolderSearchService();
		var locSettings = Locator.Current.LocalSettings();
		// Without a configured search location, nothing is created.
		if (locSettings.SearchFolderLocation is not { } h)
			// The destination folder is not specified.
			return;

		DirectoryInfo currentfolder = foldS.FindCurrentBidFolder(h, x);
		// A subfolder named after the bid number is created only when the year folder exists and
		// has no subfolder with exactly that name; `==` is case-sensitive.
		if (currentfolder is { Exists:true })
		{
			var fname = bid.number;
			if (currentfolder.GetDirectories().FirstOrDefault(dr => dr.Name == fname) is null)
				currentfolder.CreateSubdirectory(fname);
		}
	}
	#endregion BidFolder
	public void OpenFolder()
	{
		if (SelectedBid is {} dr)
			OpenFolder(dr);
	}
	public void OpenFolder(IBid bid)
	{
		var task = bidExtensions.OpenFolderAsync(bid, Locator).ShowIfNotOpened(Locator);
		Busy(task);
	}
	#region Customers

	public void OpenMap()
	{
		if (SelectedBid is {} dr)
			_mapService.OpenMap(dr.address);
	}
	public async Task OpenMapDistance()
	{
		if (SelectedBid is {} dr)
		{
			// The company's address is cloned and used as the start point.
			var loc  = await Company();
			_mapService.OpenMapDistance(loc.CloneAddress(), dr.address);
		}
	}
	public void OpenMapCityHall()
	{
		if (SelectedBid is {} dr)
			_mapService.OpenMapCityHall(dr.address);
	}
	public void OpenBid()
	{
		if (SelectedBid is {} dr)
			OpenBid(dr);
	}
	public void OpenBid(IBid bid)
	{
		var task = bidExtensions.OpenBidAsync(bid, _caller, Locator);
		Busy(task);
	}

	public void AddCustomer()
	{
		var bid = SelectedBid;
		if(bid is null) return;
		// The new customer gets an id now, but is stored and linked to the bid only if the dialog
		// ends with OK. Cancel discards it.
		business prospect = new();
		prospect.SetNewId();

		CustomerEditorViewModel vm = Locator.Current.Resolve<CustomerEditorViewModel>();
		var editor = new ContactCommunicationEditor();
		editor.SearchVisible = false;
		editor.DataContext = vm;
		vm.Prospect = prospect;
		DialogViewModel.ShowViewOkCancel(editor, Locator,
			() =>
			{
				var cust = Repository.StoreNew<business>(prospect);
				bid.customer = cust;
			}
			);
	}
	public void EditCustomer()
	{
		var bid = SelectedBid;
		if (bid is null) return;
		var customer = bid.Customer(Locator);
		if (customer is null)
			return;

		CustomerEditorViewModel vm = Locator.Current.Resolve<CustomerEditorViewModel>();
		var editor = new ContactCommunicationEditor();
		editor.SearchVisible = false;
		editor.DataContext = vm;
		vm.Prospect = customer;

		// The editor works on the customer object itself, and OK then reassigns it to the bid.
		DialogViewModel.ShowViewOk(editor, Locator,
			() =>
				{
					var cust = vm.Prospect;
					if(cust is null) return;
					bid.customer = cust;
				}
			);
	}
	public void UpdateCustomer()
	{
		var bid = SelectedBid;
		if (bid is null) return;
		bid.UpdateCustomer(Locator);
	}
	#endregion Customers

	#region Delete

	public void DeleteBid()
	{
		var bid = SelectedBidVM;
		if (bid == null) return;
		// Deletion runs only after the user confirms.
		if(Shell.DialogService.Ask("Are you sure you want to delete this Bid and it's Parts?"))
			this.Busy(DeleteBidAsync, bid);
	}
	#endregion Delete

	#region JobActions

	public void CreateJob()
	{
		Busy(MakeJobAsync);
	}
	private async Task MakeJobAsync()
	{
		// Without job-create authorization the method returns before any job is made.
		if (!User().IsCreateAuthorized("Jobs")) return;

		var bid = SelectedBidVM;
		if (bid == null) return;

		var job = await _jobService.GetNewJob();
		if (job is null) return;

		BidJobLink.FillNewJob(job, bid);

		// The job is saved before the bid-save check, so it exists even when the bid is not
		// updated.
		await _jobService.SaveDocument(job);

		// Users who may not save bids get the job opened while the bid stays unchanged.
		if (!BidSaveAuthorization.MaySave(User()))
		{
			// Database access by this function is forbidden
			var info = OpenJobInfoAsync(job);
			await Busy(info);
			return;
		}
		// Update the bid
		bid.Status = BidStatus.AWARDED;
		BidJobLink.LinkBidToJob(bid, job.Id, job.number, false);
		await _bidService.SaveDocument(bid.doc);

		// Show the new job. 
		var jt = OpenJobInfoAsync(job);
		await Busy(jt);
		// `jt` has already finished inside `Busy`, so this await just yields its result.
		var information = await jt;

		if (information is null)  return;
		information.NewJobExtra(bid);
		await information.Save();
		await _bidService.SaveDocument(bid.doc);
	}
	public void OpenJobInfo(job job)
	{
		Busy(OpenJobInfoAsync, job);
	}
	public async Task<DorriRio.Jobs.JobInfoViewModel?> OpenJobInfoAsync(job job)
	{
		if (job is null) return default;
		return await OpenJobInfoAsync(job.Id);
	}

	public async Task<JobInfoViewModel?> OpenJobInfoAsync(string? jobId)
	{
		if (jobId is null) return null;

		// Be sure the job info view is cached.
		var vm = Locator.GetInstance<JobInfoViewModel>(jobId);
		// Populate it
		await vm.Load();
		await vm.LoadJob(jobId);
		// Make it the shown screen
		OpenTabMessage mm = new (vm);
		_caller.Send(mm);
		return vm;
	}

	#endregion JobActions

	private async Task DeleteBidAsync(bidVM bid)
	{
		try
		{
			// The bid leaves the repository and the list only when the service reports success.
			// Exceptions are reported, not rethrown.
			if (await _bidService.DeleteBid(bid.doc))
			{
				Repository.Remove(bid);
				TryRemoveBid(bid);
			}
		}
		catch (Exception ex)
		{
			Locator.SendError(ex);
		}
	}

	private void TryRemoveBid(bidVM bid)
	{
		try
		{
			// Any exception from `Remove` is swallowed.
			_bidSource.Remove(bid);
		}
		catch
		{
		}
	}

	#endregion CrudMethods

	#region SaveAs

	public void SaveAs()
	{
		var bid = SelectedBid;
		if (bid is null)
			return;
		var id = bid.Id;
		// A form is fetched by bid id, loads that bid, then runs its own save-as.
		var form = Locator.GetInstance<BidsViewModel>(bid.Id);
		Busy(async () =>
		{
			await form.LoadBidOnly(id);
			form.SaveAs();
		});
	}
	#endregion SaveAs
	protected override void SelectedItemChanged()
	{
		// `Customers` is raised again so bindings reread it for the new selection.
		RaisePropertyChanged(nameof(Customers));
		OnSelectedBidChanged();
		NotifyCommandsCanExecuteChanged();
		// WPF commands that rely on `CommandManager` are asked to requery their guards as well.
		CommandManager.InvalidateRequerySuggested();
	}
	protected override void BusyChanged()
	{
		base.BusyChanged();
		NotifyCommandsCanExecuteChanged();
	}
	protected override void IsBusyChanged()
	{
		base.IsBusyChanged();
		NotifyCommandsCanExecuteChanged();
	}
	protected virtual void OnSelectedBidChanged() {}

	/// <summary>
	/// Called after every list change in this class and from the source-list subscriptions.
	/// </summary>
	public void RefreshTotals()
	{
		RaisePropertyChanged(nameof(BidsSumTotal));
		RaisePropertyChanged(nameof(BidsCount));
	}
	#region Fields

	private DocumentSet<bidVM>? _bids;
	private SortProcessor<bidVM>? _bidSorter;
	private DocumentSet<business>? _customers;
	private DocumentSet<UserLink>? _userLinks;
	private Task? _loadCustomersTask;
	private BidQueryParameters? _parameters;
	private GroupSync? _updates;
	private ReportPrint? _bidAnalizeprinter;

	protected readonly BusinessFunctionService _custService;
	protected readonly BidFunctionService _bidService;
	protected readonly JobFunctionService _jobService;
	protected readonly MapService _mapService;
	protected readonly IUserLinkService _userService;

	#endregion Fields
}
