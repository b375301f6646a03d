/*
 * Backs one job's info page. LoadJob fills a per-job repository with the job's documents
 * (billings, change orders, extras, notes, submittals, requirements and SOV items) and exposes
 * them as filtered, live document sets. Setting Job then rebuilds the SOV calculator and SOV view
 * model and refreshes every command's enabled state. Price edits flow from RecalcJobExtraAsync
 * through UpdateSOV to InternalRecalcJobAsync, which loads the SOV when needed, runs the
 * calculator over the job document and then reprices the job. Long actions run through the base
 * class's Busy and LongBusy wrappers. Explicit interface members adapt the same state to the
 * billings, contracts, extras and submittals screens.
 */
using Cards.Documents;
using Cards.Graph;
using Cards.Graph.Models;
using Cards.Reports;
using Cards.Services;
using Cards.Services.Files;
using Cards.Services.Local;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Microsoft.Win32;
using Dorririo.UI.Components.Attachments;
using Dorririo.UI.Jobs;
using Dorririo.ViewModels.Jobs;
using Dorririo.UI.ViewModels;
using DorriRio.Bids;
using DorriRio.Material;
using DorriRio.Services;
using DorriRio.Shell;
using DorriRio.Tasks;
using DorriRio.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.Repository;
using Calteto.Tools;
namespace DorriRio.Jobs
{
    /// <summary>
    /// Public members serve bindings and commands. The four screen interfaces are implemented
    /// explicitly, so each screen sees only its own narrow surface over the same repository and
    /// selection state.
    /// </summary>
    public class JobInfoViewModel: JobViewModelBase, IJobBillingsScreen, INotifyPropertyChanged, IJobContractsScreen, IJobExtrasScreen, IJobSubmittalsScreen
    {
        /// <summary>
        /// Backs ContractImportMessage. It is reset to null whenever Job changes and at the start
        /// of each contract import, so a message never carries over to another job or another run.
        /// </summary>
        private string _contractImportMessage;

        IEnumerable<jobBilling> IJobBillingsScreen.Billings => Billings;
        /// <summary>
        /// The getter unwraps the selected view model to its document. The setter returns early
        /// when that document is already selected, so the same value does not resolve a new
        /// jobBillingVM or raise a change. Assigning null clears the selection.
        /// </summary>
        jobBilling IJobBillingsScreen.SelectedBilling { get => SelectedBilling?.doc; set { if (SelectedBilling?.doc == value) return; SelectedBilling = value == null ? null : Locator.ResolveVM<jobBillingVM>(value); } }
        INotifyPropertyChanged IJobBillingsScreen.Job => Job;
        /// <summary>
        /// Every figure on this screen falls back to 0 while no job is loaded, so the screen can
        /// bind before LoadJob finishes.
        /// </summary>
        decimal IJobBillingsScreen.BillingsPercentBilled => Job?.PercentBilled ?? 0m;
        decimal IJobBillingsScreen.BillingsBilled => Job?.TotalAmountBilled ?? 0m;
        decimal IJobBillingsScreen.BillingsDiscount => Job?.Discount ?? 0m;
        decimal IJobBillingsScreen.BillingsUnbilledPercent => Job?.UnbilledPercent ?? 0m;
        decimal IJobBillingsScreen.BillingsUnbilled => Job?.UnbilledAmount ?? 0m;
        decimal IJobBillingsScreen.BillingsBillable => Job?.BillableAmount ?? 0m;
        void IJobBillingsScreen.CommitBillingEdit(jobBilling billing)
        {
            // The billing passed in is not inspected. Committing any billing edit only reprices
            // the whole job, and with no job loaded nothing happens.
            var calc = Job; if (calc == null) return; calc.RecalcJobPrice(); }
        /// <summary>
        /// A runner of its own for billing imports, separate from the one used for contract
        /// imports.
        /// </summary>
        private readonly ContractPdfImport _billingPdfImport = new();
        bool IJobBillingsScreen.CanImportBillingPdf => true;
        Task IJobBillingsScreen.ImportBillingPdf()
        {
            // RunAsync receives four delegates: one that runs work on the UI dispatcher, a file
            // picker that returns a path or null, the import itself wrapped in Busy, and an error
            // reporter. How and when each is called is up to ContractPdfImport.
            return _billingPdfImport.RunAsync(
                callback => (Application.Current ?? throw new InvalidOperationException("The desktop application is not available.")).Dispatcher.InvokeAsync(callback).Task.Unwrap(),
                () =>
                {
                    Application app = Application.Current;
                    // The picker is owned by the active window, otherwise by the main window. If
                    // neither exists it throws rather than show an unowned dialog.
                    Window owner = app.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive) ?? app.MainWindow
                        ?? throw new InvalidOperationException("The billing PDF picker needs a desktop owner window.");
                    OpenFileDialog dialog = new OpenFileDialog { Filter = "PDF files (*.pdf)|*.pdf", FilterIndex = 1 };
                    // A cancelled dialog, or a file that no longer exists when the dialog closes,
                    // gives null, which means no file was chosen.
                    if (dialog.ShowDialog(owner) != true || !System.IO.File.Exists(dialog.FileName))
                        return null;
                    return dialog.FileName;
                },
                path => Busy(() => ImportBillingFromContractPdfAsync(path, Path.GetFileName(path))),
                exception => Locator.SendErrorAsync(exception));
        }
        IEnumerable<IJobChangeOrder> IJobContractsScreen.ChangeOrders => ChangeOrders;
        /// <summary>
        /// Only a jobChangeOrderVM can be selected here. Any other IJobChangeOrder passed in
        /// becomes null through the as cast.
        /// </summary>
        IJobChangeOrder IJobContractsScreen.SelectedContract { get => SelectedContract; set => SelectedContract = value as jobChangeOrderVM; }
        INotifyPropertyChanged IJobContractsScreen.Job => Job;
        decimal IJobContractsScreen.ContractsPercentBilled => Job?.PercentBilled ?? 0m;
        decimal IJobContractsScreen.ContractsJobTotal => Job?.ContractAmount ?? 0m;
        decimal IJobContractsScreen.ContractsAmount => Job?.ChangeOrderAmount ?? 0m;
        decimal IJobContractsScreen.ContractsDifference => Job?.ChangeOrderDifference ?? 0m;
        void IJobContractsScreen.CommitContractEdit(IJobChangeOrder contract)
        {
            // As with billings, the contract itself is not read. Committing any contract edit only
            // recomputes the job price.
            var calc = Job; if (calc == null) return; calc.RecalcJobPrice(); }
        IAttachmentDialogSource IJobContractsScreen.GetContractAttachments(IJobChangeOrder contract)
        {
            // Attachments are offered only for contracts wrapped as jobChangeOrderVM. Any other
            // type gets null.
            return contract is jobChangeOrderVM vm ? new ContractAttachmentDialogSource(vm) : null;
        }
        public string ContractImportMessage
        {
            get => _contractImportMessage;
            private set => Set(ref _contractImportMessage, value);
        }
        Task IJobContractsScreen.ImportContractPdf()
        {
            // Same picker and dispatcher pattern as the billing import. The action sets the busy
            // text and routes through ImportChangeOrderFromContractPdfCore, which clears that text
            // when it finishes.
            return _contractPdfImport.RunAsync(
                callback => (Application.Current ?? throw new InvalidOperationException("The desktop application is not available.")).Dispatcher.InvokeAsync(callback).Task.Unwrap(),
                () =>
                {
                    Application app = Application.Current;
                    Window owner = app.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive) ?? app.MainWindow
                        ?? throw new InvalidOperationException("The contract PDF picker needs a desktop owner window.");
                    OpenFileDialog dialog = new OpenFileDialog { Filter = "PDF files (*.pdf)|*.pdf", FilterIndex = 1 };
                    if (dialog.ShowDialog(owner) != true || !System.IO.File.Exists(dialog.FileName))
                        return null;
                    return dialog.FileName;
                },
                async path => { BusyText = "Processing contract PDF…"; await ImportChangeOrderFromContractPdfCore(path, Path.GetFileName(path)); },
                exception => Locator.SendErrorAsync(exception));
        }
        private readonly ContractPdfImport _contractPdfImport = new();
        /// <summary>
        /// The same tab-state object is handed out through IJobSubmittalsScreen.TabState, so it
        /// lasts as long as this view model.
        /// </summary>
        public JobPageTabState SubmittalsTabState { get; } = new JobPageTabState();
        /// <summary>
        /// Feeds the Extras pipeline built in SetExtras. Each predicate pushed here replaces the
        /// one before and re-filters the set, as ToggleNoCostExtras does.
        /// </summary>
        private Subject<Func<jobExtra, bool>> extrasFilter = new Subject<Func<jobExtra, bool>>();
        /// <summary>
        /// Each ExtraSorter pushed here re-sorts Extras. It is pushed after a filter change and
        /// after an extra is added, so new and remaining rows take their sorted places.
        /// </summary>
        private Subject<ExtraSorter> extrasSort = new Subject<ExtraSorter>();
        /// <summary>
        /// Only stores services and resolves MapService. No job data is loaded here; that starts
        /// with Load and LoadJob.
        /// </summary>
        public JobInfoViewModel(TMessenger caller, JobFunctionService jservice, BusinessFunctionService cservice, JobTypesService types, BidFunctionService bids, IUserLinkService userlinks, AutoCompleteService autoComplete, oldGlueService gservice, IMTypeMSizeCache sizeCache, Calteto.Repository.ILocator loc) : base(loc)
        {
            _userlinks = userlinks;
            _autoComplete = autoComplete;
            SearchUsers = SearchUsersAsync;
            _bidservice = bids;
            _caller = caller;
            _funcService = jservice;
            _customerService = cservice;
            _typesService = types;
            _gservice = gservice;
            _sizeCache = sizeCache;
            _maps = Locator.Current.Resolve<MapService>();
            // Not awaited. The constructor returns at once and UserLinks raises its change when
            // the users have finished loading.
            LoadUserLinks();
        }
        private async Task LoadUserLinks()
        {
            await _userlinks.EnsureUsersLoaded();
            // Raised only after EnsureUsersLoaded completes, so bindings re-read the now-populated
            // link set.
            RaisePropertyChanged("UserLinks");
        }

        /// <summary>
        /// Hands out the service's own link set rather than a copy.
        /// </summary>
        public Calteto.Repository.DocumentSet<UserLink> UserLinks => _userlinks.Links;

        public Calteto.Repository.DocumentSet<UserLink> GetUserLinks() => UserLinks;
        private IUserLinkService _userlinks;
        private readonly AutoCompleteService _autoComplete;
        private IMTypeMSizeCache _sizeCache;
        /// <summary>
        /// Assigned once in the constructor, so bindings always receive the same delegate instance.
        /// </summary>
        public Func<string, CancellationToken, Task<IEnumerable>> SearchUsers { get; }
        private async Task<IEnumerable> SearchUsersAsync(string value, CancellationToken token)
        {
            return await _autoComplete.GetUsers(value, token);
        }
        private DxReportPrint _pricescontractsPrinter;
        public DxReportPrint PricesContractsPrinter
        {
            get
            {
                // Built on first read and reused afterwards. The report delegate runs at print
                // time, so it uses whatever Job is loaded at that moment.
                if (_pricescontractsPrinter == null)
                {
                    _pricescontractsPrinter = new DxReportPrint(async rp =>
                    {
                        jobVM job = Job;
                        if (job != null)
                        {
                            // The print dialog starts in the job folder, or at an empty path when
                            // the job has no folder.
                            rp.DefaultPath = (await job.Folder()) ?? string.Empty;
                            rp.Title = "Prices vs Contracts " + job.number;
                            return new DxReport().Named("JobPricesContracts").With("Job", job).With("ChangeOrders", PricesContractsData);
                        }
                        // With no job loaded the delegate yields null, which means no report is
                        // built.
                        return null;
                    }, _caller, Locator);
                }
                return _pricescontractsPrinter;
            }
        }

        /// <summary>
        /// Built fresh on each read: the job's change-order documents followed by one synthetic
        /// change order numbered "NO CONTRACT", flagged IsUnassigned and marked new. That synthetic
        /// row is only placed in the returned list and never stored in the repository. With no job
        /// the result is empty.
        /// </summary>
        private IEnumerable<jobChangeOrder> PricesContractsData
        {
            get
            {
                jobVM job = Job;
                if (job == null) return Enumerable.Empty<jobChangeOrder>();
                List<jobChangeOrder> contracts = ChangeOrders.Select(t => t.doc).ToList();
                jobChangeOrder jco = new jobChangeOrder();
                jco.SetAsNew();
                jco.jobId = job.Id;
                jco.CONumber = "NO CONTRACT";
                jco.Date = DateTime.Now;
                jco.IsUnassigned = true;
                contracts.Add(jco);
                return contracts;
            }

        }
        public async Task ChangeWorkmensCompCode()
        {
        }
        public async override Task Save()
        {
            // Saving is skipped unless the user may edit jobs and nothing is busy, since CanSave
            // combines both.
            if (CanSave)
            {
                await base.Save();
            }
        }
        protected async override Task InternalSave()
        {
            // A user who may not save bids has any bid edits in the repository discarded before
            // the base save runs, so only the job's own changes are written.
            if (!CanEditBids)
                BidSaveAuthorization.DiscardEdits(Repository);
            await base.InternalSave();
        }
        public void UpdateLatestNotes()
        {
            jobVM job = Job;
            if (job != null)
                job.UpdateLatestNotes();
        }
        public void CreateBidFromExtra()
        {
            Busy(CreateBidFromExtraAsync);
        }
        public void LoadBidPrices(IJobExtra ex)
        {
            Busy(LoadBidPricesAsync, ex);
        }
        /// <summary>
        /// Writes the job and its whole SOV tree to a JSON file the user chooses. The walk is
        /// breadth-first: the job goes first, then each queued SOV is appended and its children are
        /// queued behind it. For a job with SOVs A and B, where A has child A1, the output order is
        /// job, A, B, A1.
        /// </summary>
        public async Task ExportSOV()
        {
            jobVM job = Job;
            if (job != null)
            {
                List<ISOV> sovs = new List<ISOV>();
                Queue<ISOV> qsov = new Queue<ISOV>();
                sovs.Add(job);
                qsov.AddRange(job.SOVs);
                while (qsov.Count > 0)
                {
                    ISOV sov = qsov.Dequeue();
                    sovs.Add(sov);
                    // Each child set is disposed once its members are queued; the queued items
                    // remain usable after that.
                    using (var children = sov.SOVChildren(Locator))
                    {
                        if (children != null && children.Count > 0)
                            qsov.AddRange(children);
                    }
                }
                // When the job has no folder, the save dialog starts in the user's Documents
                // folder.
                string folder = await job.Folder() ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                using (var file = FileService.SaveFile("json", job.number, folder))
                {
                    // A null stream from SaveFile ends the export without writing anything.
                    if (file == null) return;
                    using (var writer = new Utf8JsonWriter(file, new JsonWriterOptions() { Indented = true }))
                        JsonSerializer.Serialize(writer, sovs);
                }

            }
        }


        public async Task LoadBidPricesAsync(IJobExtra ex)
        {
            // The bid id is settled first because LoadBidPrices looks prices up through the
            // extra's bid link.
            await VerifyBidId(ex);
            IEnumerable<bidPrice> prices = await _funcService.LoadBidPrices(ex);
            // Prices are stored in the repository before UpdatePrices, so the extra works with the
            // repository's instances.
            Repository.StoreItems(prices);
            ex.UpdatePrices(Locator);
        }

        private BidFunctionService _bidservice;
        public async Task<bid> LoadBidAsync(IJobExtra ex)
        {
            await VerifyBidId(ex);
            // The bid id is checked the same way as for prices. A found bid is returned as the
            // repository's stored copy, not the raw loaded one.
            bid bid = await _funcService.LoadBid(ex);
            if (bid != null)
                return Repository.StoreItem(bid);
            return null;
        }

        public void UpdateEstimator(IJobExtra ex)
        {
            Busy(UpdateEstimatorAsync, ex);
        }
        public async Task UpdateEstimatorAsync(IJobExtra ex)
        {
            IBid bid = await LoadBidAsync(ex);
            if (bid != null)
            {
                UserLink estimator = bid.estimator;
                if (estimator != null)
                    ex.estimator = estimator with { };
            }
        }

        internal void RecalcJobExtra(IJobExtra jex, jobExtraPrice bp)
        {
            // Starts the async recalculation and returns at once. The caller does not wait for it
            // to finish.
            RecalcJobExtraAsync(jex, bp);
        }
        public async Task RecalcJobExtraAsync(IJobExtra jex, jobExtraPrice bp)
        {
            // The order matters: fresh bid prices are loaded and applied before the extra's price,
            // job type, accepted flag and percent complete are recomputed, and the SOV is updated
            // only after all of those.
            await Busy(async () =>
            {
                try 
                {
                    await VerifyBidId(jex);
                    List<bidPrice> bprices = (await _funcService.LoadBidPrices(jex)).ToList();
                    // An empty price list leaves the extra's current prices as they are.
                    if (bprices.Count > 0)
                    {
                        foreach (var p in bprices)
                            p.EnsureCalculatedJobType(Locator);

                        Repository.StoreItems(bprices);
                        jex.UpdatePrices(bprices);
                    }
                }
                catch(Exception ex)
                {
                    // A failure while loading bid prices is reported but not rethrown. The
                    // recalculation below still runs on the prices the extra already had.
                    await Locator.SendErrorAsync(ex);
                }

                jex.RecalcPrice();
                jex.RefreshJobType();
                jex.SyncAcceptedFromPrices(Locator);
                jex.RecalcPercentComplete(Locator);
                await UpdateSOV(jex, bp);
            });
        }

        public void RecalcJob()
        {
            // Starts the recalculation under Busy without waiting. RecalcJobAsync is the awaitable
            // form of the same work.
            Busy(InternalRecalcJobAsync);
        }
        public async Task RecalcJobAsync()
        {
            await Busy(InternalRecalcJobAsync);
        }

        public async Task RecalcJobPartialAsync(ICalculation calc)
        {
            // A null calculation is a no-op and never enters the busy state.
            if (calc == null) return;
            await Busy(() => InternalRecalcJobPartialAsync(calc));
        }
        private MaterialPartCalculator _calculator;
        /// <summary>
        /// True once the job's SOV documents are in the repository. LoadJobSovAsync sets it and the
        /// Job setter clears it, so EnsureJobSovLoadedAsync reloads after a job change.
        /// </summary>
        bool _sovLoaded;
        private void SetupCalculator()
        {
            // A new SOVCalculator over the current repository is made on each call. SovVM gets it
            // when present, so both always share one calculator.
            _calculator = new SOVCalculator(Repository, _sizeCache);
            if (SovVM != null)
                SovVM.Calculator = _calculator;
        }
        private async Task InternalRecalcJobAsync()
        {
            jobVM jobVm = Job;
            if (jobVm == null) return;
            // Task.Yield makes the rest run as a continuation, so the caller gets an incomplete
            // task back before any calculation work starts.
            await Task.Yield();
            SetupCalculator();
            // The SOV has to be in the repository before the calculator processes the job
            // document, or the calculator would work over missing SOV items.
            await EnsureJobSovLoadedAsync();
            await _calculator.Process(jobVm.doc);
            // Job price is recomputed from the values the calculator has just updated.
            jobVm.RecalcJobPrice();
        }

        /// <summary>
        /// Unlike the full recalculation, this neither loads the SOV nor checks for a job before
        /// calculating. The job null check only guards the final repricing.
        /// </summary>
        private async Task InternalRecalcJobPartialAsync(ICalculation calc)
        {
            await Task.Yield();
            SetupCalculator();
            await _calculator.ProcessPartial(calc);
            var job = Job;
            if (job == null) return;
            job.RecalcJobPrice();
        }

        /// <summary>
        /// Accepted (bid) and credit (estimator) prices rebuild the SOV from the bid price hierarchy,
        /// and credit prices pass the extra flag. Any other price type deletes its linked SOV price. In every
        /// case the round-price flag is copied and the whole job is recalculated afterwards.
        /// </summary>
        private async Task UpdateSOV(IJobExtra jex, jobExtraPrice bp)
        {
            if (bp.PriceType == ExtraPriceType.ACCEPTED)
            {
                // An accepted price rebuilds the SOV from its bid price. When no bid price can be
                // loaded, the SOV is left as it is.
                IBidPrice bidPrice = await LoadBidPriceHierarchyAsync(bp);
                if (bidPrice != null)
                    jex.UpdateSOV(bidPrice, Locator);
            }
            else if (bp.PriceType == ExtraPriceType.CREDIT)
            {
                IBidPrice bidPrice = await LoadBidPriceHierarchyAsync(bp);
                if (bidPrice != null)
                    jex.UpdateSOV(bidPrice, Locator, true);
            }
            else
            {
                // For any other price type, the linked SOV price is removed through the SOV view
                // model.
                ISOVPrice sov = bp.GetSOVPrice(Locator);
                if (sov != null)
                    SovVM.DeleteItem(sov, true);
            }
            // Read after the branch, so the round-price flag lands on whichever SOV price exists
            // once the rebuild or delete has run.
            var sovprice = bp.GetSOVPrice(Locator);
            if (sovprice != null)
                sovprice.RoundPrice = bp.RoundPrice;
            jobVM j = Job;
            if (j != null)
            {
                // The job reloads its own state before the full recalculation runs over it.
                j.ReloadAndRecalc(Locator);
                await InternalRecalcJobAsync();
            }
        }
        private async Task<IBidPrice> LoadBidPriceHierarchyAsync(jobExtraPrice bp)
        {
            // A price with no bid price id has no hierarchy to load and gives null.
            if (bp.bidPriceId.IsEmpty())
                return null;
            var ids = await _bidservice.LoadBidPrice(bp.bidPriceId);
            IBidPrice bidPrice = null;
            // Every returned document is stored. If several are IBidPrice, the last one in the
            // sequence is the one returned.
            foreach (var doc in ids)
            {
                Repository.StoreDocument(doc);
                if (doc is IBidPrice item)
                    bidPrice = item;
            }
            // Fallback: the related query can omit the focus doc; a direct ID fetch still resolves.
            if (bidPrice == null && ids.Any())
            {
                bidPrice = await _bidservice.LoadAsync<bidPrice>(bp.bidPriceId);
                if (bidPrice != null)
                    Repository.StoreDocument(bidPrice);
            }
            return bidPrice;
        }

        private async Task VerifyBidId(IJobExtra ex)
        {
            // A local lookup by bid number comes first. On a hit the id is set from the stored bid
            // and the service is not called; otherwise the service verifies the extra.
            if (ex.BidNo.NotEmpty())
            {
                IBid bid = Repository.Query<bid>(b => b.number == ex.BidNo).FirstOrDefault();
                if (bid != null)
                {
                    ex.BidId = bid.Id;
                    return;
                }
            }
            await _funcService.VerifyBidId(ex);
        }
        private SOVTakeoffViewModel _sovVM;
        public SOVTakeoffViewModel SovVM
        {
            // Replaced on every job change by the Job setter, which also wires its repository,
            // calculator and current job.
            get => _sovVM;
            set => Set(ref _sovVM, value);
        }
        public async Task CreateBidFromExtraAsync()
        {
            // Stops early when the user may not create bids.
            if (NotCreateAuthorized("Bids"))
                return;
            var ex = SelectedExtra;
            var job = Job;
            // Only an extra with neither a bid id nor a bid number gets a new bid, so an extra
            // already tied to a bid is never given a second one.
            if (ex != null && job != null && ex.BidId.IsEmpty() && ex.BidNo.IsEmpty())
            {
                bid bid = await CreateBidAsync();
                if (bid != null)
                {
                    ex.BidId = bid.Id;
                    ex.BidNo = bid.number;
                    // Once the bid exists, the extra records the bid and the bid is tied back to
                    // the job and this extra's id and number.
                    BidJobLink.TieBidToJobPrice(bid, job.Id, job.number, ex.Id, ex.Number);
                }
            }
        }
        public void LoadJobBids()
        {
            Busy(LoadJobBidsAsync);
        }
        public async Task LoadJobBidsAsync()
        {
            // Without view rights nothing is loaded, so the bid list stays as it was.
            if (!CanViewBids)
                return;
            var job = Job;
            if (job == null)
                return;
            BidFunctionService bservice = Locator.Current.Resolve<BidFunctionService>();
            // Bid numbers from every extra are passed along with the job id and number, so bids
            // referenced only by an extra are loaded as well.
            var bidNumbers = job.Extras.Select(e => e.BidNo);
            var bids = await bservice.JobBids(job.Id, job.number, bidNumbers);
            Repository.StoreItems(bids);
            // For users who may not edit bids, discarding edits right after storing leaves no
            // pending bid changes in the repository.
            if (!CanEditBids)
                BidSaveAuthorization.DiscardEdits(Repository);
        }

        public void CreateTeam()
        {
            Busy(CreateTeamAsync);
        }
        public void CreateJobFolders()
        {
            // The busy text is set before the work starts. The task is not awaited here, and
            // CreateJobFoldersAsync clears the text when the work ends.
            BusyText = "Creating job folders…";
            CreateJobFoldersAsync();
        }

        private async Task CreateJobFoldersAsync()
        {
            // The finally clears the busy text even when folder creation throws.
            try { await Busy(CreateJobFoldersCore); }
            finally { BusyText = string.Empty; }
        }

        private async Task CreateJobFoldersCore()
        {
            jobVM job = Job;
            if (job == null) return;

            TeamsGraphService graph = Locator.Current.Resolve<TeamsGraphService>();
            var saved = await JobTeamsChannelService.LoadSavedFoldersAsync(Locator);
            JobFolderCreateCommandResult result = await JobFolderCreateCommand.ExecuteAsync(job, graph, saved);
            // Three outcomes: success shows the message plainly; a missing channel folder also
            // shows it plainly with Error false; any other failure prefixes "ERROR: " and sets
            // Error.
            _caller.Send(new StatusUpdateMessage()
            {
                Description = result.Succeeded || result.ChannelFolderMissing ? result.Message
                    : "ERROR: " + result.Message,
                Duration = TimeSpan.FromSeconds(30),
                Error = !result.Succeeded && !result.ChannelFolderMissing
            });
        }

        public async Task<business> GetFullCustomer(businessRecord r)
        {
            // Loads the full customer document by the record's id.
            return await _customerService.Load(r.Id);
        }
        public async Task OpenTeamsChannel()
        {
            jobVM j = Job;
            if (j != null)
            {
                TeamsGraphService tm = Locator.Current.Resolve<TeamsGraphService>();
                // When both the team and channel ids are stored, the channel opens directly with
                // no lookup.
                if (j.TeamChannelId.NotEmpty() && j.TeamId.NotEmpty())
                    await tm.OpenChannel(j.TeamId, j.TeamChannelId);
                else
                {
                    // Otherwise the channel is looked up by job number. When it is found, its
                    // channel id and name and its team id are written back onto the job, with null
                    // values stored as empty strings.
                    Channel channel = await tm.LookupChannel(j.number);
                    if (channel != null)
                    {
                        tm.OpenChannel(channel);
                        j.TeamChannelId = channel.Id ?? string.Empty;
                        j.TeamChannelName = channel.DisplayName ?? string.Empty;
                        Team team = await tm.GetTeam(channel);
                        if (team != null)
                            j.TeamId = team.Id ?? string.Empty;
                    }
                }
            }
        }
        public async Task CreateTeamAsync()
        {
            jobVM j = Job;
            // Nothing is created for a job that already has a channel.
            if (j == null || TeamsChannelLogic.JobAlreadyHasChannel(j))
                return;

            string displayName = null;
            businessRecord b = j.customer;
            if (b != null)
            {
                business full = await GetFullCustomer(b);
                // The team display name prefers the full customer's abbreviation, then its
                // nickname, then its name; IfEmpty moves on when a value is empty. If the full
                // customer cannot be loaded, the record's nickname or name is used. With no
                // customer at all, the name stays null.
                displayName = full != null
                    ? full.abbreviation.IfEmpty(full.nickname.IfEmpty(full.name))
                    : b.Nickname ?? b.Name;
            }

            TeamsChannelCreateResult result = await TeamsChannelWorkflow.PromptAndCreateAsync(j, Locator, displayName);
            // A cancelled prompt ends here without any status message.
            if (result.Cancelled)
                return;

            // On success a warning from the workflow takes the place of the default "created"
            // text. On failure the workflow's error is shown, otherwise a default "not created"
            // text.
            if (result.Succeeded)
                _caller.Send(new StatusUpdateMessage()
                {
                    Description = result.Warning ?? "Team " + j.number + " Created",
                    Duration = new TimeSpan(0, 0, 30)
                });
            else
                _caller.Send(new StatusUpdateMessage()
                {
                    Description = "ERROR: " + (result.Error ?? "Team " + j.number + " Not Created"),
                    Duration = new TimeSpan(0, 0, 30),
                    Error = true
                });
        }
        public void ReloadJobWorkdOrders()
        {
            // Clearing the flag first makes the load below fetch again instead of returning early.
            workordersLoaded = false;
            LoadJobWorkdOrders();
        }
        public void LoadJobWorkdOrders()
        {
            Busy(LoadJobWorkdOrdersAsync);
        }
        /// <summary>
        /// Set only after the results are assigned. A search that throws leaves it false, so the
        /// next load tries again.
        /// </summary>
        bool workordersLoaded = false;
        List<workorder> _workorders;
        public async Task LoadJobWorkdOrdersAsync()
        {
            jobVM j = Job;
            if (j != null)
            {
                if (workordersLoaded)
                    return;

                // Searches by job number with only work orders switched on, then keeps the results
                // that convert to workorder.
                QueryResults<workorder> workorders = (await Locator.Current.Resolve<SearchService>().Search(j.number, new SearchTypes() { WOs = true })).SafeConvert<workorder>();
                SetWorkdOrders(workorders.Items);
                workordersLoaded = true;
            }
        }
        private void SetWorkdOrders(IEnumerable<workorder> shippers)
        {

            // A new list is made on each call, so the property gets a new reference and bindings
            // refresh.
            List<workorder> vms = shippers.ToList();
            WorkdOrders = vms;

        }
        public List<workorder> WorkdOrders
        {
            get => _workorders;
            private set => Set(ref _workorders, value);
        }
        public void ReloadJobPurchases()
        {
            purcahsesLoaded = false;
            LoadJobPurchases();
        }
        public void LoadJobPurchases()
        {
            Busy(LoadJobPurchasesAsync);
        }
        bool purcahsesLoaded = false;
        List<purchaseorder> _purcahses;
        public async Task LoadJobPurchasesAsync()
        {
            jobVM j = Job;
            if (j != null)
            {
                // Already-loaded purchases return early. ReloadJobPurchases clears the flag to
                // force a new search.
                if (purcahsesLoaded)
                    return;
                var result = await Locator.Current.Resolve<SearchService>().Search(j.number, new SearchTypes() { POs = true });
                IList<purchaseorder> pos = result.SafeConvert<purchaseorder>().Items;
                SetPurchases(pos);
                purcahsesLoaded = true;
            }
        }
        private void SetPurchases(IEnumerable<purchaseorder> pos)
        {

            List<purchaseorder> vms = pos.ToList();
            Purchases = vms;
        }

        public async Task OpenPO(IPurchaseOrder b)
        {
            if (b != null)
                await Busy(b.OpenPOAsync(_caller));
        }

        public async Task OpenShipper(IShipper b)
        {
            if (b != null)
                await Busy(b.OpenShipperAsync(_caller));
        }
        public async Task OpenWO(workorder b)
        {
            if (b != null)
                await Busy(b.OpenWOAsync(_caller));
        }
        public List<purchaseorder> Purchases
        {
            get => _purcahses;
            private set => Set(ref _purcahses, value);
        }
        public void ReloadJobShippers()
        {
            shippersLoaded = false;
            LoadJobShippers();
        }
        public void LoadJobShippers()
        {
            Busy(LoadJobShippersAsync);
        }
        bool shippersLoaded = false;
        List<shipper> _shippers;
        public async Task LoadJobShippersAsync()
        {
            jobVM j = Job;
            if (j != null)
            {
                // Guarded the same way as work orders and purchases: once loaded, the shippers are
                // not searched again until a reload clears the flag.
                if (shippersLoaded)
                    return;
                IList<shipper> shippers = (await Locator.Current.Resolve<SearchService>().Search(j.number, new SearchTypes() { Shippers = true })).SafeConvert<shipper>().Items;
                SetShippers(shippers);
                shippersLoaded = true;

            }
        }
        private void SetShippers(IEnumerable<shipper> shippers)
        {

            List<shipper> vms = shippers.ToList();
            Shippers = vms;

        }
        public List<shipper> Shippers
        {
            get => _shippers;
            private set => Set(ref _shippers, value);
        }
        public void ReloadJobLabor()
        {
            laborLoaded = false;
            LoadJobLabor();
        }
        public void LoadJobLabor()
        {
            Busy(LoadJobLaborAsync);
        }
        bool laborLoaded = false;
        public async Task LoadJobLaborAsync()
        {
            jobVM j = Job;
            if (j != null)
            {
                if (laborLoaded)
                    return;
                // Labor for the job number is requested with a default DateRange. The flag is set
                // only after SetLabor succeeds.
                SetLabor(await Locator.Current.Resolve<LaborService>().LoadJobLabor(new DateRange(), j.number));

                laborLoaded = true;

            }
        }


        public void NewNote()
        {
            jobVM job = Job;
            // A note is added only when a job is loaded. AddNote also requires create rights.
            if (job != null)
                AddNote(job.doc);
        }
        public void DeleteNote()
        {
            string uid = User().Id;
            jobVM job = Job;
            jobNote row = CurrentNote;
            // A note is deleted only when it belongs to the open job and was created by the
            // current user. Any other selection is ignored.
            if (job != null && row != null && job.Id == row.jobId && row.createdById == uid)
                Repository.Delete(row);
        }
        private jobNote _currentNote;
        public jobNote CurrentNote { get => _currentNote; set => Set(ref _currentNote, value); }
        /// <summary>
        /// Kept so DeleteRegistrations can leave the same update group that RegisterForUpdates
        /// joined.
        /// </summary>
        private GroupSync updates;
        private object _selectedContact;
        public object SelectedContact { get => _selectedContact; set => Set(ref _selectedContact, value); }
        private IBidVM _selectedBid;
        private DocumentSet<IBidVM> _jobBids;
        private List<JobLabor> _labor;
        private object _currentTab;
        public object CurrentTab
        {
            get => _currentTab;
            set
            {
                // Labor loads when a tab headed "Labor" is selected. Later selections return at
                // once because laborLoaded stays set until a reload.
                if (Set(ref _currentTab, value))
                {
                    if (_currentTab is TabItem item && (string)item.Header == "Labor")
                        LoadJobLabor();
                }
            }
        }
        private void SetLabor(IEnumerable<JobLabor> labor)
        {

            List<JobLabor> vms = labor.ToList();
            Labor = vms;

        }
        public List<JobLabor> Labor
        {
            get => _labor;
            private set => Set(ref _labor, value);
        }
        public void CreateBid()
        {
            Busy(CreateBidAsync);
        }
        public async Task<bid> CreateBidAsync()
        {
            var job = Job;
            if (job != null)
            {
                // A null bid from MakeBidAsync ends here with null. Otherwise default rates are
                // set before the bid is stored, so the stored bid already has them.
                bid bid = await job.MakeBidAsync(_caller);
                if (bid != null)
                {
                    await bid.SetDefaultRates(Locator);
                    Repository.StoreItem(bid);
                    return bid;
                }
            }
            return null;
        }
        public void CreateJobExtra()
        {
            MakeJobExtraAsync();
        }
        private async Task MakeJobExtraAsync()
        {
            // Checks create rights, then the selected bid, then the job, and stops at the first
            // one missing.
            if (NotCreateAuthorized("Jobs"))
                return;
            var b = SelectedBid;
            if (b == null)
                return;
            var job = Job;
            if (job == null)
                return;
            jobExtra ex = NewJobExtra(b);
            if (ex == null)
                return;
            // Only users who may save bids mark the bid awarded and link it to the new extra.
            // NewJobExtra has already made its own link.
            if (CanEditBids)
            {
                b.Status = BidStatus.AWARDED;
                BidJobLink.TieBidToJobPrice(b, job.Id, job.number, ex.Id, ex.Number);
            }
            try
            {
                // The save runs at once inside an explicit busy scope. Its errors are reported,
                // and the busy count is released in finally either way.
                AddBusy();
                await Save();
            }
            catch (Exception ex2)
            {
                await Locator.SendError(ex2);
            }
            finally
            {
                RemoveBusy();
            }

        }
        public async Task MakeBidFolder()
        {
            IBidVM bid = SelectedBid;
            if (bid != null)
            {
                LocalSettings settings = Locator.Current.LocalSettings();
                FolderSearchService fserv = new FolderSearchService();
                // The job folder is searched under the configured search location by job number,
                // with empty strings when either is missing.
                DirectoryInfo jobFolder = await fserv.FindJobAsync(settings.SearchFolderLocation ?? string.Empty, Job?.number ?? string.Empty);
                if (jobFolder != null && jobFolder.Exists)
                {
                    // CreateSubdirectory also succeeds when the folder already exists, so repeated
                    // calls do not fail. If no job folder is found, nothing is created.
                    var extrasFolder = jobFolder.CreateSubdirectory("Extras");
                    extrasFolder?.CreateSubdirectory(bid.number);
                }
            }
        }
        /// <summary>
        /// Same folder creation as MakeBidFolder, but for a given bid instead of the selected one.
        /// </summary>
        public async Task MakeBidFolderIntoExtra(bid b)
        {
            LocalSettings settings = Locator.Current.LocalSettings();
            FolderSearchService fserv = new FolderSearchService();
            DirectoryInfo jobFolder = await fserv.FindJobAsync(settings.SearchFolderLocation ?? string.Empty, Job?.number ?? string.Empty);
            if (jobFolder != null && jobFolder.Exists)
            {
                var extrasFolder = jobFolder.CreateSubdirectory("Extras");
                extrasFolder?.CreateSubdirectory(b.number);
            }
        }
        private jobVM _job;
        private JobFunctionService _funcService;
        private BusinessFunctionService _customerService;
        private DocumentSet<jobBilling> _billings;
        private DocumentSet<jobExtra> _extras;
        private DocumentSet<business> _customers;
        private jobBillingVM _selectedBilling;
        private jobExtra _selectedExtra;
        private jobChangeOrderVM _selectedcontract;
        private DocumentSet<jobSubmittal> _submittals;
        private MapService _maps;
        public jobVM Job
        {
            get
            {
                return _job;
            }
            set
            {
                // All the work below runs only when the job actually changes, since Set reports
                // whether the value differed.
                if (Set(ref _job, value))
                {
                    ContractImportMessage = null;
                    // Clearing the flag makes the next full recalculation load this job's SOV
                    // again.
                    _sovLoaded = false;
                    SetDisplayName("Job Info: " + _job?.number);
                    RaisePropertyChanged("Contacts");
                    RaisePropertyChanged("ContactLinks");
                    if (_job != null)
                        SetJobFolder(_job);
                    // SetupCalculator runs before the new SovVM is resolved, so the calculator is
                    // handed to the new view model explicitly just below.
                    SetupCalculator();
                    // The SOV view model is resolved by the job id, or by the key "Default" when
                    // no job is loaded.
                    SovVM = Locator.GetInstance<SOVTakeoffViewModel>(_job?.Id ?? "Default");
                    SovVM.Repository = Repository;
                    SovVM.Calculator = _calculator;
                    SovVM.CurrentJob = _job;
                    // Relay commands are notified directly. InvalidateRequerySuggested also asks
                    // WPF to re-query commands bound through CommandManager.
                    NotifyCommandsCanExecuteChanged();
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }
        public void OpenBidFolder()
        {
            IBidVM bid = SelectedBid;
            // Opens the selected bid's folder under Busy. ShowIfNotOpened is applied to the open
            // task.
            if (bid != null)
                Busy(bid.OpenFolderAsync(Locator).ShowIfNotOpened(Locator));
        }
        public void OpenMap()
        {
            IHaveAddress j = Job;
            // Each map action uses the job's address and does nothing without a job.
            if (j != null)
                _maps.OpenMap(j.address);
        }
        public async Task OpenMapDistance()
        {
            var job = Job;
            IHaveAddress j = job;
            if (j != null)
            {
                Company company = await Company();
                // The company address is cloned and used as the route's start, with the job's
                // address as the destination.
                _maps.OpenMapDistance(company.CloneAddress(), j.address);
            }

        }
        public void OpenMapCityHall()
        {
            IHaveAddress j = Job;
            if (j != null)
                _maps.OpenMapCityHall(j.address);
        }


        public void OpenBid(IBid b)
        {
            // The bid must not be null here; the parameterless overload checks the selection
            // before calling this.
            Busy(b.OpenBidAsync(_caller, Locator));
        }
        public async Task OpenBid(IJobExtra ex)
        {
            // An extra with a null bid number is skipped. Any other value, empty included, still
            // tries to open a bid.
            if (ex.BidNo != null)
                await ex.OpenBidAsync(_caller, Locator);
        }
        public void OpenBid()
        {
            IBid b = SelectedBid;
            if (b != null)
                OpenBid(b);
        }
        public void OpenJobTakeoff()
        {
            IJob job = Job;
            if (job != null)
                Busy(job.OpenJobTakeoffAsync(_caller, Locator));
        }
        public decimal BidsSumTotal
        {
            get
            {
                DocumentSet<IBidVM> jobBids = JobBids;
                if (jobBids == null)
                    return 0.0m;

                // Sums DisplayPrice over the loaded bids, or 0 before JobBids is set.
                // SetupAutoRefreshTotals raises this when any bid's DisplayPrice changes.
                return jobBids.Sum(b => b.DisplayPrice);
            }
        }
        public decimal BidsCount
        {
            get
            {
                DocumentSet<IBidVM> jobBids = JobBids;
                // A count returned as decimal, 0 while no bids are loaded.
                return jobBids is null ? 0 : jobBids.Count();

            }
        }
        public DocumentSet<IBidVM> JobBids
        {
            get => _jobBids;
            set => Set(ref _jobBids, value);
        }
        public void AddCustomer()
        {
            // Without create rights on jobs, no customer dialog opens.
            if (!CanCreate)
                return;
            if (Job != null)
            {
                // The new business is flagged as a customer and given an id up front. It is stored
                // as new and set on the job only when the dialog is confirmed; cancelling leaves
                // the repository untouched.
                business newBusiness = new business();
                newBusiness.IsCustomer = true;
                newBusiness.SetNewId();
                CustomerEditorViewModel vm = Locator.Current.CustomersVM();
                ContactCommunicationEditor contactView = new ContactCommunicationEditor
                {
                    SearchVisible = false,
                    DataContext = vm
                };
                vm.Prospect = newBusiness;
                DialogViewModel.ShowViewOkCancel(contactView, Locator,
                    () =>
                    {
                        Repository.StoreNew(newBusiness);
                        Job.SetCustomer(new businessLink(newBusiness));
                    });

            }

        }
        public void EditCustomer()
        {
            if (Job != null)
            {
                // The loaded customer is edited in place through the same editor. With no customer
                // on the job, no dialog opens.
                business customer = Job.Customer();
                if (customer == null)
                    return;
                CustomerEditorViewModel vm = Locator.Current.CustomersVM();
                ContactCommunicationEditor contactView = new ContactCommunicationEditor
                {
                    SearchVisible = false,
                    DataContext = vm
                };
                vm.Prospect = customer;
                DialogViewModel.ShowViewOk(contactView, Locator);
            }

        }
        public void UpdateCustomer()
        {
            jobVM job = Job;
            if (job == null)
                return;
            job.UpdateCustomer();
        }
        public IEnumerable<contact> Contacts
        {
            get
            {
                var job = Job;
                // Empty when there is no job or the job has no customer.
                return job?.Customer()?.Contacts ?? Enumerable.Empty<contact>();
            }
        }
        public IEnumerable<contactLink> ContactLinks() => Contacts.Select(c => new contactLink(c));

        public void NewJobContact()
        {
            jobVM job = Job;
            if (job != null)
            {
                contactLink newCon = new contactLink();
                // A blank contact link is added straight to the job's contacts for the user to
                // fill in.
                job.Contacts.Add(newCon);
            }
        }

        public void RemoveJobContact()
        {
            // Only a contactLink selection that is in this job's contact list is removed.
            if (SelectedContact is contactLink item)
            {
                jobVM job = Job;
                if (job != null && job.Contacts.Contains(item))
                    job.Contacts.Remove(item);
            }
        }
        public DocumentSet<jobBilling> Billings
        {
            get => _billings;
            private set => Set(ref _billings, value);

        }
        public DocumentSet<jobSubmittal> Submittals
        {
            get => _submittals;
            private set => Set(ref _submittals, value);
        }

        private DocumentSet<jobChangeOrderVM> _changeorders;
        public DocumentSet<jobChangeOrderVM> ChangeOrders
        {
            get => _changeorders;
            private set => Set(ref _changeorders, value);
        }

        public DocumentSet<jobExtra> Extras
        {
            get => _extras;
            private set => Set(ref _extras, value);
        }
        private DocumentSet<jobNote> _notes;
        public DocumentSet<jobNote> Notes
        {
            get => _notes;
            private set => Set(ref _notes, value);
        }

        public void FillZipCode()
        {
        }
        public void NewJobBilling()
        {
            jobVM j = Job;
            if (j == null)
                return;
            jobBilling jb = new jobBilling();
            jb.SetNewId();
            jb.jobId = j.Id;
            // Manual-entry billings start with just an id and the job id before they are stored as
            // new.
            jb.IsManualEntry = true;
            Repository.StoreNew(jb);
        }

        public void ImportBillingFromContractPdf(string pdfPath, string fileName)
        {
            Busy(() => ImportBillingFromContractPdfAsync(pdfPath, fileName));
        }

        public async Task ImportBillingFromContractPdfAsync(string pdfPath, string fileName)
        {
            var job = Job;
            // A missing job, a blank path or a file that no longer exists ends the import
            // silently, and so does an empty file or a null billing.
            if (job == null || pdfPath.IsEmpty() || !System.IO.File.Exists(pdfPath))
                return;
            byte[] pdf = await System.IO.File.ReadAllBytesAsync(pdfPath);
            if (pdf.Length == 0)
                return;
            ImportBillingService service = Locator.Resolve<ImportBillingService>();
            if (service == null)
                return;
            var billing = await service.ExtractFromContractPdf(job.Id, pdf, fileName);
            if (billing == null)
                return;
            // Replace any previously imported package with the same invoice number.
            foreach (var old in Billings.Where(b => b.InvoiceNumber == billing.InvoiceNumber).ToList())
                Repository.Delete(old);
            var stored = Repository.StoreItem(billing);
            if (stored != null)
            {
                stored.AcceptChanges();
                // The selection moves to the stored copy through its view model, not to the
                // billing returned by the service.
                SelectedBilling = Locator.ResolveVM<jobBillingVM>(stored);
            }
            // Recalc so PercentComplete/Discount reflect the (replaced) package immediately.
            await InternalRecalcJobAsync();
        }

        public void RemoveJobBilling()
        {
            jobBillingVM current = SelectedBilling;
            if (current != null)
            {
                // The billing is deleted and the selection cleared before the job is recalculated
                // without waiting.
                Repository.Delete(current.doc);
                SelectedBilling = null;
                RecalcJob();
            }
        }

        public void NewJobContract()
        {
            jobVM j = Job;
            if (j == null)
                return;
            jobChangeOrder jco = new jobChangeOrder();
            // Like manual billings, a new contract starts with only an id and the job id.
            jco.SetNewId();
            jco.jobId = j.Id;
            Repository.StoreNew(jco);
        }

        public void ImportChangeOrderFromContractPdf(string pdfPath, string fileName)
        {
            BusyText = "Processing contract PDF…";
            // The returned task is discarded, so this method returns before the import ends. The
            // busy text is cleared by the core method.
            _ = ImportChangeOrderFromContractPdfCore(pdfPath, fileName);
        }

        async Task ImportChangeOrderFromContractPdfCore(string pdfPath, string fileName)
        {
            try
            {
                // The import runs under LongBusy with 800 as its second argument. The finally
                // clears the busy text whether the import succeeds or throws.
                await LongBusy(() => ImportChangeOrderFromContractPdfAsync(pdfPath, fileName), 800);
            }
            finally
            {
                BusyText = string.Empty;
            }
        }

        public async Task ImportChangeOrderFromContractPdfAsync(string pdfPath, string fileName)
        {
            // Capture the job this import was started for. If the user navigates to another job
            // while the import runs, the result must not be written into whatever job is now open.
            jobVM importJob = Job;
            // The repository is captured for the same reason as the job, so stores and deletes go
            // into the repository of the job the import began with.
            Calteto.Repository.IRepository repository = Repository;
            ContractImportMessage = null;
            try
            {
                if (importJob == null)
                    throw new InvalidOperationException("Open a job before importing a contract PDF.");
                byte[] pdf = await System.IO.File.ReadAllBytesAsync(pdfPath);
                // Ids of the job's change orders are read from a strict reload before the import
                // and passed to the workflow. After the import, the same load is passed again as a
                // delegate.
                string[] contractIds = ((await _funcService.LoadJobBillingStrict(importJob.Id)).OfType<jobChangeOrder>().Where(contract => contract.jobId == importJob.Id).Select(contract => contract.Id)).ToArray();
                ContractPdfImportResult result = await ContractPdfImportWorkflow.ImportAsync(
                    importJob.Id,
                    importJob.number ?? string.Empty,
                    pdf,
                    fileName,
                    () => Locator.Resolve<ImportChangeOrderService>().ExtractFromContractPdf(importJob.Id, pdf, fileName),
                    (contract, isNew) =>
                    {
                        // A new contract is stored as new. For an existing one, any other change
                        // order of the same job with the same CONumber is deleted first, then the
                        // contract is stored and its changes accepted. For example, an import with
                        // CONumber 3 replaces a different stored change order also numbered 3. An
                        // empty CONumber deletes nothing.
                        if (isNew)
                            return repository.StoreNew(contract);
                        if (contract.CONumber.NotEmpty())
                            foreach (var old in repository.Query<jobChangeOrder>(c => c.jobId == importJob.Id && c.CONumber == contract.CONumber && c.Id != contract.Id).ToList())
                                repository.Delete(old);
                        var saved = repository.StoreItem(contract);
                        saved.AcceptChanges();
                        return saved;
                    },
                    async attachment =>
                    {
                        // A thumbnail is set before the attachment upload. A failed upload throws,
                        // so the thumbnail is saved only after the attachment itself has been
                        // saved.
                        IAttachmentService service = Locator.Resolve<IAttachmentService>();
                        service.SetThumbnail(attachment);
                        if (!await service.SaveAttachment(attachment))
                            throw new InvalidOperationException("The contract PDF attachment upload failed.");
                        await service.SaveThumbnail(attachment);
                    },
                    contractIds,
                    async () => (await _funcService.LoadJobBillingStrict(importJob.Id)).OfType<jobChangeOrder>().ToArray());
                // Each error collected by the workflow is reported on its own. None of them stops
                // the method.
                foreach (Exception ex in result.Errors)
                    await Locator.SendErrorAsync(ex);
                // The user already switched to another job - the contract was saved against the
                // job it was imported for, so don't touch the (different) current job's view.
                if (Job != importJob)
                    return;
                ContractImportMessage = result.Message;
                // The matching view model from ChangeOrders is preferred. A new view model wraps
                // the contract when the set does not contain it yet.
                SelectedContract = ChangeOrders.FirstOrDefault(c => c.Id == result.Contract.Id) ?? new jobChangeOrderVM(result.Contract, Locator);
                SelectedContract.AttachmentsRefreshView();
                RaisePropertyChanged(nameof(ChangeOrders));
                // The job is fully recalculated so totals include the imported contract.
                await InternalRecalcJobAsync();
            }
            catch
            {
                // A fallback message is set only when the user is still on the same job and no
                // message has been set. The exception is then rethrown to the caller.
                if (Job == importJob && ContractImportMessage == null)
                    ContractImportMessage = "Contract PDF import could not finish. Keep the original PDF, check the error details, and review the Contracts grid before retrying.";
                throw;
            }
        }

        public void RemoveJobContract()
        {
            // With no selection nothing happens. Otherwise the contract is deleted, the selection
            // cleared and the job recalculated without waiting.
            jobChangeOrderVM current = SelectedContract;
            if (current == null)
                return;
            Repository.Delete(current.doc);
            SelectedContract = null;
            RecalcJob();
        }

        public decimal JobExtrasSum
        {
            get
            {
                DocumentSet<jobExtra> extras = Extras;
                // Sum of extra prices, 0 before Extras exists. SetupAutoRefreshTotals raises this
                // when any extra's Price changes.
                return extras == null ? 0.0m : extras.Sum(e => e.Price);
            }
        }
        public decimal JobBillingsSum
        {
            get
            {
                DocumentSet<jobBilling> billings = Billings;
                // Sum of billing amounts, 0 before Billings exists. It is raised when any
                // billing's Amount changes.
                return (billings == null) ? 0.0m : billings.Sum(e => e.Amount);
            }
        }
        public int JobExtrasCount => Extras?.Count ?? 0;
        public int JobBillingsCount => Billings?.Count ?? 0;
        public DocumentSet<business> Customers => _customers;
        public business CurrentCustomer
        {
            get
            {
                // The customer is resolved from the cache by the id of the job's customer record.
                if (Job == null)
                    return null;
                return Customer(Job.customer);
            }
            set
            {
                if (Job == null)
                    return;
                // The setter writes the customer straight onto the job and raises both the
                // customer and its contacts, since CustomerContacts reads CurrentCustomer.
                Job.customer = value;
                RaisePropertyChanged("CurrentCustomer");
                RaisePropertyChanged("CustomerContacts");
            }
        }

        /// <summary>
        /// Reads the set that Load creates, so it has to be called after Load.
        /// </summary>
        public IEnumerable<businessRecord> GetCustomers() => _customers.Select(c => (businessRecord)c);
        public IEnumerable<contactRecord> CustomerContacts => CurrentCustomer?.Contacts.AsRecords() ?? Enumerable.Empty<contactRecord>();
        private business Customer(businessRecord link)
        {
            if (link == null)
                return null;
            return Locator.CacheItem<business>(link.Id);
        }
        public async Task Load()
        {
            // The customer set is a live view of the business cache, filtered to IsCustomer, built
            // before LoadAsync runs.
            _customers = Locator.Cache<business>().Connect().Filter(b => b.IsCustomer).DocumentSet();
            await Busy(LoadAsync);
        }
        public override void Dispose()
        {
            // Releases the customer set made in Load before the base class cleans up.
            _customers.Dispose();
            base.Dispose();
        }
        public async Task FillInfoFromBasePrice()
        {
            IJob j = Job;
            // Uses the job's base price extra. With no job or no base price nothing happens, and
            // with no bid behind it the job is left unchanged.
            jobExtra basePrice = j?.GetBasePrice(Locator);
            if (basePrice == null)
                return;
            IBid bid = await basePrice.GetBidAsync(Locator);
            if (bid != null)
                j.FillJobInfo(bid);
        }
        public override bool CanSave => IsEditAuthorized("Jobs") && !IsBusy;
        /// <summary>
        /// In design mode all bid flags are true, so the designer shows every control.
        /// </summary>
        public bool CanViewBids => IsInDesignMode || BidSaveAuthorization.MayView(User());
        public bool CanEditBids => IsInDesignMode || BidSaveAuthorization.MaySave(User());
        /// <summary>
        /// Read-only means the user may see bids but not save them.
        /// </summary>
        public bool BidsReadOnly => CanViewBids && !CanEditBids;
        /// <summary>
        /// Creating bids needs both create rights on bids and the right to save them.
        /// </summary>
        public bool CanCreateBids => IsInDesignMode || (IsCreateAuthorized("Bids") && CanEditBids);
        public bool HideNewBid => !CanCreateBids;
        public bool HideSave => NotEditAuthorized("Jobs");
        public bool CanCreate => IsCreateAuthorized("Jobs");
        public bool CanNewJobExtra => CanCreate;
        public void NewJobExtra()
        {
            if (_job != null)
                AddExtra(_job.doc);
        }
        /// <summary>
        /// Returns the new extra, or null when there is no job, the user may not create, or the bid
        /// cannot be turned into an extra. In that last case the extra is deleted again.
        /// </summary>
        public jobExtra NewJobExtra(IBidVM b)
        {
            if (_job == null)
                return null;
            jobExtra ex = AddExtra(_job.doc);
            if (ex == null)
                return null;
            ex.BidId = b.Id;
            ex.BidNo = b.number;
            // The accepted price wins when it is above zero; otherwise the display price is used.
            // For example, accepted 0 and display 1200 gives 1200.
            if (b.AcceptedPrice > 0.0m)
                ex.Price = b.AcceptedPrice;
            else
                ex.Price = b.DisplayPrice;
            ex.Accepted = true;
            UserLink estimator = BidJobLink.EstimatorCopy(b);
            if (estimator != null)
                ex.estimator = estimator;
            ex.JobType = b.jobType;
            // The FOB price is copied only when the job type contains both "FOB" and "Install";
            // Contains here is case-sensitive.
            if (ex.JobType.NotEmpty() && ex.JobType.Contains("FOB") && ex.JobType.Contains("Install"))
                ex.FobPrice = b.FobPrice;
            // A recalculation is started without waiting, and a new calculator is made before
            // MakeIntoJobExtra uses it.
            RecalcJob();
            SetupCalculator();
            if (!b.MakeIntoJobExtra(ex, _calculator))
            {
                Repository.Delete(ex);
                RecalcJob();
                return null;
            }
            BidJobLink.TieBidToJobPrice(b, _job.doc.Id, _job.doc.number, ex.Id, ex.Number);
            return ex;
        }
        private jobExtra AddExtra(job j)
        {
            if (!CanCreate)
                return null;
            IRepository repository = Repository;
            // The next extra number is worked out from the extras currently in the Extras set.
            List<jobExtra> existing = Extras.ToList();
            jobExtra ex = new jobExtra();
            ex.SetNewId();
            ex.DateCreated = DateTime.Now.Date;
            ex.jobId = j.Id;
            // Each new extra is dated today with no time part and starts in status NEW.
            ex.Status = JobStatus.NEW;
            ex.Number = JobManagerLogic.NextExtraNumber(existing);
            repository.StoreNew(ex);
            // A new sorter puts the added extra in its sorted place, and the job's totals are
            // refreshed.
            extrasSort.OnNext(new ExtraSorter());
            Job?.RefreshTotals();
            return ex;
        }
        private jobNote AddNote(job j)
        {
            // Returns null without create rights. Otherwise a new note tied to the job is stored
            // as new.
            if (!CanCreate)
                return null;
            IRepository repository = Repository;
            jobNote note = new jobNote();
            note.SetAsNew();
            note.jobId = j.Id;
            repository.StoreNew(note);
            return note;
        }
        public IBidVM SelectedBid
        {
            get => _selectedBid;
            set
            {
                Set(ref _selectedBid, value);
                // Commands are notified on every assignment, even when Set finds the value
                // unchanged, because several CanExecute checks read SelectedBid.
                NotifyCommandsCanExecuteChanged();
            }
        }
        public jobBillingVM SelectedBilling { get => _selectedBilling; set => Set(ref _selectedBilling, value); }
        public jobChangeOrderVM SelectedContract
        {
            get => _selectedcontract;
            set
            {
                Set(ref _selectedcontract, value);
                NotifyCommandsCanExecuteChanged();
            }
        }
        public jobExtra SelectedExtra
        {
            get => _selectedExtra;
            set => Set(ref _selectedExtra, value);
        }
        public void DeleteJobExtra()
        {
            jobExtra current = SelectedExtra;
            if (current == null)
                return;
            // The SOV tree is deleted while the extra still exists, because DeleteJobExtraSov
            // finds it through the extra's id and sovId. Then the extra is deleted, the job's SOVs
            // refreshed and the job recalculated.
            DeleteJobExtraSov(current);
            Repository.Delete(current);
            SelectedExtra = null;
            Job?.RefreshSOVs();
            RecalcJob();
        }

        private void DeleteJobExtraSov(IJobExtra ex)
        {
            // SOVs are collected both through the extra's sovId and through jobPriceId. Duplicates
            // are removed by Id, so a SOV found both ways has its tree deleted only once.
            List<jobSOV> sovs = new List<jobSOV>();
            if (ex.sovId.NotEmpty())
            {
                jobSOV linked = Locator.CacheItem<jobSOV>(ex.sovId);
                if (linked != null)
                    sovs.Add(linked);
            }
            sovs.AddRange(Repository.Query<jobSOV>(s => s.jobPriceId == ex.Id));
            foreach (var sov in sovs.DistinctBy(s => s.Id))
                sov.DeleteSOVTree(Locator);
        }
        private void SetupAutoRefreshTotals()
        {
            // The sum notifications fire on changes to Price, Amount or DisplayPrice. The count
            // notifications fire on any change set. All of these subscribe to the sets as they
            // exist when this runs, after LoadJobAsync has built them.
            Extras.ToObservableChangeSet()
            .WhenPropertyChanged(e => e.Price)
            .Subscribe(pv => RaisePropertyChanged(nameof(JobExtrasSum)));
            Billings.ToObservableChangeSet()
            .WhenPropertyChanged(e => e.Amount)
            .Subscribe(pv => RaisePropertyChanged(nameof(JobBillingsSum)));
            Extras.ToObservableChangeSet()
            .Subscribe(pv => RaisePropertyChanged(nameof(JobExtrasCount)));
            Billings.ToObservableChangeSet()
            .Subscribe(pv => RaisePropertyChanged(nameof(JobBillingsCount)));
            // listen to Bids.DisplayPrice
            JobBids.ToObservableChangeSet()
            .WhenPropertyChanged(e => e.DisplayPrice)
            .Subscribe(pv => RaisePropertyChanged(nameof(BidsSumTotal)));
            JobBids.ToObservableChangeSet()
            .Subscribe(pv => RaisePropertyChanged(nameof(BidsCount)));
        }

        public void CopyJobId()
        {
            var job = Job;
            if (job != null)
            {
                string text = job.Id;
                // Copies only the job id to the clipboard.
                Clipboard.SetText(text);
            }
        }
        public void SetTaxInfo() => Busy(() => Job.SetTaxInfoAsync());
        /// <summary>Looks up the tax rate of the job's address and puts it on the job's rates, as the bid editor does.</summary>
        public void GetTaxRate() => Busy(async () =>
        {
            // The rate is applied only when the lookup returns a value and the job has rates. Only
            // then does a full recalculation run.
            if (await Locator.Current.LookUpTaxRate(Job?.address, "job") is { } rate && Job?.Rates is { } rates)
            {
                rates.taxRate = rate;
                await InternalRecalcJobAsync();
            }
        });
        public void CopyJobInfoToClipboard()
        {
            jobVM job = Job;
            if (job != null)
                job.CopyJobInfoToClipboard();
        }
        public async Task LoadAsync()
        {
            try
            {
                // The busy count is added before loading and released in finally, so a failed load
                // does not leave the page busy. Errors are reported, not rethrown.
                AddBusy();
                IEnumerable<business> vms = await _customerService.LoadCustomersIntoCache();
                Repository.StoreItems(vms);
                // Job types load after customers. JobTypes returns null until this completes.
                _jobTypes = await _typesService.Load();
                RaisePropertyChanged("JobTypes");
                
            }
            catch (Exception ex)
            {
                await Locator.SendErrorAsync(ex);
            }

            finally
            {
                RemoveBusy();
            }
        }
        private JobTypesService _typesService;

        private oldGlueService _gservice;
        private JobTypes _jobTypes;
        public ObservableDocumentCollection<JobType> JobTypes()
        {
            return _jobTypes?.Items;
        }
        protected override void IsBusyChanged()
        {
            base.IsBusyChanged();
            // Commands are re-queried whenever the busy state flips.
            NotifyCommandsCanExecuteChanged();
        }
        protected override void BusyChanged()
        {
            base.BusyChanged();
        }
        public async Task LoadJob(string id)
        {
            // The order matters. The job data must be loaded before update registration, history
            // and glue, since glue is loaded for every item already in the repository. Tasks and
            // scope come last because both read Job, which LoadJobAsync sets.
            await Busy<string>(LoadJobAsync, id);
            await Busy(RegisterForUpdates);
            await SetRecentHistory(id);
            await LoadGlue();

            await InitializeTasks();
            await InitializeScope();
        }
        private async Task LoadJobAsync(string id)
        {
            // Registers ReloadJobAsync as this page's refresh and switches to the job's own
            // repository before anything is stored.
            SetRefresh(ReloadJobAsync);
            Repository = Locator.Repository(id);
            job j = null;
            if (id != null)
            {
                try
                {
                    // One call returns mixed documents. The job is stored as an item and kept;
                    // everything else is stored as plain documents. When loading fails, the error
                    // is reported and no job is set, so none of the sets below are built.
                    foreach (var item in await _funcService.LoadJobBilling(id))
                    {
                        if (item is job jb)
                            j = Repository.StoreItem(jb);
                        else
                            Repository.StoreDocument(item);
                    }
                    
                }
                catch (Exception ex)
                {
                    await Locator.SendErrorAsync(ex);
                }
            }
            if (j != null)
            {
                Billings = Repository.DocumentSet<jobBilling>(b => b.jobId == id);
                // AutoRefresh re-evaluates the job-id filter when a change order's properties
                // change, and each passing document is wrapped in a jobChangeOrderVM.
                ChangeOrders = Repository.CacheConnect<jobChangeOrder>()
                    .AutoRefresh()
                    .Filter(c => c.jobId == id, true)
                    .Transform(c => new jobChangeOrderVM(c, Locator))
                    .DocumentSet();
                Submittals = Repository.DocumentSet<jobSubmittal>(c => c.jobId == id);
                SetExtras(id);
                SetNotes(j);
                SetRequirements(j);
                // The SOV is loaded before SetJob. Because the Job setter clears the loaded flag,
                // the next full recalculation loads the SOV again.
                await LoadJobSovAsync(j.Id);
                SetJob(j);
                SetJobBids(j);
                SetupAutoRefreshTotals();
                // Neither hours update is awaited. Their results reach the job and its SOVs after
                // LoadJobAsync has returned.
                UpdateJobHours(j);
                UpdateTotalJobHours(j);
            }
        }

        private async Task LoadJobSovAsync(string jobId)
        {
            foreach (var item in await _funcService.LoadJobSOV(jobId))
                Repository.StoreDocument(item);
            // Set only after every SOV document has been stored.
            _sovLoaded = true;
        }

        private async Task EnsureJobSovLoadedAsync()
        {
            // Skipped when the SOV is already loaded or no job is open.
            if (_sovLoaded)
                return;
            var j = Job;
            if (j == null)
                return;
            await LoadJobSovAsync(j.Id);
        }

        private async Task ReloadJobAsync(DateTime stamp)
        {
            job j = Job?.doc;
            if (j == null)
                return;
            // A stamp earlier than UnixEpoch is clamped up to UnixEpoch before the job reload.
            if (stamp < UnixEpoch)
                stamp = UnixEpoch;
            foreach (var item in await _funcService.LoadJob(j.Id, stamp))
            {
                // Each item is stored with its ETag. When a newer job document comes back, SetJob
                // gets that instance.
                var result = StoreItemEtag(item);
                if (result is job nj)
                    j = nj;
            }
            // If the resolved view model is the current Job, the setter changes nothing and skips
            // its rebuild.
            SetJob(j);
        }
        private void SetJob(job j)
        {
            if (j == null)
                return;
            jobVM vm = Locator.ResolveVM<jobVM>(j);
            Job = vm;
        }
        private void SetExtras(string id)
        {
            // The filter and sort come from Subjects, which do not replay earlier values. So the
            // pipeline is built first and the initial predicate and sorter are pushed only
            // afterwards. Updates are observed on the UI dispatcher.
            Extras = Repository.CacheConnect<jobExtra>()
                .Filter(extrasFilter, true)
                .ObserveOn(App.Dispatcher)
                .SortDocumentSet(extrasSort);
            extrasFilter.OnNext(je => je.jobId == id);
            extrasSort.OnNext(new ExtraSorter());
        }
        private void SetNotes(job j)
        {
            Notes = j.CacheQuery<jobNote>(n => n.jobId == j.Id, Locator);
        }

        public bool HideNoCostExtras { get => _hideNoCostExtras; private set => Set(ref _hideNoCostExtras, value); }
        private bool _hideNoCostExtras;

        public void ToggleNoCostExtras()
        {
            jobVM j = Job;
            if (j != null)
            {
                // The toggle replaces the filter: with hiding on, only the job's extras priced
                // other than 0 stay; with it off, all of them do. The sort is then pushed again.
                HideNoCostExtras = !HideNoCostExtras;
                if (HideNoCostExtras)
                    extrasFilter.OnNext(je => je.jobId == j.Id && je.Price != 0m);
                else
                    extrasFilter.OnNext(je => je.jobId == j.Id);
                extrasSort.OnNext(new ExtraSorter());
            }
        }
        public void CleanSOV()
        {
            foreach (sovPrice sov in Repository.Items<sovPrice>())
            {
                // A sovPrice with no parent, or whose parent id starts with "bid", is deleted
                // together with its subtree.
                if (sov.parentId == null || sov.parentId.StartsWith("bid"))
                    DeleteSOV(sov);
            }
        }

        private async Task UpdateJobHours(job j)
        {
            if (j != null)
            {
                var hs = Locator.Current.Resolve<JobHoursService>();
                var hours = await hs.GetHoursByPrice(j.number, DateTime.Now);
                // Job-number keys are translated before matching. A key containing "x" in any case
                // becomes the parsed extra part in upper case; any other key becomes "BASE". Each
                // extra's linked SOV then gets the hours stored under the extra's Number, through
                // SafeGet.
                Dictionary<string, JobHoursSummary> hourlist = TranslateJobKey(hours.HoursByJob);
                using (var extras = j.Extras(Locator))
                {
                    foreach (var item in extras)
                    {
                        if (item.sovId.NotEmpty())
                        {
                            var sov = Locator.CacheItem<jobSOV>(item.sovId);
                            if (sov != null)
                                sov.ActiveHours = hourlist.SafeGet(item.Number);
                        }
                    }
                }
            }
        }
        private async Task UpdateTotalJobHours(job j)
        {
            if (j != null)
            {
                var hs = Locator.Current.Resolve<JobHoursService>();
                var hours = await hs.GetHours(j.number, DateTime.Now);
                // The job gets total hours up to now for its job number.
                j.ActiveHours = hours;
            }
        }
        private string TranslateJobNumber(string num)
        {
            if (num.Contains("x", StringComparison.OrdinalIgnoreCase))
                return JobNo.parse(num).dbExtra.ToUpper();
            return "BASE";
        }
        /// <summary>
        /// Builds a new dictionary with translated keys; the values are passed through unchanged.
        /// </summary>
        private Dictionary<string, JobHoursSummary> TranslateJobKey(Dictionary<string, JobHoursSummary> hoursbyjob)
        {
            Dictionary<string, JobHoursSummary> newlist = new Dictionary<string, JobHoursSummary>();
            foreach (var item in hoursbyjob)
                newlist.Add(TranslateJobNumber(item.Key), item.Value);
            return newlist;
        }
        private void DeleteSOV(ISOV p)
        {
            if (p != null)
            {
                // Children are deleted before their parent, depth first, so no child is left
                // pointing at a deleted parent.
                foreach (var child in p.SOVChildren(Locator).FinalizeList())
                {
                    DeleteSOV(child);
                }
            }
            // A view-model wrapper is unwrapped and its document deleted through the same method.
            // Otherwise the first matching SOV interface decides which Delete runs.
            if (p is IDocumentVM dvm && dvm.Document is ISOV doc)
                DeleteSOV(doc);
            else if (p is ISOVPrice pdoc)
                pdoc.Delete(Locator);
            else if (p is ISOVGroup gdoc)
                gdoc.Delete(Locator);
            else if (p is ISOVPart spdoc)
                spdoc.Delete(Locator);
            else if (p is ISOVLink ldoc)
                ldoc.Delete(Locator);
            else if (p is ISOVNest ndoc)
                ndoc.Delete(Locator);
            else if (p is IJobSOV jdoc)
                jdoc.Delete(Locator);
        }

        private void SetJobBids(job j, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
        {
            // Bids are listed when BidJobLink matches them to the job's number, id or bid id,
            // ignoring case under the current culture by default. Each one is wrapped as a bidVM.
            JobBids = Repository.DocumentSet<bid, IBidVM>(
                b => BidJobLink.IsListedOnJob(b, j.number, j.Id, j.bidId, comparison),
                b => Locator.ResolveVM<bidVM>(b));
        }
        private IRelayCommand _createJobExtraCommand;
        private IRelayCommand _makeBidFolderCommand;
        private IRelayCommand _createBidCommand;
        private IRelayCommand _openBidCommand;
        private IRelayCommand _saveCommand;
        private IRelayCommand _createTeamCommand;
        private IRelayCommand _createJobFoldersCommand;
        private IRelayCommand _addCustomerCommand;
        private IRelayCommand _editCustomerCommand;
        private IRelayCommand _updateCustomerCommand;
        private IRelayCommand _copyJobInfoToClipboardCommand;
        private IRelayCommand _setTaxInfoCommand;
        private IRelayCommand _fillInfoFromBasePriceCommand;
        private IRelayCommand _copyJobIdCommand;
        private IRelayCommand _exportSOVCommand;
        private IRelayCommand _cleanSOVCommand;
        private IRelayCommand _hardRecalcJobPriceCommand;
        private IRelayCommand _openJobFolderCommand;
        private IRelayCommand _openJobTakeoffCommand;
        private IRelayCommand _openMapCommand;
        private IRelayCommand _openMapDistanceCommand;
        private IRelayCommand _openMapCityHallCommand;
        private IRelayCommand _openTeamsChannelCommand;
        private IRelayCommand _newJobContractCommand;
        private IRelayCommand _removeJobContractCommand;
        private TaskTabViewModel taskVM;
        private ScopeTabViewModel scopeVM;

        private async Task InitializeTasks()
        {
            var vm = Locator.Current.Resolve<TaskTabViewModel>();
            vm.Repository = Repository;
            // The task tab shares this page's repository and job and has its own save hidden.
            vm.SetDocument(Job);
            vm.ShowSave = false;
            TaskVM = vm;
            TaskVM.FindTasks();
        }
        private async Task InitializeScope()
        {
            var vm = Locator.Current.Resolve<ScopeTabViewModel>();
            // The scope tab shares the same repository and job document.
            vm.Repository = Repository;

            vm.SetDocument(Job);
            ScopeVM = vm;
        }

        public TaskTabViewModel TaskVM { get => taskVM; set => Set(ref taskVM, value); }
        public ScopeTabViewModel ScopeVM { get => scopeVM; set => Set(ref scopeVM, value); }

        private async Task LoadGlue()
        {
            var glues = await _gservice.LoadGlue(Repository.AllItems());
            Repository.StoreItems(glues);
        }
        protected async override Task RegisterForUpdates()
        {
            jobVM job = Job;
            if (job != null)
            {
                // Subscribes to the job's update group, scoped by company. The group is kept in
                // updates so DeleteRegistrations can leave it.
                updates = new GroupSync() { GroupName = "JobInfo", GroupId = job.Id, IncludeCompanyId = true };
                await JoinGroup(updates);
            }
        }
        /// <summary>
        /// Closing releases the cache but keeps the repository.
        /// </summary>
        public override bool ReleasesCacheOnClose => true;
        public override bool DropsRepositoryOnClose => false;
        protected override void CacheSync(object obj)
        {
            var job = Job;
            if (job == null)
                return;
            // Only documents of the open job are stored, and the first matching type wins. The job
            // itself is stored with its ETag.
            if (obj is jobExtra isex && isex.jobId == job.Id)
                Repository.StoreItem(isex);
            else if (obj is jobBilling ib && ib.jobId == job.Id)
                Repository.StoreItem(ib);
            else if (obj is jobNote note && note.jobId == job.Id)
                Repository.StoreItem(note);
            else if (obj is jobSOV sov && sov.jobId == job.Id)
                Repository.StoreItem(sov);
            else if (obj is sovPrice sovPrice && sovPrice.jobId == job.Id)
                Repository.StoreItem(sovPrice);
            else if (obj is sovGroup sovGroup && sovGroup.jobId == job.Id)
                Repository.StoreItem(sovGroup);
            else if (obj is sovPart sovPart && sovPart.jobId == job.Id)
                Repository.StoreItem(sovPart);
            else if (obj is job updateJob && updateJob.Id == job.Id)
                Repository.StoreItemETag(typeof(job), updateJob);

        }
        public void HardRecalcJobPrice()
        {
            // Starts the full recalculation under LongBusy with 500 as its second argument,
            // without waiting for it.
            LongBusy(InternalRecalcJobAsync, 500);
        }
        protected async override Task DeleteRegistrations()
        {
            await LeaveGroup(updates);
        }
        protected override jobVM GetCurrentJob()
        {
            return Job;
        }
        public void DeleteSubmittals(IEnumerable<jobSubmittal> sel)
        {
            foreach (jobSubmittal c in sel)
                Repository.Delete(c);
        }

        IEnumerable<UserLink> IJobExtrasScreen.UserLinks => UserLinks;
        void IJobExtrasScreen.NotifyExtraPropertyCommitted(IJobExtra extra, string property)
        {
            // A committed status or percent edit is flagged on the extra before its price and
            // percent complete are recalculated. Accepted state is synced from the prices only
            // when the prices themselves changed.
            if (property == nameof(IJobExtra.Status))
                extra.NewStatus = true;
            if (property == nameof(IJobExtra.PercentComplete))
                extra.NewPercentageComplete = true;
            extra.RecalcPrice();
            extra.RecalcPercentComplete(Locator);
            if (property == nameof(IJobExtra.Prices))
                extra.SyncAcceptedFromPrices(Locator);
        }
        async Task<IReadOnlyList<bidPrice>> IJobExtrasScreen.PreviewBidPricesAsync(string bidNo)
        {
            // A blank bid number gives an empty list without any lookup.
            if (string.IsNullOrWhiteSpace(bidNo))
                return Array.Empty<bidPrice>();
            // A temporary extra carries the bid number, so the bid id can be resolved the same way
            // as for real extras. It is never stored.
            jobExtra probe = new jobExtra { BidNo = bidNo };
            await VerifyBidId(probe);
            var raw = (await _funcService.LoadBidPrices(probe)).ToList();
            foreach (bidPrice p in raw)
                p.EnsureCalculatedJobType(Locator);
            // The prices are stored, and the stored instances are returned.
            return Repository.StoreItems(raw).ToList();
        }
        decimal IJobExtrasScreen.PreviewStatusPercent(IJobExtra extra, JobStatus? status)
        {
            var linked = FindExistingSov(extra);
            // Without a linked SOV, the extra's current percent is shown. With one, the SOV works
            // out the percent for the status being previewed.
            if (linked == null)
                return extra.PercentComplete;
            return linked.GetPercentageComplete(status.ConvertStatus(), Locator);
        }
        private jobSOV FindExistingSov(IJobExtra extra)
        {
            // The sovId link is checked first. If that misses, the first SOV whose jobPriceId is
            // the extra's id is used, and the query is disposed when the method returns.
            if (!string.IsNullOrEmpty(extra.sovId))
            {
                var linked = Locator.CacheItem<jobSOV>(extra.sovId);
                if (linked != null)
                    return linked;
            }
            using var related = Locator.CacheQuery<jobSOV>(sov => sov.jobPriceId == extra.Id);
            return related?.FirstOrDefault();
        }
        /// <summary>
        /// Each command is created on first read and reused afterwards. Creating a job extra needs
        /// create rights and a selected bid.
        /// </summary>
        public IRelayCommand CreateJobExtraCommand => _createJobExtraCommand ?? (_createJobExtraCommand = new RelayCommand(CreateJobExtra, () => CanNewJobExtra && SelectedBid != null));

        public IRelayCommand MakeBidFolderCommand => _makeBidFolderCommand ?? (_makeBidFolderCommand = new AsyncRelayCommand(MakeBidFolder, () => SelectedBid != null));

        public IRelayCommand CreateBidCommand => _createBidCommand ?? (_createBidCommand = new AsyncRelayCommand(CreateBidAsync, () => Job != null && CanCreateBids));

        public IRelayCommand OpenBidCommand => _openBidCommand ?? (_openBidCommand = new RelayCommand(OpenBid, () => SelectedBid != null));

        public IRelayCommand SaveCommand => _saveCommand ?? (_saveCommand = new AsyncRelayCommand(Save));

        public IRelayCommand CreateTeamCommand => _createTeamCommand ?? (_createTeamCommand = new RelayCommand(CreateTeam, () => Job != null));

        public IRelayCommand CreateJobFoldersCommand => _createJobFoldersCommand ?? (_createJobFoldersCommand = new RelayCommand(CreateJobFolders,
            () => JobFolderCreateCommand.CanExecute(Job)));

        public IRelayCommand AddCustomerCommand => _addCustomerCommand ?? (_addCustomerCommand = new RelayCommand(AddCustomer, () => CanCreate && Job != null));

        public IRelayCommand EditCustomerCommand => _editCustomerCommand ?? (_editCustomerCommand = new RelayCommand(EditCustomer, () => Job != null));

        public IRelayCommand UpdateCustomerCommand => _updateCustomerCommand ?? (_updateCustomerCommand = new RelayCommand(UpdateCustomer, () => Job != null));

        public IRelayCommand CopyJobInfoToClipboardCommand => _copyJobInfoToClipboardCommand ?? (_copyJobInfoToClipboardCommand = new RelayCommand(CopyJobInfoToClipboard, () => Job != null));

        public IRelayCommand SetTaxInfoCommand => _setTaxInfoCommand ?? (_setTaxInfoCommand = new RelayCommand(SetTaxInfo, () => Job != null));

        public IRelayCommand FillInfoFromBasePriceCommand => _fillInfoFromBasePriceCommand ?? (_fillInfoFromBasePriceCommand = new AsyncRelayCommand(FillInfoFromBasePrice, () => Job != null));

        public IRelayCommand CopyJobIdCommand => _copyJobIdCommand ?? (_copyJobIdCommand = new RelayCommand(CopyJobId, () => Job != null));

        public IRelayCommand ExportSOVCommand => _exportSOVCommand ?? (_exportSOVCommand = new AsyncRelayCommand(ExportSOV, () => Job != null));

        public IRelayCommand CleanSOVCommand => _cleanSOVCommand ?? (_cleanSOVCommand = new RelayCommand(CleanSOV, () => Job != null));

        public IRelayCommand HardRecalcJobPriceCommand => _hardRecalcJobPriceCommand ?? (_hardRecalcJobPriceCommand = new RelayCommand(HardRecalcJobPrice, () => Job != null));

        public IRelayCommand OpenJobFolderCommand => _openJobFolderCommand ?? (_openJobFolderCommand = new RelayCommand(OpenJobFolder, () => Job != null));

        public IRelayCommand OpenJobTakeoffCommand => _openJobTakeoffCommand ?? (_openJobTakeoffCommand = new RelayCommand(OpenJobTakeoff, () => Job != null));

        public IRelayCommand OpenMapCommand => _openMapCommand ?? (_openMapCommand = new RelayCommand(OpenMap, () => Job != null));

        public IRelayCommand OpenMapDistanceCommand => _openMapDistanceCommand ?? (_openMapDistanceCommand = new AsyncRelayCommand(OpenMapDistance, () => Job != null));

        public IRelayCommand OpenMapCityHallCommand => _openMapCityHallCommand ?? (_openMapCityHallCommand = new RelayCommand(OpenMapCityHall, () => Job != null));

        public IRelayCommand OpenTeamsChannelCommand => _openTeamsChannelCommand ?? (_openTeamsChannelCommand = new AsyncRelayCommand(OpenTeamsChannel, () => Job != null));

        public IRelayCommand NewJobContractCommand => _newJobContractCommand ?? (_newJobContractCommand = new RelayCommand(NewJobContract, () => Job != null && CanCreate));

        /// <summary>
        /// Removing a contract depends only on there being a selection, which is why the
        /// SelectedContract setter notifies commands.
        /// </summary>
        public IRelayCommand RemoveJobContractCommand => _removeJobContractCommand ?? (_removeJobContractCommand = new RelayCommand(RemoveJobContract, () => SelectedContract != null));
        private void NotifyCommandsCanExecuteChanged()
        {
            // Reading each property creates the command if it does not exist yet, so every command
            // is notified even before first use.
            CreateJobExtraCommand.NotifyCanExecuteChanged();
            MakeBidFolderCommand.NotifyCanExecuteChanged();
            CreateBidCommand.NotifyCanExecuteChanged();
            OpenBidCommand.NotifyCanExecuteChanged();
            CreateTeamCommand.NotifyCanExecuteChanged();
            CreateJobFoldersCommand.NotifyCanExecuteChanged();
            AddCustomerCommand.NotifyCanExecuteChanged();
            EditCustomerCommand.NotifyCanExecuteChanged();
            UpdateCustomerCommand.NotifyCanExecuteChanged();
            CopyJobInfoToClipboardCommand.NotifyCanExecuteChanged();
            SetTaxInfoCommand.NotifyCanExecuteChanged();
            FillInfoFromBasePriceCommand.NotifyCanExecuteChanged();
            CopyJobIdCommand.NotifyCanExecuteChanged();
            ExportSOVCommand.NotifyCanExecuteChanged();
            CleanSOVCommand.NotifyCanExecuteChanged();
            HardRecalcJobPriceCommand.NotifyCanExecuteChanged();
            OpenJobFolderCommand.NotifyCanExecuteChanged();
            OpenJobTakeoffCommand.NotifyCanExecuteChanged();
            OpenMapCommand.NotifyCanExecuteChanged();
            OpenMapDistanceCommand.NotifyCanExecuteChanged();
            OpenMapCityHallCommand.NotifyCanExecuteChanged();
            OpenTeamsChannelCommand.NotifyCanExecuteChanged();
            NewJobContractCommand.NotifyCanExecuteChanged();
            RemoveJobContractCommand.NotifyCanExecuteChanged();
        }

        public DocumentSet<jobRequirement> Requirements { get => _requirements; private set => Set(ref _requirements, value); }
        private DocumentSet<jobRequirement> _requirements;

        public jobRequirement SelectedRequirement { get => _selectedRequirement; set => Set(ref _selectedRequirement, value); }
        private jobRequirement _selectedRequirement;

        public bool CanAddToStandardRequirements
        {
            get
            {
                user current = User();
                // Only administrators may add to the standard list. AddToStandardRequirementsAsync
                // checks this again itself.
                return current != null && current.IsAdministrator();
            }
        }

        public void NewJobRequirement() => AddRequirementOfType(JobRequirementType.Material);
        public void SeedCommonRequirements()
        {
            jobVM j = Job;
            if (j == null || !CanCreate)
                return;
            // Only the common requirements missing from the current set are added. With no
            // Requirements set, an empty set is compared instead.
            var missing = JobRequirementCatalog.MissingCommon(
                j.Id,
                j.number,
                Requirements ?? DocumentSet<jobRequirement>.Empty());
            double sortNumber = NextRequirementSort();
            jobRequirement last = null;
            foreach (jobRequirement requirement in missing)
            {
                requirement.SetAsNew();
                requirement.jobId = j.Id;
                requirement.jobNumber = j.number;
                // Sort numbers continue one after another from the next free slot. If the highest
                // existing number is 4 and two are missing, they get 5 and 6. The last one added
                // is selected.
                requirement.sortNumber = sortNumber++;
                Repository.StoreNew(requirement);
                last = requirement;
            }
            if (last != null)
                SelectedRequirement = last;
        }

        public void AddMaterialRequirement() => AddRequirementOfType(JobRequirementType.Material);
        public void AddLaborRequirement() => AddRequirementOfType(JobRequirementType.Labor);
        public void AddInsuranceRequirement() => AddRequirementOfType(JobRequirementType.Insurance);
        public void AddDeadlineRequirement() => AddRequirementOfType(JobRequirementType.Deadline);
        public void AddBillingRequirement() => AddRequirementOfType(JobRequirementType.Billing);
        public void AddMiscRequirement() => AddRequirementOfType(JobRequirementType.Misc);
        public void AddOtherRequirement() => AddRequirementOfType(JobRequirementType.Other);

        public void RemoveJobRequirement()
        {
            jobVM j = Job;
            if (j == null || SelectedRequirement is not { } requirement)
                return;
            // A requirement from another job is not deleted; job ids are compared ordinally.
            if (!string.Equals(requirement.jobId, j.Id, StringComparison.Ordinal))
                return;
            Repository.Delete(requirement);
            SelectedRequirement = null;
        }

        /// <summary>
        /// Starts the async work and returns at once.
        /// </summary>
        public void AddToStandardRequirements() => AddToStandardRequirementsAsync();

        private async Task AddToStandardRequirementsAsync()
        {
            jobRequirement requirement = SelectedRequirement;
            // Missing selection and missing admin rights are each answered by an alert before any
            // loading.
            if (requirement == null)
            {
                DialogService.Alert("Select a requirement first.", "Standard Job Requirements");
                return;
            }
            user current = User();
            if (current == null || !current.IsAdministrator())
            {
                DialogService.Alert("You are not authorized to change standard job requirements.",
                    "Standard Job Requirements");
                return;
            }

            string message = null;
            await Busy(async () =>
            {
                try
                {
                    StandardJobRequirementsService standardService =
                        Locator.Current.Resolve<StandardJobRequirementsService>();
                    if (standardService == null)
                    {
                        message = "Standard Job Requirements is not available.";
                        return;
                    }
                    StandardJobRequirements standard = await standardService.Load();
                    // The standard list is tied to the company and its items ensured before it is
                    // stored in this repository.
                    standard.UseCompanyId(CompanyId());
                    standard.EnsureItems();
                    standard = Repository.StoreItem(standard);
                    // The list must be free of duplicates before anything is added.
                    if (StandardJobRequirementList.HasDuplicates(standard.Items))
                    {
                        message = "This list has duplicate requirements. Remove the duplicate " +
                                  "type and description before saving.";
                        return;
                    }
                    // A list that still has duplicates after the add has its last item removed and
                    // is not saved. Only a clean add is saved, and the result message is then
                    // shown.
                    AddToStandardResult result = StandardJobRequirementList.TryAdd(standard.Items, requirement);
                    if (result.Added && StandardJobRequirementList.HasDuplicates(standard.Items))
                    {
                        // Do not persist a duplicated list. Undo the add.
                        standard.Items.RemoveAt(standard.Items.Count - 1);
                        message = "This list has duplicate requirements. Remove the duplicate " +
                                  "type and description before saving.";
                        return;
                    }
                    if (result.Added)
                        await Repository.SaveChanges(new IDocument[] { standard });
                    message = result.Message;
                }
                catch (Exception ex)
                {
                    // A failure becomes the alert text and is also reported.
                    message = "Could not save the standard list. " + ex.Message;
                    await Locator.SendError(ex);
                }
            });
            // Show the outcome after Busy has settled.
            if (message != null)
                DialogService.Alert(message, "Standard Job Requirements");
        }
        private void AddRequirementOfType(JobRequirementType type)
        {
            jobVM j = Job;
            if (j == null || !CanCreate)
                return;

            // The catalog builds a requirement of the given type. Its job link and next sort
            // number are then set before it is stored and selected.
            jobRequirement requirement = JobRequirementCatalog.Create(j.Id, j.number, type);
            requirement.SetAsNew();
            requirement.jobId = j.Id;
            requirement.jobNumber = j.number;
            requirement.sortNumber = NextRequirementSort();
            Repository.StoreNew(requirement);
            SelectedRequirement = requirement;
        }
        private void SetRequirements(job j)
        {
            // A live query over the cache for this job's requirements.
            Requirements = j.CacheQuery<jobRequirement>(r => r.jobId == j.Id, Locator);
        }
        private double NextRequirementSort()
        {
            // Highest sort number plus one: 1, 2 and 7 give 8. An empty set and a missing set both
            // give 1.
            return (Requirements?.Select(r => r.sortNumber).DefaultIfEmpty(0).Max() ?? 0) + 1;
        }

        private Action _submittalsChanged;
        private bool _submittalsHooked;
        DocumentSet<jobSubmittal> IJobSubmittalsScreen.Submittals => Submittals;
        JobPageTabState IJobSubmittalsScreen.TabState => SubmittalsTabState;
        public string PendingSubmittalId { get; set; }
        public bool CanEditSubmittals
        {
            get
            {
                // Reads the locator's current user and checks edit rights on jobs.
                user current = Locator.Current.CurrentUser();
                return current != null && CardsAuthorization.IsEditAuthorized(current, "Jobs");
            }
        }
        event Action IJobSubmittalsScreen.OnChange
        {
            // The first subscriber adds one PropertyChanged hook that raises the event whenever
            // Submittals is replaced. Later subscribers only join the delegate, and removing one
            // detaches its handler while the hook stays.
            add
            {
                _submittalsChanged += value;
                if (_submittalsHooked)
                    return;
                _submittalsHooked = true;
                PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(Submittals))
                        _submittalsChanged?.Invoke();
                };
            }
            remove
            {
                _submittalsChanged -= value;
            }
        }
        JobSubmittalDialogViewModel IJobSubmittalsScreen.CreateSubmittalDialog(jobSubmittal existing)
        {
            // No dialog is made without a repository or a job.
            job j = Repository == null ? null : Job?.doc;
            if (j == null)
                return null;
            // A new submittal follows create rights; an existing one follows submittal edit
            // rights.
            return new JobSubmittalDialogViewModel(Repository, Locator, j, existing,
                existing == null ? CanCreate : CanEditSubmittals, null,
                () => Submittals ?? Enumerable.Empty<jobSubmittal>());
        }
        async Task IJobSubmittalsScreen.ReloadSubmittalsAsync()
        {
            if (Job == null || Repository == null)
                return;
            string id = Job.Id;
            try
            {
                // Only submittals of this job are stored from the reload. A failure is reported,
                // and listeners are notified either way.
                var items = await _funcService.LoadJobBilling(id);
                Repository.StoreItems(items.OfType<jobSubmittal>().Where(s => s.jobId == id).ToList());
            }
            catch (Exception ex)
            {
                await Locator.SendErrorAsync(ex);
            }
            _submittalsChanged?.Invoke();
        }
        void IJobSubmittalsScreen.DeleteSubmittals(IEnumerable<jobSubmittal> items)
        {
            // The selection is copied to a list before deleting, then listeners are notified.
            DeleteSubmittals(items.ToList());
            _submittalsChanged?.Invoke();
        }
    }
}
