/*
 * Keeps a searchable list of jobs, shows its totals, and runs actions on the selected job.
 * Searches through JobFunctionService fill a DynamicData SourceList of jobVM wrappers. The list is
 * deduplicated, moved to the UI dispatcher and sorted with pinned jobs first, then exposed as the
 * Jobs DocumentSet. Additions, removals and ContractAmount changes raise the billing totals again.
 * Commands act on SelectedItem: they open info, takeoff, folders and maps, create bids, teams and
 * customers, delete jobs and look up tax rates. Billing and extra rows are created and deleted
 * through the Repository. Initialization loads customers into the cache and builds the customer
 * sets, and the view joins the "Jobs" sync group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorriRio.Bids;
using DorriRio.Material;
using Cards.Documents;
using Cards.Graph;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using JobAuditParameters=Cards.Documents.JobQueryParameters;
using DorriRio.Services;
using Calteto.Repository;
using Calteto.UI.Tools;
using Calteto.Tools;
using DorriRio.Shell;
using DorriRio.Tools;
using DynamicData.Binding;

namespace DorriRio.Jobs
{
    /// <summary>
    /// RegisterForUpdates and DeleteRegistrations at the end override the base class's group-sync
    /// hooks.
    /// </summary>
    public class JobAuditViewModel : CardsSyncViewModelBase
    {
        /// <summary>
        /// Each command is built the first time its property is read and then cached in its field,
        /// so bindings always get the same instance. A second lambda, where given, is the
        /// CanExecute guard, and most guards need a selection.
        /// </summary>
        private ICommand _findJobsCommand;
        public ICommand FindJobsCommand { get
            {
                return _findJobsCommand ?? (_findJobsCommand = new RelayCommand(FindJobs));
            }
        }

        private ICommand _clearParametersCommand;
        public ICommand ClearParametersCommand { get
            {
                return _clearParametersCommand ?? (_clearParametersCommand = new RelayCommand(ClearParameters));
            }
        }

        private ICommand _newJobCommand;
        public ICommand NewJobCommand { get
            {
                // A new job can be created only while the user may create Jobs and no busy
                // operation runs (CanNewJob).
                return _newJobCommand ?? (_newJobCommand = new RelayCommand(NewJob,()=>CanNewJob));
            }
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand { get
            {
                // AsyncRelayCommand wraps the Save task, and CanSave turns false while the view is
                // busy.
                return _saveCommand ?? (_saveCommand = new AsyncRelayCommand(Save, () => CanSave));
            }
        }

        private ICommand _createBidCommand;
        public ICommand CreateBidCommand { get
            {
                return _createBidCommand ?? (_createBidCommand = new RelayCommand(CreateBid, () => SelectedItem != null));
            }
        }

        private ICommand _createTeamCommand;
        public ICommand CreateTeamCommand { get
            {
                return _createTeamCommand ?? (_createTeamCommand = new RelayCommand(CreateTeam, () => SelectedItem != null));
            }
        }

        private ICommand _deleteJobCommand;
        public ICommand DeleteJobCommand { get
            {
                return _deleteJobCommand ?? (_deleteJobCommand = new AsyncRelayCommand(DeleteJob, () => CanDeleteJob));
            }
        }

        private ICommand _openJobInfoCommand;
        public ICommand OpenJobInfoCommand { get
            {
                return _openJobInfoCommand ?? (_openJobInfoCommand = new RelayCommand(OpenJobInfo, () => SelectedItem != null));
            }
        }

        private ICommand _openJobTakeoffCommand;
        public ICommand OpenJobTakeoffCommand { get
            {
                return _openJobTakeoffCommand ?? (_openJobTakeoffCommand = new RelayCommand(OpenJobTakeoff, () => SelectedItem != null));
            }
        }

        private ICommand _addCustomerCommand;
        public ICommand AddCustomerCommand { get
            {
                // This command needs both create permission and a selected job. AddCustomer stores
                // the new customer without linking it to that job.
                return _addCustomerCommand ?? (_addCustomerCommand = new RelayCommand(AddCustomer, () => CanCreate && SelectedItem != null));
            }
        }

        private ICommand _editCustomerCommand;
        public ICommand EditCustomerCommand { get
            {
                return _editCustomerCommand ?? (_editCustomerCommand = new RelayCommand(EditCustomer, () => SelectedItem != null));
            }
        }

        private ICommand _copyJobInfoToClipboardCommand;
        public ICommand CopyJobInfoToClipboardCommand { get
            {
                return _copyJobInfoToClipboardCommand ?? (_copyJobInfoToClipboardCommand = new RelayCommand(CopyJobInfoToClipboard, () => SelectedItem != null));
            }
        }

        private ICommand _editJobTypesCommand;
        public ICommand EditJobTypesCommand { get
            {
                return _editJobTypesCommand ?? (_editJobTypesCommand = new RelayCommand(EditJobTypes));
            }
        }

        private ICommand _fillAmountBilledCommand;
        public ICommand FillAmountBilledCommand { get
            {
                return _fillAmountBilledCommand ?? (_fillAmountBilledCommand = new RelayCommand(FillAmountBilled));
            }
        }

        private ICommand _setTaxInfoCommand;
        public ICommand SetTaxInfoCommand { get
            {
                return _setTaxInfoCommand ?? (_setTaxInfoCommand = new RelayCommand(SetTaxInfo, () => SelectedItem != null));
            }
        }

        private ICommand _copyJobIdCommand;
        public ICommand CopyJobIdCommand { get
            {
                return _copyJobIdCommand ?? (_copyJobIdCommand = new RelayCommand(CopyJobId, () => SelectedItem != null));
            }
        }

        private ICommand _openFolderCommand;
        public ICommand OpenFolderCommand { get
            {
                return _openFolderCommand ?? (_openFolderCommand = new RelayCommand(OpenFolder, () => SelectedItem != null));
            }
        }

        private ICommand _openMapCommand;
        public ICommand OpenMapCommand { get
            {
                // The three map commands are enabled only when the selection implements
                // IHaveAddress, not merely when something is selected.
                return _openMapCommand ?? (_openMapCommand = new RelayCommand(OpenMap, () => SelectedItem is IHaveAddress));
            }
        }

        private ICommand _openMapDistanceCommand;
        public ICommand OpenMapDistanceCommand { get
            {
                return _openMapDistanceCommand ?? (_openMapDistanceCommand = new AsyncRelayCommand(OpenMapDistance, () => SelectedItem is IHaveAddress));
            }
        }

        private ICommand _openMapCityHallCommand;
        public ICommand OpenMapCityHallCommand { get
            {
                return _openMapCityHallCommand ?? (_openMapCityHallCommand = new RelayCommand(OpenMapCityHall, () => SelectedItem is IHaveAddress));
            }
        }

        private JobFunctionService _funcService;
        private BusinessFunctionService _custService;
        private BidFunctionService _bidService;
        private MapService _mapService;
        private SourceList<jobVM> _jobSource;
        private Task _loadCustomersTask;
        /// <summary>
        /// This placeholder name in the import column list marks a column that ImportText skips.
        /// </summary>
        private const string _none = "NONE";
        private ReadOnlyObservableCollection<business> _customers;
        private ReadOnlyObservableCollection<businessLink> _businessLinks;
        private DocumentSet<jobVM> _jobs;
        /// <summary>
        /// Report id and data-source name passed to ReportAdv by JobCardPrinter.
        /// </summary>
        private const string jobcardReportId = "jobcard";
        private const string jobcardReportDataName = "Job";
        private GroupSync jobUpdates;
        private SortProcessor<jobVM> jobSorter;
        /// <summary>
        /// Comparer for raw jobs: pinned first (descending on the pin check), then OnHold
        /// ascending. An unpinned held job therefore sorts after an unpinned active one, and both
        /// sort after any pinned job.
        /// </summary>
        private NaturalSortExpressionComparer<job> _primarySort;

        /// <summary>
        /// Close behaviour: this screen opts in to both ReleasesCacheOnClose and
        /// DropsRepositoryOnClose.
        /// </summary>
        public override bool ReleasesCacheOnClose => true;

        public override bool DropsRepositoryOnClose => true;
        /// <summary>
        /// Search criteria bound to the screen. They start empty and are replaced through the
        /// Parameters setter.
        /// </summary>
        private JobAuditParameters _parameters = new JobAuditParameters();
        private ReportPrint _jobcardPrinter;
        private ReportPrint _joblogPrinter;
        private ReportPrint _billingsPrinter;

        /// <summary>
        /// Stores the services and builds the job pipeline synchronously, so Jobs exists before any
        /// binding reads it. It then starts Initialize under Busy without awaiting it.
        /// </summary>
        public JobAuditViewModel(JobFunctionService service, BusinessFunctionService customers, TMessenger msgr, MapService mapService, BidFunctionService bids, ILocator loc):base(loc)
        {
            _caller = msgr;
            _mapService = mapService;
            _funcService = service;
            _custService = customers;
            _bidService = bids;
            _jobSource = new SourceList<jobVM>();
            _primarySort = NaturalSortExpressionComparer<job>.Descending(j => jobPinEX.IsPinned(j,loc)).ThenByAscending(j=>j.OnHold);
            SetupJobs();
            Busy(Initialize);
        }

        private void SetupJobs()
        {
            // DistinctValues drops repeated jobVM instances. ObserveOn moves the changes to the UI
            // dispatcher, because Jobs is bound to the view and the totals are raised from these
            // subscriptions.
            var all = _jobSource.Connect()
                .DistinctValues(j => j)
                .ObserveOn(App.Dispatcher);

            // The true argument also fires for each item's initial value. The totals are therefore
            // recomputed when a job is added and whenever its ContractAmount changes.
            all.WhenPropertyChanged(b => b.ContractAmount, true).Subscribe(b =>
            {
                RefreshTotals();
            });

            // Any count change (add, remove or clear) also refreshes the totals and JobsCount.
            all.Count().Subscribe(b => { RefreshTotals(); });

            // The initial order puts pinned view models first. Later sort-button clicks go through
            // Sort.
            jobSorter = new SortProcessor<jobVM>(all, ErrorService);
            jobSorter.InitialSort = jj => jj.IsPinned;
            jobSorter.InitialSortDirection = DynamicData.Binding.SortDirection.Descending;
            jobSorter.InitialSortProperties = new[] {nameof(jobVM.IsPinned)};
            var results = jobSorter.ApplySort();
            // Assigning through the Jobs setter disposes any earlier DocumentSet.
            Jobs = results.DocumentSet();
        }

        public IEnumerable<businessRecord> GetCustomers()
        {
            // Casts each loaded customer to its businessRecord form.
            return _customers.Select(c => (businessRecord)c);
        }

        business Customer(businessRecord link)
        {
            // Looks up a record's customer in the Locator cache by Id. The businessLink overload
            // below searches the loaded Customers set instead.
            return Locator.CacheItem<business>( link.Id);
        }

        public IEnumerable<contactRecord> GetCustomerContacts(object cust)
        {
            // The lookup depends on the runtime type: a business is used directly, a link searches
            // Customers, and a record goes through the cache. Any other type, or a customer that
            // is not found, yields no contacts.
            if (cust is business b)
            {
                return ((prospect)b).Contacts.AsRecords();
            }
            else if (cust is businessLink l)
            {
                var c = Customer(l);
                return ((prospect)c)?.Contacts.AsRecords() ?? Enumerable.Empty<contactRecord>();
            }
            else if (cust is businessRecord record)
            {
                var c = Customer(record);
                return ((prospect)c)?.Contacts.AsRecords() ?? Enumerable.Empty<contactRecord>();
            }
            return Enumerable.Empty<contactRecord>();
        }

        IEnumerable<contactLink> Links(IEnumerable<contact> contacts)
        {
            // Wraps each contact in a contactLink; a null sequence becomes empty.
            return contacts?.Select(c => new contactLink(c)) ?? Enumerable.Empty<contactLink>();
        }

        business Customer(businessLink link)
        {
            return Customers.FirstOrDefault(c=>c.Id == link.Id);
        }
        public NaturalSortExpressionComparer<job> PrimaryJobSort
        {
            get { return _primarySort; }
        }

        /// <summary>
        /// Passes a sort-button click, with the shift state, to the sorter.
        /// </summary>
        public void Sort(SortButton button, bool shift)
        {
            jobSorter.Sort(button, shift,ErrorService);
        }

        async Task Initialize()
        {
            // Neither call is awaited. LoadCustomers only starts the cache load, and
            // SetupCustomers builds the customer sets from the Repository straight away.
            LoadCustomers();
            SetupCustomers();
        }

        void LoadCustomers()
        {
            // A new load starts only when no load is pending. Repeated calls during a load keep
            // the running task.
            if (_loadCustomersTask == null || _loadCustomersTask.IsCompleted)
            {
                _loadCustomersTask = Busy(LoadCustomersAsync);
            }
        }

        async Task LoadCustomersAsync()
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

        public void OpenBid(IJobExtra ex,ILocator loc)
        {
            if (ex != null)
            {
                // A null extra is ignored; the bid open is started without being awaited.
                ex.OpenBidAsync(_caller,loc);
            }
        }

        public void OpenFolder()
        {
            if (SelectedItem is IJob j)
            {
                Busy(OpenFolderAsync,j);
            }
        }

        public void OpenFolder(IJob j)
        {
            Busy(OpenFolderAsync, j);
        }

        public async Task OpenFolderAsync(IJob j)
        {
            if (j != null)
            {
                // A null job is ignored. ShowIfNotOpened is applied to the task that opens the
                // folder.
                await j.OpenFolderAsync( Locator).ShowIfNotOpened( Locator);
            }
        }

        /// <summary>
        /// Saving needs edit rights on Jobs and no busy operation. HideSave is the inverse
        /// permission check.
        /// </summary>
        public override bool CanSave => IsEditAuthorized("Jobs") && !IsBusy;

        public bool HideSave => NotEditAuthorized("Jobs");

        public bool CanCreate => IsCreateAuthorized("Jobs");

        public override bool BeforeSave()
        {
            // Nothing is validated before saving; this always returns true.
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
            if (SelectedItem is IHaveAddress j)
            {
                // The route starts at a copy of the company address and ends at the selected job's
                // address.
                var cp = await Company();
                _mapService.OpenMapDistance(cp.CloneAddress(),j.address);
            }
        }

        public void OpenMapCityHall()
        {
            if (SelectedItem is IHaveAddress j)
            {
                _mapService.OpenMapCityHall(j.address);
            }
        }

        internal void RefreshTotals()
        {
            // Raises change notifications for every total so bound values are read again. The
            // totals themselves are computed from Jobs on each read.
            RaisePropertyChanged(nameof(JobsSumTotal));
            RaisePropertyChanged(nameof(UnderBillableAmountTotal));
            RaisePropertyChanged(nameof(OverBillableAmountTotal));
            RaisePropertyChanged(nameof(JobsUnbilledTotal));
            RaisePropertyChanged(nameof(JobsCount));
            RaisePropertyChanged(nameof(BillableAmountTotal));
        }

        public decimal JobsUnbilledTotal => Jobs.Sum(b => b.UnbilledAmount);

        public decimal BillableAmountTotal => Jobs.Sum(b => b.BillableAmount);

        public decimal JobsSumTotal => Jobs.Sum(b => b.ContractAmount);
        /// <summary>
        /// The under-billable total adds only non-negative BillableAmount values, and the
        /// over-billable total adds only negative ones, so OverBillableAmountTotal is zero or less.
        /// Amounts 100, -40 and 0 give Under 100, Over -40 and BillableAmountTotal 60.
        /// </summary>
        public decimal UnderBillableAmountTotal => Jobs.Where(j => j.BillableAmount >= 0).Sum(b => b.BillableAmount);
        public decimal OverBillableAmountTotal => Jobs.Where(j => j.BillableAmount < 0).Sum(b => b.BillableAmount);
        /// <summary>
        /// The job count is returned as a decimal, like the other totals.
        /// </summary>
        public decimal JobsCount => Jobs.Count();


        public void SaveGridLayout()
        {

        }



        public async Task LoadBillingDetailsAsync(IJob j)
        {
            // Loads the job's billing rows and stores each document in the Repository.
            var items = await _funcService.LoadJobBilling(j.Id);
            foreach (var d in items)
            {
                Repository.StoreDocument(d);
            }
        }

        public void AddBilling(job j)
        {
            // Does nothing without create permission. A new billing is dated today at midnight
            // (Date drops the time), tied to the job by jobId and stored as new.
            if(!CanCreate) return;
            var r=Repository;
            var billing = new jobBilling();
            billing.SetNewId();
            billing.DateBilled = DateTime.Now.Date;
            billing.jobId = j.Id;
            r.StoreNew(billing);
        }

        public void DeleteBillings(IEnumerable<jobBilling> billings)
        {
            // The selection is copied to a list before the prompt, so the loop runs over a fixed
            // list even if deleting changes the source sequence. Declining the prompt deletes
            // nothing.
            var toDelete = billings.ToList();
            if (DialogService.Ask("Are you sure you want to delete these Billings?"))
            {
                foreach (var d in toDelete)
                {
                    d.Delete(Locator);
                }
            }
        }

        public void AddExtra(job j)
        {
            // Works like AddBilling but for extras: it needs create permission, and DateCreated is
            // today's date without time.
            if (!CanCreate) return;
            var r = Repository;
            var extra = new jobExtra();
            extra.SetNewId();
            extra.DateCreated = DateTime.Now.Date;
            extra.jobId = j.Id;
            r.StoreNew(extra);
        }

        public void DeleteExtras(IEnumerable<jobExtra> extras)
        {
            var ex = extras.ToList();
            if (DialogService.Ask("Are you sure you want to delete these Extras?"))
            {
                foreach (var d in ex)
                {
                    d.Delete(Locator);
                }
            }
        }
        public void LoadBillingDetails(IJob j)
        {
            // Loads the billing details under the busy indicator.
            Busy(LoadBillingDetailsAsync,j);
        }

        public void SetTaxInfo()
        {
            Busy(SetTaxInfoAsync);
        }

        private async Task SetTaxInfoAsync()
        {
            // Acts only when the selection is a job with an address; otherwise nothing changes.
            if(SelectedItem is not job j){return;}
            if(j.address == null){return;
            }

            var ser = Locator.Current.Resolve<IOnlineTaxRateService>();
            var lst = await ser.TaxRates(j.address);
            // A null result leaves the job unchanged. Otherwise County and LicenseCity are
            // replaced (a null becomes an empty string), the rate is stored and taxRateDate is set
            // to today.
            if (lst == null) { return; }
            j.County = lst.County ?? string.Empty;
            j.LicenseCity = lst.City ?? string.Empty;
            j.taxRate = lst.Rate;
            j.taxRateDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Lazily turns tab-separated text into new job documents, one per line of any line-break
        /// style. Each job first gets a new Id, status NEW and an address with state "CA". Empty
        /// lines, and lines whose field count differs from the column list, still yield a job with
        /// only these defaults.
        /// </summary>
        IEnumerable<job> ImportText(string tabData)
        {
            var lines = System.Text.RegularExpressions.Regex.Split(tabData, "\r\n|\r|\n");
            foreach (string s in lines)
            {
                //create a new Job Record
                var j = new job();
                j.SetNewId();
                j.Status = JobStatus.NEW;
                j.address = new address();
                j.address.state = "CA";
                //each line is tab delimited
                var parts = s.Split('\t');

                // Columns match fields by position, so with the 15 listed columns a line needs
                // exactly 15 tab-separated fields. Field 1 sets number, fields 2, 3 and 14 are
                // skipped, and field 15 sets TotalAmountBilled.
                var csvColumns = ImportProperties().ToArray();
                if (parts.Length == csvColumns.Count())
                {
                    foreach (var t in csvColumns.Zip(parts,(s,t)=>(s,t)))
                    {
                        if (t.s == _none) {continue;}
                        switch (t.s)
                        {
                            // Address parts go to the nested address, not the job itself. A zip
                            // case is handled, though ImportProperties lists no zip column.
                            case "address1":
                                j.address.address1 = t.t;
                                break;
                            case "city":
                                j.address.city = t.t;
                                break;
                            case "zip":
                                j.address.zip = t.t;
                                break;
                            default:
                            {
                                // Other columns are set by name through SetProperty, converting
                                // the text by the property's type with current-culture TryParse. A
                                // bad date becomes default(DateTime), or null for DateTime?. A bad
                                // number becomes 0.0, or null for double?. Any other type receives
                                // the raw string.
                                object d = null;
                                if (j.Property(t.s).PropertyType == typeof(DateTime))
                                {
                                    if(DateTime.TryParse(t.t,out var v))
                                    {
                                        d = v;
                                    }
                                    else
                                    {
                                        d = default(DateTime);
                                    }
                                }
                                else if (j.Property(t.s).PropertyType == typeof(DateTime?))
                                {
                                    if(DateTime.TryParse(t.t,out var v))
                                    {
                                        d = v;
                                    }
                                    else
                                    {
                                        d = null;
                                    }
                                }
                                else if (j.Property(t.s).PropertyType == typeof(double))
                                {
                                    if (double.TryParse(t.t, out var v2))
                                    {
                                        d = v2;
                                    }
                                    else
                                    {
                                        d = 0.0;
                                    }
                                }
                                else if (j.Property(t.s).PropertyType == typeof(double?))
                                {
                                    if (double.TryParse(t.t, out var v2))
                                    {
                                        d = v2;
                                    }
                                    else
                                    {
                                        d = null;
                                    }
                                }
                                else
                                {
                                    d = t.t;
                                }
                                j.SetProperty(t.s, d);
                                break;
                            }
                        }
                    }
                }
                yield return j;
            }
        }

        IEnumerable<string> ImportProperties()
        {
            // Ordered import column names: position i maps to field i of each line, and _none
            // marks a skipped column.
            var j = new job();
            return new List<string>
            {
                nameof(Cards.Documents.job.number),
                _none,
                _none,
                nameof(Cards.Documents.job.ContractNo),
                nameof(Cards.Documents.job.name),
                "address1",
                "city",
                nameof(Cards.Documents.job.jobType),
                nameof(Cards.Documents.job.LicenseCity),
                nameof(Cards.Documents.job.County),
                nameof(Cards.Documents.job.ContractAmount),
                nameof(Cards.Documents.job.date),
                nameof(Cards.Documents.job.DateBilledComlete),
                _none,
                nameof(Cards.Documents.job.TotalAmountBilled),
            };
        }

        public void CreateBid()
        {
            Busy(MakeBidAsync);
        }

        private async Task MakeBidAsync()
        {
           // The bid is made only if the user may create Bids and passes the bid-save check;
           // otherwise nothing happens.
           if( !IsCreateAuthorized("Bids") || !BidSaveAuthorization.MaySave(User()) ){
            return;
           }

           if(SelectedItem is IJob j)
            {
                // A null new bid stops the method. Customer and contact are copied only when the
                // job has them, so the bid keeps its own values otherwise.
                var bid = await _bidService.GetNewBid();
                if (bid != null)
                {
                    bid.name = j.name;
                    if(j.customer != null)
                    {
                        bid.customer = j.customer;
                    }

                    if(j.Contact != null)
                    {
                        bid.Contact = j.Contact;
                    }
                                       
                    //bid is extra for job
                    bid.extraforjobId = j.Id;
                    // The job's address is copied onto the bid; a job without one reads an empty
                    // address.
                    j.address.CopyTo(bid);
                    //status pending
                    bid.Status = BidStatus.PENDING;
                    // Unlike billing and extra dates, the bid date keeps the current time of day.
                    bid.date = DateTime.Now;
                    //manually create the link
                    BidJobLink.LinkBidToJob(bid, j.Id, j.number);
                    //save the bid
                    await _bidService.SaveDocument(bid);
                    //open it
                    var t = bid.OpenBidAsync(_caller,Locator);
                    // The bid opens only after it is saved, and the open task is awaited under the
                    // busy indicator.
                    await Busy(t);
                }
            }
        }

        public override string DisplayName => "Job Manager";

        public void FindJobs()
        {
            // Runs the search now and registers FindAsync with SetRefresh for later refreshes.
            Busy(FindAsync);
            SetRefresh(FindAsync);
        }

        public void CreateTeam() {
            Busy(CreateTeamAsync);
        }
         

        public async Task CreateTeamAsync() {
            // Returns without prompting when nothing is selected or the job already has a channel.
            if(SelectedItem is not IJob j || TeamsChannelLogic.JobAlreadyHasChannel(j)) {return;}
            var result = await TeamsChannelWorkflow.PromptAndCreateAsync(j, Locator);

            // A cancel shows nothing. Success shows the warning if there is one, else for job 1234
            // "Team 1234 Created". Failure shows "ERROR: " plus the error text or "Team 1234 Not
            // Created". Each message lasts 30 seconds.
            if(result.Cancelled) {return;}
            if(result.Succeeded) {
                _caller.Send<StatusUpdateMessage>(new StatusUpdateMessage() {
                     Description = result.Warning ?? "Team " + j.number + " Created",
                     Duration = new TimeSpan(0,0,30)
                 });
            }
            else {
                _caller.Send<StatusUpdateMessage>(new StatusUpdateMessage() {
                     Description = "ERROR: " + (result.Error ?? "Team " + j.number + " Not Created"),
                     Duration = new TimeSpan(0,0,30),
                     Error = true
                 });
            }
        }

        public bool CanNewJob => IsCreateAuthorized("Jobs") && !IsBusy;

        public bool HideNewJob => NotCreateAuthorized("Jobs");

        public void NewJob()
        {
            Busy(NewJobAsync);
        }

        public async Task NewJobAsync()
        {
            // Skipped without create permission. The new job gets date and Received set to now and
            // is stored in the Repository. It is wrapped in a jobVM for the list, and then the job
            // document becomes the selection.
            if (!CanCreate) { return; }

            var j = await _funcService.GetNewJob();
            j.date = DateTime.Now;
            j.Received = DateTime.Now;
            Repository.StoreItem(j);
            var vm = Locator.ResolveVM<jobVM>(j);
            if (vm != null)
            {
                _jobSource.SafeAdd(vm);
            }
            SelectedItem = j;
        }

        public void FillAmountBilled()
        {
            // Works on the whole current list, not the selection. Each job with a set, non-default
            // DateBilledComlete gets TotalAmountBilled equal to its ContractAmount, so a completed
            // job with contract 5000 then reads 5000 billed; other jobs keep their value.
            var jhist = Jobs.Where(j => j.DateBilledComlete != null && j.DateBilledComlete != default(DateTime)).ToList();
            foreach (var j in jhist)
            {
                j.TotalAmountBilled = j.ContractAmount;
            }
        }

        public void ClearParameters()
        {
            Parameters.ClearParameters();
        }

        async Task FindAsync()
        {
            // A fresh search replaces the whole list.
            SetJobs(await _funcService.FindAuditJobs(Parameters));
            RefreshTotals();
        }

        async Task FindAsync(DateTime stamp)
        {
            // The timestamped search works on a clone, so the bound Parameters never receive a
            // Timestamp. Its results are added to the list rather than replacing it.
            var p = Calteto.Repository.ObjectCopier.Clone(Parameters);
            p.Timestamp = stamp;
            AddJobs(await _funcService.FindAuditJobs(p));
            RefreshTotals();
        }

        public JobAuditParameters Parameters
        {
            get { return _parameters; }
            // Set raises the change notification for Parameters.
            set { Set(ref _parameters, value, nameof(Parameters)); }
        }

        public void OpenJobTakeoff()
        {
            if (SelectedItem is IJob j)
            {
                Busy(OpenJobTakeoffAsync, j);
            }
        }

        public void OpenJobTakeoff(job j)
        {
            if (j is IJob c)
            {
                Busy(OpenJobTakeoffAsync, c);
            }
        }

        public void AddCustomer()
        {
            if (!CanCreate) { return; }

            if (SelectedItem is IJob j)
            {
                // Builds a new customer flagged IsCustomer with its own Id and shows it in the
                // customer editor with search hidden. It is stored only when the dialog is
                // confirmed; on cancel it is discarded.
                var c = new business();
                c.IsCustomer = true;
                c.SetNewId();
                var cv = Locator.Current.CustomersVM();
                var v = new ContactCommunicationEditor();
                v.SearchVisible = false;
                v.DataContext = cv;
                cv.Prospect = c;
                DialogViewModel.ShowViewOkCancel(v, Locator,
                    () =>
                    {
                        Repository.StoreNew(c);
                    });
            }
        }

        public void EditCustomer()
        {
            if (SelectedItem is IJob j)
            {
                // Nothing opens when the job has no customer. The editor height is capped at the
                // virtual screen height minus 200.
                if (j.Customer(Locator) == null) { return; }
                var cv = Locator.Current.CustomersVM();
                var v = new ContactCommunicationEditor();
                v.SearchVisible = false;
                v.DataContext = cv;
                v.MaxHeight = SystemParameters.VirtualScreenHeight - 200;
                cv.Prospect = j.Customer(Locator);
                DialogViewModel.ShowViewOk(v, Locator);
            }
        }

        async Task OpenJobTakeoffAsync(IJob b) {
            await b.OpenJobTakeoffAsync(_caller, Locator);
        }

        public void OpenJobInfo()
        {
            // A selection that is not an IJob passes null, and OpenJobInfoAsync ignores null.
            Busy(OpenJobInfoAsync, SelectedItem as IJob);
        }

        public void OpenJobInfo(IJob j)
        {
            Busy(OpenJobInfoAsync, j);
        }

        public async Task OpenJobInfoAsync(IJob j)
        {

            if (j == null) return;
            await j.OpenJobInfoAsync( _caller, Locator);
        }

        /// <summary>
        /// Deleting uses the Jobs create permission, the same check DeleteJob repeats before
        /// asking.
        /// </summary>
        public bool CanDeleteJob => IsCreateAuthorized("Jobs") && !IsBusy;

        public bool HideDeleteJob => NotCreateAuthorized("Jobs");

        public void CopyJobId()
        {
            if (SelectedItem is IJob j)
            {
                var id = j.Id;
                // Copies the job's Id text to the clipboard.
                Clipboard.SetText(id);
            }
        }

        public void EditJobTypes()
        {
        }

        public async Task DeleteJob()
        {
            if (!CanCreate) { return; }
            if (SelectedItem is IJob j)
            {
                // Asks first. The busy-wrapped delete is awaited, so this task ends only when the
                // deletion has finished.
                if (DialogService.Ask("Are you sure you want to delete this Job and it's Parts?"))
                {
                    await Busy(DeleteJobAsync, j);
                }
            }
        }

        private async Task DeleteJobAsync(IJob j)
        {
            // The service receives the underlying job document, taken out of a jobVM if needed.
            // The job leaves the Repository and the list only when the service reports success.
            if (await _funcService.DeleteJob(j is jobVM vm ? vm.doc : (job)j))
            {
                Repository.Remove(j);
                TryRemoveJob(j);
            }
        }

        private void TryRemoveJob(IJob j)
        {
            try
            {
                // Matched by Id rather than by reference, because j may be the document while the
                // list holds view models. Any exception here is swallowed and the list stays as it
                // was.
                var tar = _jobSource.Items.FirstOrDefault(v => v.Id == j.Id);
                if (tar != null)
                {
                    _jobSource.Remove(tar);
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
            // The customer-related lists depend on the selection, so they are raised again.
            // InvalidateRequerySuggested asks WPF to re-query command availability, since most
            // guards read SelectedItem.
            RaisePropertyChanged(nameof(Customers));
            RaisePropertyChanged(nameof(businessLinks));
            RaisePropertyChanged(nameof(CurrentContacts));
            CommandManager.InvalidateRequerySuggested();
        }

        public IEnumerable<contactLink> CurrentContacts
        {
            get
            {
                // Looks up the selected job's customer Id in the loaded Customers and wraps that
                // customer's contacts. A missing job, customer Id or loaded customer yields an
                // empty list.
                if(SelectedItem is IJob j){
                    var cid = j.customer?.Id;
                    if(cid != null){
                        var cust = Customers.FirstOrDefault(c=>c.Id == cid);
                        if(cust != null)
                        {
                            return cust.Contacts.Select(cc=>new contactLink(c:cc));
                        }
                    }
                    
                }

                return Enumerable.Empty<contactLink>();
            }
        }


        private void SetupCustomers()
        {
            // The IsCustomer predicate is registered before the customer sets are built from the
            // Repository.
            Repository.AcceptGlobalAddedItems<business>(c=>c.IsCustomer);
            _customers = Repository.DocumentSet<business>();
            _businessLinks = Repository.DocumentSet<business, businessLink>(c => new businessLink(c));
        }

        public IEnumerable<business> Customers => _customers;
        /// <summary>
        /// Casts each loaded customer to businessRecord.
        /// </summary>
        public IEnumerable<businessRecord> businessLinks => _customers.Select(c=>(businessRecord)c);

        public DocumentSet<jobVM> Jobs
        {
            get { return _jobs; }
            set
            {
                // Disposes the previous set before storing the new one.
                _jobs?.Dispose();
                Set(ref _jobs, value, nameof(Jobs));
            }
        }

        void JobsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshTotals();
        }

        /// <summary>
        /// Built on first use. The job card report is titled "Job Log" plus the job number and gets
        /// the selected job under the data name "Job". With no job selected the factory returns
        /// null.
        /// </summary>
        public ReportPrint JobCardPrinter => _jobcardPrinter ?? (_jobcardPrinter=new ReportPrint(rp =>
        {
            if (SelectedItem is IJob j)
            {
                rp.Title = "Job Log " + j.number;
                return new ReportAdv(jobcardReportId, Locator).With(jobcardReportDataName, j);
            }
            return null;
        },_caller));
        public ReportPrint JobLogPrinter => _joblogPrinter ?? (_joblogPrinter=new ReportPrint(rp=>
        {
            // Both list reports snapshot the current Jobs and the filter text from Parameters, and
            // return null when the list is empty.
            if(Jobs.Any())
            {
                return new ReportAdv("JobLog",Locator).With("Jobs", Jobs.ToList()).With("Filter",Parameters.FilterString());
            }

            return null;
        },_caller));

        public ReportPrint BillingsPrinter => _billingsPrinter ?? (_billingsPrinter = new ReportPrint(rp =>
        {
            if (Jobs.Any())
            {
                return new ReportAdv("JobBillings", Locator).With("Jobs", Jobs.ToList()).With("Filter", Parameters.FilterString());
            }

            return null;
        }, _caller));

        void SetJobs(IEnumerable<job> jobs)
        {
            // Clears first, so a search result fully replaces the previous one.
            _jobSource.Clear();
            AddJobs(jobs);
        }

        private async Task UpdateJobHours(IEnumerable<job> jobs)
        {
            // Requests hours for the given job numbers as of now; the result is not used here.
            var ser = Locator.Current.Resolve<JobHoursService>();
            var numbers = jobs.Select(j => j.number);
            await ser.GetHours(numbers, DateTime.Now);
        }
        void AddJobs(IEnumerable<job> jobs)
        {
            // Stores the jobs with their ETags before wrapping. It then requests job hours without
            // awaiting, wraps each job in a jobVM and adds it, and raises the totals at the end.
            jobs = this.StoreItemsEtag(jobs);
            UpdateJobHours(jobs);
            foreach (var j in jobs)
            {
                var vm = Locator.ResolveVM<jobVM>(j);
                if (vm != null)
                {
                    _jobSource.SafeAdd(vm);
                }
            }
            RefreshTotals();
        }

        void SetPinnedJobs(IEnumerable<job> jobs)
        {
            //no etag!
            jobs = Repository.StoreItems(jobs);
            // Same steps as AddJobs, but the jobs are stored through StoreItems.
            UpdateJobHours(jobs);
            foreach (var j in jobs)
            {
                var vm = Locator.ResolveVM<jobVM>(j);
                if (vm != null)
                {
                    _jobSource.SafeAdd(vm);
                }
            }
            RefreshTotals();
        }

        protected override async Task DeleteRegistrations()
        {
            // Leaves the group joined in RegisterForUpdates.
            await LeaveGroup(jobUpdates);
        }

        protected override async Task RegisterForUpdates()
        {
            // Joins the "Jobs" sync group with the company id included. The GroupSync object is
            // kept so DeleteRegistrations can leave the same group.
            jobUpdates = new GroupSync() { GroupName = "Jobs",IncludeCompanyId = true};
            await JoinGroup(jobUpdates);
        }

    }
}
