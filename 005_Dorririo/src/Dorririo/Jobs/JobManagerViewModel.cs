/*
 * Backs a job manager screen. It searches for jobs through the job function service using the
 * query Parameters, wraps each returned job in a jobVM kept in a DynamicData source list, and
 * exposes that list, sorted, as Jobs. Billing totals are computed from Jobs on each read and
 * re-raised after inserts and on list and ContractAmount changes. Commands act on SelectedItem,
 * and their can-execute state is requeried whenever the selection or the busy state changes. The
 * constructor builds the job pipeline first and then runs Initialize, which starts the customer
 * load, then loads user links and finally pinned jobs.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.Input;
using Cards.Documents;
using Cards.Micro;
using DorriRio.Material;
using DynamicData;
using DynamicData.Binding;
using Calteto.Repository;
using Calteto.Tools;
using System.Collections.Specialized;
using System.Linq.Expressions;
using Cards.Documents.Tools;
using Cards.Reports;
using DorriRio.Shell;
using Cards.Services;
using DorriRio.Bids;
using Calteto.UI.Tools;
using DorriRio.Tools;
using DorriRio.Services;
using System.Windows.Input;
using Cards.Services.Files;
using DevExpress.Spreadsheet;
using Cards.Graph;

namespace DorriRio.Jobs
{
  [View(typeof(JobManagerWpfView))]
    public class JobManagerViewModel : CardsSyncViewModelBase
  {
    private JobFunctionService _funcService;
    private BusinessFunctionService _custService;
    private BidFunctionService _bidService;
    private MapService _mapService;
    private IUserLinkService _userLinks;
    /// <summary>
    /// Holds every jobVM behind Jobs; inserts go through InsertJob and removals through
    /// TryRemoveJob, and SetupJobs turns its change stream into the sorted Jobs set.
    /// </summary>
    private SourceList<jobVM> _jobSource;
    /// <summary>
    /// Set by LoadCustomers; LoadPinnedJobs awaits it so pinned jobs are read only after the
    /// customer load has finished.
    /// </summary>
    Task _loadCustomersTask;
    /// <summary>
    /// Marks a column position in ImportProperties that ImportText skips.
    /// </summary>
    private const string _none = "NONE";

    ReadOnlyObservableCollection<business> _customers;
    ReadOnlyObservableCollection<businessLink> _businessLinks;

    #region Commands

    private IRelayCommand _findJobsCommand;
    private IRelayCommand _clearParametersCommand;
    private IRelayCommand _newJobCommand;
    private IAsyncRelayCommand _saveCommand;
    private IRelayCommand _createBidCommand;
    private IRelayCommand _createTeamCommand;
    private IAsyncRelayCommand _deleteJobCommand;
    private IRelayCommand _openJobInfoCommand;
    private IRelayCommand _openJobTakeoffCommand;
    private IRelayCommand _addCustomerCommand;
    private IRelayCommand _editCustomerCommand;
    private IRelayCommand _copyJobInfoToClipboardCommand;
    private IRelayCommand _editJobTypesCommand;
    private IRelayCommand _fillAmountBilledCommand;
    private IRelayCommand _setTaxInfoCommand;
    private IRelayCommand _copyJobIdCommand;
    private IRelayCommand _openFolderCommand;
    private IRelayCommand _openMapCommand;
    private IAsyncRelayCommand _openMapDistanceCommand;
    private IRelayCommand _openMapCityHallCommand;

    /// <summary>
    /// Each command is built on first access and then kept in its field, so later notifications
    /// reach the same instance the view bound to.
    /// </summary>
    public IRelayCommand FindJobsCommand => _findJobsCommand ??= new RelayCommand(FindJobs);
    public IRelayCommand ClearParametersCommand => _clearParametersCommand ??= new RelayCommand(ClearParameters);
    public IRelayCommand NewJobCommand => _newJobCommand ??= new RelayCommand(NewJob, () => CanNewJob);
    public IAsyncRelayCommand SaveCommand => _saveCommand ??= new AsyncRelayCommand(Save, () => CanSave);
    public IRelayCommand CreateBidCommand => _createBidCommand ??= new RelayCommand(CreateBid, () => this.SelectedItem != null);
    public IRelayCommand CreateTeamCommand => _createTeamCommand ??= new RelayCommand(CreateTeam, ()=> this.SelectedItem != null);
    public IAsyncRelayCommand DeleteJobCommand => _deleteJobCommand ??= new AsyncRelayCommand(DeleteJob, () => CanDeleteJob);

    public IRelayCommand OpenJobInfoCommand => _openJobInfoCommand ??= new RelayCommand(OpenJobInfo, () => this.SelectedItem != null);
    public IRelayCommand OpenJobTakeoffCommand => _openJobTakeoffCommand ??= new RelayCommand(OpenJobTakeoff, () => this.SelectedItem != null);
    /// <summary>
    /// Adding a customer needs both create rights on Jobs and a selected item, although AddCustomer
    /// does not change the selected job.
    /// </summary>
    public IRelayCommand AddCustomerCommand => _addCustomerCommand ??= new RelayCommand(AddCustomer, () => CanCreate && this.SelectedItem != null);
    public IRelayCommand EditCustomerCommand => _editCustomerCommand ??= new RelayCommand(EditCustomer, () => this.SelectedItem != null);
    public IRelayCommand CopyJobInfoToClipboardCommand => _copyJobInfoToClipboardCommand ??= new RelayCommand(CopyJobInfoToClipboard, () => this.SelectedItem != null);
    public IRelayCommand EditJobTypesCommand => _editJobTypesCommand ??= new RelayCommand(EditJobTypes);
    public IRelayCommand FillAmountBilledCommand => _fillAmountBilledCommand ??= new RelayCommand(FillAmountBilled);
    public IRelayCommand SetTaxInfoCommand => _setTaxInfoCommand ??= new RelayCommand(SetTaxInfo, () => this.SelectedItem != null);
    public IRelayCommand CopyJobIdCommand => _copyJobIdCommand ??= new RelayCommand(CopyJobId, () => this.SelectedItem != null);
    public IRelayCommand OpenFolderCommand => _openFolderCommand ??= new RelayCommand(OpenFolder, () => this.SelectedItem != null);
    /// <summary>
    /// The three map commands need the selection to implement IHaveAddress; a non-null selection
    /// alone is not enough.
    /// </summary>
    public IRelayCommand OpenMapCommand => _openMapCommand ??= new RelayCommand(OpenMap, () => this.SelectedItem is IHaveAddress);
    public IAsyncRelayCommand OpenMapDistanceCommand => _openMapDistanceCommand ??= new AsyncRelayCommand(OpenMapDistance, () => this.SelectedItem is IHaveAddress);
    public IRelayCommand OpenMapCityHallCommand => _openMapCityHallCommand ??= new RelayCommand(OpenMapCityHall, () => this.SelectedItem is IHaveAddress);

    /// <summary>
    /// Requeries every command that has a can-execute predicate; FindJobs, ClearParameters,
    /// EditJobTypes and FillAmountBilled have none and are left out.
    /// </summary>
    private void NotifyCommandsCanExecuteChanged()
    {
      NewJobCommand.NotifyCanExecuteChanged();
      SaveCommand.NotifyCanExecuteChanged();
      CreateBidCommand.NotifyCanExecuteChanged();
      CreateTeamCommand.NotifyCanExecuteChanged();
      DeleteJobCommand.NotifyCanExecuteChanged();
      OpenJobInfoCommand.NotifyCanExecuteChanged();
      OpenJobTakeoffCommand.NotifyCanExecuteChanged();
      AddCustomerCommand.NotifyCanExecuteChanged();
      EditCustomerCommand.NotifyCanExecuteChanged();
      CopyJobInfoToClipboardCommand.NotifyCanExecuteChanged();
      SetTaxInfoCommand.NotifyCanExecuteChanged();
      CopyJobIdCommand.NotifyCanExecuteChanged();
      OpenFolderCommand.NotifyCanExecuteChanged();
      OpenMapCommand.NotifyCanExecuteChanged();
      OpenMapDistanceCommand.NotifyCanExecuteChanged();
      OpenMapCityHallCommand.NotifyCanExecuteChanged();
    }

    #endregion Commands

    private JobQueryParameters _parameters = new JobQueryParameters();

    /// <summary>
    /// _primarySort is assigned and SetupJobs runs before Initialize is started through Busy, so
    /// the job pipeline exists before any loaded job is inserted.
    /// </summary>
    public JobManagerViewModel(JobFunctionService service, BusinessFunctionService customers, TMessenger msgr, MapService mapService, BidFunctionService bids, IUserLinkService userLinks, ILocator loc)
      : base(loc)
    {
      this._userLinks = userLinks;
      this._caller = msgr;
      this._mapService = mapService;
      this._funcService = service;
      this._custService = customers;
      this._bidService = bids;
      this._jobSource = new SourceList<jobVM>();
      // Puts pinned jobs first, then orders by OnHold ascending within each pinned group.
      this._primarySort = NaturalSortExpressionComparer<jobVM>.Descending(j => j.IsPinned).ThenByAscending(j => j.OnHold);
      SetupJobs();
      Busy(Initialize);
    }

    private void SetupJobs()
    {
      // ObserveOnDispatcher moves the list changes to the UI thread, so both subscriptions and the
      // sorter see them there.
      var viewModelChanges = _jobSource.Connect().DistinctValues(j => j).ObserveOnDispatcher();
      // A change to any listed job's ContractAmount recomputes the totals; the next subscription
      // does the same on the count of the changes.
      viewModelChanges.WhenPropertyChanged(b => b.ContractAmount).Subscribe(b => RefreshTotals());
      viewModelChanges.Count().Subscribe(b => RefreshTotals());
      // The sorter starts with IsPinned descending; Sort passes header clicks to it, and its
      // sorted output becomes Jobs.
      jobSorter = new SortProcessor<jobVM>(viewModelChanges, ErrorService);
      jobSorter.InitialSort = (b) => b.IsPinned;
      jobSorter.InitialSortDirection = DynamicData.Binding.SortDirection.Descending;
      jobSorter.InitialSortProperties = new[] { nameof(jobVM.IsPinned) };
      
      // Assigning Jobs disposes whatever set it held before.
      this.Jobs = jobSorter.ApplySort().DocumentSet();
    }

    public IEnumerable<businessRecord> GetCustomers()
    {
      return _customers.Select(c => (businessRecord)c);
    }

    /// <summary>
    /// Looks the customer up in the Locator cache by Id, unlike the businessLink overload below,
    /// which searches the loaded Customers.
    /// </summary>
    private business Customer(businessRecord link)
    {
      return Locator.CacheItem<business>(link.Id);
    }

    public void ExportToExcel(IEnumerable<job> jobs)
    {
    }

    /// <summary>
    /// Accepts the customer shapes the view may pass. A business is cast to prospect to reach its
    /// Contacts, while a link or record is first resolved to a business and gives an empty list
    /// when none is found. Any other value, null included, matches no case and gives an empty list.
    /// </summary>
    public IEnumerable<contactRecord> GetCustomerContacts(Object cust)
    {
      switch (cust)
      {
        case business b:
          return ((prospect)b).Contacts.AsRecords();
        case businessLink bl:
          return Customer(bl)?.Contacts.AsRecords() ?? [];
        case businessRecord br:
          return Customer(br)?.Contacts.AsRecords() ?? [];
        default:
          return [];
      }
    }
    private IEnumerable<contactLink> Links(IEnumerable<contact> contacts)
    {
      // A null contact sequence gives an empty sequence instead of null.
      return contacts?.Select(c => new contactLink(c)) ?? Enumerable.Empty<contactLink>();
    }

    private business Customer(businessLink link)
    {
      return Customers.FirstOrDefault(c => c.Id == link.Id);
    }

    public NaturalSortExpressionComparer<jobVM> PrimaryJobSort => _primarySort;

    public void Sort(SortButton button, bool shift)
    {
      jobSorter.Sort(button, shift, ErrorService);
    }

    private async Task Initialize()
    {
      // LoadCustomers only starts the load and keeps its task, so SetupCustomers runs at once; the
      // wait happens inside LoadPinnedJobs.
      LoadCustomers();
      SetupCustomers();
      await  LoadUserLinks();
      await LoadPinnedJobs();
    }

    private async Task LoadUserLinks()
    {
      await _userLinks.EnsureUsersLoaded();
      // Raised after the users are ensured so bindings re-read Links.
      this.RaisePropertyChanged(nameof(UserLinks));
    }

    public DocumentSet<UserLink> UserLinks => _userLinks.Links;

    private async Task LoadPinnedJobs()
    {
      await _loadCustomersTask; // Ensure customers are loaded first so we can load the pinned jobs.
      var pins = await _funcService.LoadJobPins();
      // Pins are stored in the repository even when the list is empty; jobs are loaded only when
      // at least one pin exists.
      Repository.StoreItems(pins);
      if(pins.Any())
      {
        // Several pins may name the same job, so duplicate ids are removed and each job is
        // requested once.
        var ids = pins.Select(p => p.jobId).Distinct();
        var pinnedJobs = await _funcService.LoadJobs(ids);
        SetPinnedJobs(pinnedJobs);
      }
    }

    private void LoadCustomers()
    {
      // A new load starts only if none has begun or the last one has completed; a call during a
      // running load keeps the running task.
      if(_loadCustomersTask == null || _loadCustomersTask.IsCompleted)
      {
        _loadCustomersTask = Busy(LoadCustomersAsync);
      }
    }

    private async Task LoadCustomersAsync()
    {
      await _custService.LoadAllIntoCache();
    }


    public void CopyJobInfoToClipboard()
    {
      if (SelectedItem is IJob j)
      {
        ClipboardEX.CopyJobInfoToClipboard(j);
      }
    }

    public void OpenBid(IJobExtra ex)
    {
      // A null extra is ignored; otherwise the bid is opened without awaiting the returned task.
      if (ex != null)  ex.OpenBidAsync(_caller, Locator);
    }

    public void OpenFolder()
    {
      if (SelectedItem is IJob j)
      {
        Busy(OpenFolderAsync, j);
      }
    }

    /// <summary>
    /// Unlike the parameterless overload, this takes the job directly; a null job is dropped inside
    /// OpenFolderAsync.
    /// </summary>
    public void OpenFolder(IJob j)
    {
      Busy(OpenFolderAsync, j);
    }

    public async Task OpenFolderAsync(IJob j)
    {
      if (j != null)
      {
        await j.OpenFolderAsync(Locator).ShowIfNotOpened(Locator);
      }
    }

    /// <summary>
    /// Saving needs edit rights on Jobs and an idle view model, so the command is disabled while
    /// any Busy work runs.
    /// </summary>
    public override bool CanSave => IsEditAuthorized("Jobs") && !IsBusy;
    public bool HideSave => NotEditAuthorized("Jobs");
    public bool CanCreate => IsCreateAuthorized("Jobs");

    /// <summary>
    /// Adds no check before saving and always lets the save continue.
    /// </summary>
    public override bool BeforeSave()
    {
      return true;
    }

    public void OpenMap()
    {
      if (SelectedItem is IHaveAddress h)
      {
        _mapService.OpenMap(h.address);
      }
    }

    public async Task OpenMapDistance()
    {
      if (SelectedItem is IHaveAddress h)
      {
        // The company is loaded first, and a clone of its address is the start point while the
        // job's address is the end point.
        var company = await Company();
        _mapService.OpenMapDistance(company.CloneAddress(), h.address);
      }
    }

    public void OpenMapCityHall()
    {
      if (SelectedItem is IHaveAddress h)
      {
        _mapService.OpenMapCityHall(h.address);
      }
    }

    /// <summary>
    /// The totals are computed from Jobs on every read, so raising their names is what makes the
    /// view re-read them; AddJobs, SetPinnedJobs, the searches and the SetupJobs subscriptions all
    /// call this.
    /// </summary>
    internal void RefreshTotals()
    {
      this.RaisePropertyChanged(nameof(JobsSumTotal));
      this.RaisePropertyChanged(nameof(UnderBillableAmountTotal));
      this.RaisePropertyChanged(nameof(OverBillableAmountTotal));
      this.RaisePropertyChanged(nameof(JobsUnbilledTotal));
      this.RaisePropertyChanged(nameof(JobsCount));
      this.RaisePropertyChanged(nameof(BillableAmountTotal));
    }

    public decimal JobsUnbilledTotal => Jobs.Sum(b => b.UnbilledAmount);
    public decimal BillableAmountTotal => Jobs.Sum(b => b.BillableAmount);
    public decimal JobsSumTotal => Jobs.Sum(b => b.ContractAmount);
    /// <summary>
    /// Splits BillableAmount by sign, counting zero as under-billed. With amounts 100, -30 and 0
    /// this gives 100, OverBillableAmountTotal gives -30 and BillableAmountTotal gives 70.
    /// </summary>
    public decimal UnderBillableAmountTotal => Jobs.Where(j => j.BillableAmount >= 0).Sum(b => b.BillableAmount);
    public decimal OverBillableAmountTotal => Jobs.Where(j => j.BillableAmount < 0).Sum(b => b.BillableAmount);
    /// <summary>
    /// Counts by enumerating Jobs and returns the count as a decimal.
    /// </summary>
    public decimal JobsCount => Jobs.Count();

    public void SaveGridLayout()
    {
    }

    public async Task LoadBillingDetailsAsync(IJob j)
    {
      // Each billing returned for the job's Id is stored as its own document in the repository.
      var billings = await _funcService.LoadJobBilling(j.Id);
      foreach (var b in billings)
      {
        Repository.StoreDocument(b);
      }
    }

    public void AddBilling(job j)
    {
      // Returns without a message when the user lacks create rights on Jobs.
      if(!CanCreate) return;
      var b = new jobBilling();
      b.SetNewId();
      // The billing date keeps only today's date, with no time part.
      b.DateBilled = DateTime.Now.Date;
      b.jobId = j.Id;
      Repository.StoreNew(b);
    }

    public void DeleteBillings(IEnumerable<jobBilling>billings)
    {
      // The input is copied to a list before the prompt, so the loop walks a fixed copy even if
      // deleting changes the source collection.
      var bl = billings.ToList();
      if (DialogService.Ask("Are you sure you want to delete these Billings?"))
      {
        foreach (var b in bl)
        {
          b.Delete(Locator);
        }
      }
    }

    public void AddExtra(job j)
    {
      if (!CanCreate) return;
      var e = new jobExtra();
      e.SetNewId();
      // Like AddBilling, the extra gets a new id, today's date with no time, and the job's Id
      // before it is stored as new.
      e.DateCreated = DateTime.Now.Date;
      e.jobId = j.Id;
      Repository.StoreNew(e);
    }

    public void DeleteExtras(IEnumerable<jobExtra> extras)
    {
      // Copied before the prompt for the same reason as in DeleteBillings.
      var toDelete = extras.ToList();
      if (DialogService.Ask("Are you sure you want to delete these Extras?"))
      {
        foreach (var extra in toDelete)
        {
          extra.Delete(Locator);
        }
      }
    }


    public void LoadBillingDetails(IJob j)
    {
      Busy(LoadBillingDetailsAsync, j);
    }

    public void SetTaxInfo()
    {
      Busy(SetTaxInfoAsync);
    }

    private async Task SetTaxInfoAsync()
    {
      // Acts only on an IJob selection that has an address; otherwise nothing is looked up.
      if (SelectedItem is not IJob j) return;
      if (j.address != null)
      {
        var taxService = Locator.Current.Resolve<IOnlineTaxRateService>();
        var info = await taxService.TaxRates(j.address);
        // A null result leaves the job untouched; a null county or city becomes an empty string,
        // and taxRateDate records today's date.
        if (info != null)
        {
          j.County = info.County ?? string.Empty;
          j.LicenseCity = info.City ?? string.Empty;
          j.taxRate = info.Rate;
          j.taxRateDate = DateTime.Now.Date;
        }
      }
    }

    public override bool ReleasesCacheOnClose => true;
    public override bool DropsRepositoryOnClose => true;

    /// <summary>
    /// Filters updates arriving from the shared cache. A job is stored only if it passes the
    /// current Parameters. An extra or billing is stored only if its jobId matches a listed job. A
    /// business is always stored.
    /// </summary>
    protected override void CacheSync(object obj)
    {
      switch (obj)
      {
        case job j:
          if(Parameters.Passes(j))
          {
            Repository.StoreItem(j);
          }
          break;
        case jobExtra ex:
          if(Jobs.Any(j=> j.Id == ex.jobId))
          {
            Repository.StoreItem(ex);
          }
          break;
        case jobBilling jb:
          if(Jobs.Any(j=>j.Id == jb.jobId))
          {
            Repository.StoreItem(jb);
          }
          break;
        case business c:
          Repository.StoreItem(c);
          break;
      }
    }

    /// <summary>
    /// Parses tab-separated text, one job per line with CRLF, CR or LF breaks, and maps columns by
    /// position to the names from ImportProperties. Every line yields a job. A line whose field
    /// count differs from the name count keeps only the defaults: a new id, COMPLETED status and an
    /// address with state CA. Being an iterator, each enumeration builds new jobs with new ids.
    /// </summary>
    private IEnumerable<job> ImportText(string tabData)
    {
      string[] aLines = System.Text.RegularExpressions.Regex.Split(tabData, "\r\n|\r|\n");
      foreach(var l in aLines)
      {
        job j = new job();
        j.SetNewId();
        j.Status = JobStatus.COMPLETED;
        j.address = new address();
        j.address.state = "CA";
        var properties = l.Split('\t');
        var jobProps = ImportProperties();
        if (properties.Length == jobProps.Count())
        {
          // Pairs names and fields by position. With fifteen names and fifteen fields, field 1
          // goes to number, field 4 to ContractNo, and so on.
          var ps = jobProps.Zip(properties, (s, t) => (Name: s, Value: t));
          foreach (var n in ps)
          {
            if (n.Name != _none)
            {
              object oValue = null;
              switch (n.Name)
              {
                // These three columns fill the nested address; every other name is set on the job
                // by property name.
                case "address1":
                  j.address.address1 = n.Value;
                  break;
                case "city":
                  j.address.city = n.Value;
                  break;
                case "zip":
                  j.address.zip = n.Value;
                  break;
                default:
                  // Parsing follows the property type: bad text gives new DateTime() for DateTime,
                  // null for DateTime?, 0 for double and null for double?. Other types get the raw
                  // text. For example, "n/a" under ContractAmount becomes 0 if that property is a
                  // double.
                  if (j.Property(n.Name).PropertyType == typeof(DateTime))
                  {
                    if (DateTime.TryParse(n.Value, out var dDate)) oValue = dDate;
                    else oValue = new DateTime();
                  }
                  else if (j.Property(n.Name).PropertyType == typeof(DateTime?))
                  {
                    if (DateTime.TryParse(n.Value, out var dDate)) oValue = dDate;
                    else oValue = null;
                  }
                  else if (j.Property(n.Name).PropertyType == typeof(double))
                  {
                    if (Double.TryParse(n.Value, out var dAmt)) oValue = dAmt;
                    else oValue = 0d;
                  }
                  else if (j.Property(n.Name).PropertyType == typeof(double?))
                  {
                    if (Double.TryParse(n.Value, out var dAmt)) oValue = dAmt;
                    else oValue = null;
                  }
                  else
                  {
                    oValue = n.Value;
                  }
                  j.SetProperty(n.Name, oValue);
                  break;
              }

            }
          }
        }
        yield return j;
      }
    }

    /// <summary>
    /// Lists fifteen column names in file order. Columns 2, 3 and 14, counted from one, are _none
    /// and are skipped.
    /// </summary>
    private IEnumerable<string> ImportProperties()
    {
      var ej = new job();
      return new List<string>() { "number", _none, _none, "ContractNo", "name", "address1", "city", "jobType", "LicenseCity", "County","ContractAmount", "date", "DateBilledComlete", _none, "TotalAmountBilled"};
    }

    public void CreateBid()
    {
      Busy(MakeBidAsync);
    }

    private async Task MakeBidAsync()
    {
      // Needs both create rights on Bids and BidSaveAuthorization for the current user, and
      // returns silently if either fails.
      if (!IsCreateAuthorized("Bids")||!BidSaveAuthorization.MaySave(User())) return;
      if (this.SelectedItem is IJob j)
      {
        var bid = await _bidService.GetNewBid();
        if (bid != null)
        {
          bid.name = j.name;
          // Customer and contact are copied only when set, so the new bid keeps its own values
          // otherwise.
          if (j.customer != null) bid.customer = j.customer;
          if (j.Contact != null) bid.Contact = j.Contact;
          bid.extraforjobId = j.Id;
          j.address.CopyTo(bid);
          bid.Status =  BidStatus.PENDING;
          bid.date = DateTime.Now;
          // The bid is tied to the job by extraforjobId above and by this link with the job's Id
          // and number. It is saved before it is opened.
          BidJobLink.LinkBidToJob(bid, j.Id, j.number);
          await _bidService.SaveDocument(bid);
          await Busy(bid.OpenBidAsync(_caller, Locator));
        }
      }
    }

    public override string DisplayName => $"Job Manager";

    public void FindJobs()
    {
      // Runs the search now and registers FindAsync with SetRefresh for later refreshes.
      Busy(FindAsync);
      SetRefresh(FindAsync);
    }

    public void CreateTeam()
    {
      Busy(CreateTeamAsync);
    }

    public async Task CreateTeamAsync()
    {
      if (this.SelectedItem is not IJob j) return;
      // Returns at once if no job is selected or the job already has a channel.
      if (TeamsChannelLogic.JobAlreadyHasChannel(j)) return;
      var result = await TeamsChannelWorkflow.PromptAndCreateAsync(j, Locator);
      if (result.Cancelled) return;
      if (result.Succeeded)
      {
        // On success, a warning from the workflow replaces the default created message. A failure
        // shows the workflow's error or a not-created fallback, flagged as an error. Both messages
        // last 30 seconds.
        _caller.Send(new StatusUpdateMessage() { Description = result.Warning ?? $"Team {j.number} Created", Duration = new TimeSpan(0, 0, 30) });
      }
      else
      {
        _caller.Send(new StatusUpdateMessage() { Description = $"ERROR: {result.Error ?? $"Team {j.number} Not Created"}", Duration = new TimeSpan(0, 0, 30), Error = true });
      }
    }

    /// <summary>
    /// Creating a job needs create rights on Jobs and an idle view model; HideNewJob hides the
    /// button for users without those rights.
    /// </summary>
    public bool CanNewJob => IsCreateAuthorized("Jobs") && !this.IsBusy;
    public bool HideNewJob => NotCreateAuthorized("Jobs");
    public void NewJob()
    {
      Busy(NewJobAsync);
    }

    public async Task NewJobAsync()
    {
      if(!CanCreate) return;
      var job = await _funcService.GetNewJob();
      // Both dates take the full current time, unlike billings and extras, which keep only the
      // date.
      job.date = DateTime.Now;
      job.Received = DateTime.Now;
      // The instance returned by StoreItem is the one wrapped and listed, and its listed view
      // model is selected.
      var stored = Repository.StoreItem(job);
      InsertJob(stored);
      this.SelectedItem = _jobSource.Items.FirstOrDefault(b => b.Id == stored.Id);
    }

    public void FillAmountBilled()
    {
      // Only jobs whose DateBilledComlete is neither null nor the default DateTime are changed.
      // The list is taken before writing. For example, a job billed complete with ContractAmount
      // 12,500 gets TotalAmountBilled 12,500.
      foreach (var j in Jobs.Where(j => j.DateBilledComlete != null &&j.DateBilledComlete != new DateTime()).ToList())
      {
        j.TotalAmountBilled = j.ContractAmount;
      }
    }

    public void ClearParameters()
    {
      Parameters.ClearParameters();
    }

    // The Load menu: a search from cleared parameters with one preset set.
    public void LoadActiveJobs() => LoadPreset(p => p.Active = true);
    public void LoadActiveJobsThisYear() => LoadPreset(p => p.ActiveYear = DateTime.Now.Year);
    /// <summary>
    /// Last year is the current calendar year minus one.
    /// </summary>
    public void LoadActiveJobsLastYear() => LoadPreset(p => p.ActiveYear = DateTime.Now.Year - 1);
    public void LoadUnBilled() => LoadPreset(p => p.UnBilled = true);
    public void LoadFlagged() => LoadPreset(p => p.Flagged = true);

    /// <summary>
    /// Clears every parameter before applying the preset, so earlier filters never combine with it.
    /// </summary>
    private void LoadPreset(Action<JobQueryParameters> preset)
    {
      Parameters.ClearParameters();
      preset(Parameters);
      FindJobs();
    }

    /// <summary>
    /// Replaces the whole list with the results. Server busy notices from the guard are sent
    /// through the messenger. When the Pinned parameter is set, pinned jobs are loaded again
    /// afterwards and added to the list.
    /// </summary>
    private Task FindAsync()
    {
      return ServerBusyNotice.Guard(async () =>
       {
         var jobs = await _funcService.FindJobs(Parameters);
         SetJobs(jobs);
         RefreshTotals();
         if(Parameters.Pinned)
         {
           await LoadPinnedJobs();
         }

       }, message => _caller.Send(message));
    }

    private Task FindAsync(DateTime stamp)
    {
      return ServerBusyNotice.Guard(async () =>
      {
        // Works on a copy so setting Timestamp never changes the Parameters bound to the view. The
        // results are added to the current list instead of replacing it.
        var p = ObjectCopier.Clone(Parameters);
        p.Timestamp = stamp;
        var jobs = await _funcService.FindJobs(p);
        AddJobs(jobs);
        RefreshTotals();
        if (Parameters.Pinned)
        {
          await LoadPinnedJobs();
        }
      }, message => _caller.Send(message));
    }

    public JobQueryParameters Parameters
    {
      get => _parameters;
      // Set raises the change notification when the whole parameter object is replaced.
      set => Set(ref _parameters, value);
    }

    public void OpenJobTakeoff()
    {
      if (SelectedItem is IJob j)
      {
        Busy(OpenJobTakeoffAsync, j);
      }
    }
    /// <summary>
    /// The same as the parameterless overload, but for a job passed in directly.
    /// </summary>
    public void OpenJobTakeoff(job j)
    {
      if (j is IJob i)
      {
        Busy(OpenJobTakeoffAsync, i);
      }
    }


    public void AddCustomer()
    {
      if(!CanCreate) return;
      if (this.SelectedItem is IJob j)
      {
        // The new customer has its id before editing, and it is stored only from the OK callback;
        // Cancel discards it.
        var c = new business() { IsCustomer = true };
        c.SetNewId();
        var vm = Locator.Current.CustomersVM();
        var view = new ContactCommunicationEditor() { SearchVisible = false};
        view.DataContext = vm;
        vm.Prospect =  c;
        DialogViewModel.ShowViewOkCancel(view, Locator, () =>
        {
          Repository.StoreNew(c);
        }, null);
      }
    }

    public void EditCustomer()
    {
      if (this.SelectedItem is jobVM vm) 
      {
        // Returns quietly when no customer can be resolved for the selected jobVM.
        var c = jobEX.Customer(vm);
        if (c == null) return;
        var vm2 = Locator.Current.CustomersVM();
        var view = new ContactCommunicationEditor() { SearchVisible = false };
        view.DataContext = vm2;
        // Keeps the dialog 200 units shorter than the virtual screen height.
        view.MaxHeight = System.Windows.SystemParameters.VirtualScreenHeight - 200;
        vm2.Prospect = c;
        DialogViewModel.ShowViewOk(view, Locator);
      }
    }



    private async Task OpenJobTakeoffAsync(IJob b)
    {
      await b.OpenJobTakeoffAsync(_caller, Locator);
    }

    public void OpenJobInfo()
    {
      // Passes null when the selection is not an IJob; OpenJobInfoAsync then returns at once.
      Busy(OpenJobInfoAsync, SelectedItem as IJob);
    }

    public void OpenJobInfo(IJob j)
    {
      Busy(OpenJobInfoAsync, j);

    }

    public async Task OpenJobInfoAsync(IJob j)
    {
      if (j == null) return;
      await j.OpenJobInfoAsync(_caller, Locator);
    }


    /// <summary>
    /// Deleting is gated by create rights on Jobs, not by a separate delete right.
    /// </summary>
    public bool CanDeleteJob => IsCreateAuthorized("Jobs") && !IsBusy;
    public bool HideDeleteJob => NotCreateAuthorized("Jobs");

    public void CopyJobId()
    {
      if (SelectedItem is IJob j )
      {
        string jobId = j.Id;
        Clipboard.SetText(jobId);
      }
    }

    public void EditJobTypes()
    {
    }

    public async Task DeleteJob()
    {
      if(!CanCreate) return;
      if (this.SelectedItem is IJob j)
      {
        // The job is deleted only after the user confirms, and the Busy task is awaited, so the
        // command stays running until the delete ends.
        if (DialogService.Ask("Are you sure you want to delete this Job and it's Parts?"))
        {
          await Busy(DeleteJobAsync, j);
        }
      }
    }

    private async Task DeleteJobAsync(IJob j)
    {
      // The service receives the underlying job document, unwrapped from a jobVM or cast
      // otherwise. Only a true result removes the job from the repository and the list.
      if (await _funcService.DeleteJob(j is jobVM vm ? vm.doc : (job)j))
      {
        Repository.Remove(j);
        TryRemoveJob(j);
      }
    }

    /// <summary>
    /// Matches by Id, not by reference, so it also removes a jobVM that wraps another instance of
    /// the same job; any exception during removal is caught and ignored.
    /// </summary>
    private void TryRemoveJob(IJob j)
    {
      try
      {
        var jb = _jobSource.Items.FirstOrDefault(b=>b.Id == j.Id);
        if(jb != null)
        {
          _jobSource.Remove(jb);
        }
      }
      catch
      {
        
      }
    }

    public void SaveAs()
    {
    }

    protected override void SelectedItemChanged()
    {
      // CurrentContacts depends on the selected job's customer, so the customer lists are
      // re-raised with it whenever the selection changes.
      this.RaisePropertyChanged(nameof(Customers));
      this.RaisePropertyChanged(nameof(businessLinks));
      this.RaisePropertyChanged(nameof(CurrentContacts));
      NotifyCommandsCanExecuteChanged();
      // Also requeries WPF bindings that go through CommandManager rather than the toolkit
      // commands.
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

    /// <summary>
    /// Follows the selected job's customer Id into the loaded Customers. A selection that is not a
    /// job, has no customer, or whose customer is not loaded gives an empty sequence.
    /// </summary>
    public IEnumerable<contactLink> CurrentContacts
    {
      get
      {
        if(SelectedItem is IJob j1)
        {
          var cid = j1.customer?.Id;
          if (cid != null)
          {
            var bus = Customers.FirstOrDefault(c => c.Id == cid);
            if (bus != null)
            {
              return bus.Contacts.Select(cc => new contactLink(cc));
            }
          }
        }
        return Enumerable.Empty<contactLink>();
      }
    }

    private void SetupCustomers()
    {
      // Only businesses marked IsCustomer are taken in when added elsewhere, so Customers is
      // limited to customers in the repository.
      Repository.AcceptGlobalAddedItems<business>(c => c.IsCustomer);
      _customers = Repository.DocumentSet<business>();
      _businessLinks = Repository.DocumentSet<business, businessLink>(c => new businessLink(c));
    }

    public IEnumerable<business> Customers => _customers;
    public IEnumerable<businessRecord> businessLinks => _customers.Select(c => (businessRecord)c);

    private NaturalSortExpressionComparer<jobVM> _primarySort;

    public DocumentSet<jobVM> Jobs
    {
      get => _jobs;
      set
      {
        _jobs?.Dispose();
        Set(ref _jobs, value);
      }
    }

    private void JobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      RefreshTotals();
    }

    private const string jobcardReportId = "jobcard";
    private const string jobcardReportDataName = "Job";

    /// <summary>
    /// The update group joined in RegisterForUpdates and left in DeleteRegistrations.
    /// </summary>
    private GroupSync jobUpdates;

    private SortProcessor<jobVM> jobSorter;
    DocumentSet<jobVM> _jobs;
    private ReportPrint _jobcardPrinter;

    public ReportPrint JobCardPrinter
    {
      get
      {
        // Built on first use. It prints nothing when no job is selected, and it titles the report
        // with the job number.
        return _jobcardPrinter ??= new ReportPrint(rp =>
        {
          if (SelectedItem is not IJob j) return null;
          rp.Title = $"Job Log {j.number}";
          return new ReportAdv(jobcardReportId, Locator).With(jobcardReportDataName, j);
        }, _caller);
      }
    }


    private ReportPrint _joblogPrinter;

    public ReportPrint JobLogPrinter
    {
      get
      {
        return _joblogPrinter ??= new ReportPrint(rp =>
         {
           // Prints nothing for an empty list; otherwise it passes a list taken from Jobs at print
           // time and the filter text of the current Parameters.
           if (Jobs.Any()) return new ReportAdv("JobLog", Locator).With("Jobs", Jobs.ToList()).With("Filter", Parameters.FilterString());
           return null;
         }, _caller);
      }
    }

    private ReportPrint _billingsPrinter;

    public ReportPrint BillingsPrinter
    {
      get
      {
        return _billingsPrinter ??= new ReportPrint(rp =>
        {
          if (Jobs.Any()) return new ReportAdv("JobBillings", Locator).With("Jobs", Jobs.ToList()).With("Filter", Parameters.FilterString());
          return null;
        }, _caller);
      }
    }


    private void SetJobs(IEnumerable<job> jobs)
    {
      // Clearing first makes a search replace the list, whereas AddJobs alone appends to it.
      _jobSource.Clear();
      AddJobs(jobs);
    }

    private async Task UpdateJobHours(IEnumerable<job> jobs)
    {
      var service = Locator.Current.Resolve<JobHoursService>();
      // Hours are requested and looked up by job number, not by Id, and SafeGet handles numbers
      // missing from the result.
      var ids = jobs.Select(j => j.number);
      var hours = (await service.GetHours(ids, DateTime.Now)).HoursByJob;
      foreach (var j in jobs)
      {
        j.ActiveHours = hours.SafeGet(j.number);
      }
    }

    private void AddJobs(IEnumerable<job> jobs)
    {
      // The jobs returned by StoreItemsEtag are the ones wrapped and listed, so the sequence is
      // replaced before use.
      jobs = this.StoreItemsEtag(jobs);
      // Started without awaiting, so the insert loop below runs while the hours are still being
      // fetched.
      UpdateJobHours(jobs);
      foreach (var j in jobs)
      {
        InsertJob(j);
      }
      RefreshTotals();
    }

    private void InsertJob(job j)
    {
      // ResolveVM may return null, in which case the job is not listed.
      var vm = Locator.ResolveVM<jobVM>(j);
      if (vm != null)
      {
        _jobSource.SafeAdd(vm);
      }
    }

    private void SetPinnedJobs(IEnumerable<job> jobs)
    {
      // Works like AddJobs, but stores through StoreItems instead of the etag-aware store.
      jobs = Repository.StoreItems(jobs);
      UpdateJobHours(jobs);
      foreach (var j in jobs)
      {
        InsertJob(j);
      }
      RefreshTotals();
    }

    protected override async Task DeleteRegistrations()
    {
      await LeaveGroup(jobUpdates);
    }

    protected override async Task RegisterForUpdates()
    {
      // Joins the "Jobs" update group with the company id included.
      jobUpdates = new GroupSync() { GroupName = "Jobs", IncludeCompanyId = true };
      await JoinGroup(jobUpdates);
    }
  }
}
