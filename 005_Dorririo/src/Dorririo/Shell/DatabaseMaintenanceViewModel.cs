/*
 * Runs one-off database maintenance jobs from a view model. Each public job queries documents
 * through the Cards services, changes fields on them and saves them back, while it reports to a
 * scrolling text log and one or two progress bars. The log is kept in a StringBuilder; every write
 * copies it into ConsoleLog and then yields to the WPF dispatcher, so the bound text and bars can
 * repaint while the job's loop continues. Jobs that need related documents in memory load them
 * into short-lived cache repositories registered through Scratch, and ReleaseExtraCaches later
 * removes them all from the list and releases them through the Locator. Many jobs hand save tasks
 * to a TaskBuffer and flush it after their loop, and several public jobs wrap their work in
 * ResetConsole and AddBusy before it and WriteComplete and RemoveBusy after it.
 */
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;

namespace DorriRio.Shell
{
    /// <summary>
    /// Exposes maintenance jobs as public methods, along with the progress and log properties they
    /// update; the base is built with the locator that supplies services and repositories.
    /// </summary>
    public class DatabaseMaintenanceViewModel : CardsViewModelBase
    {
        /// <summary>
        /// Purchase-order service set in the constructor; most generic query and save jobs go
        /// through it, even for other document types such as bids and work scopes.
        /// </summary>
        Cards.Services.POService _poService;
        int _taskProgress = 0;
        int _taskMinimum = 0;
        int _subtaskMaximum =0 ;
        int _subtaskMinimum =0;
        int _subtaskProgress = 0;
        bool _subTaskVisible = false;
        string _consoleLog = String.Empty;
        /// <summary>
        /// Cache repositories created by the jobs; every access to this list locks the list itself.
        /// </summary>
        readonly List<Calteto.Repository.IRepository> _scratch = [];
        /// <summary>
        /// Backing text for the log; ShrinkConsole replaces this instance with a shorter one, so
        /// code must always read the field rather than keep a reference to the builder.
        /// </summary>
        StringBuilder _consoleBuilder = new StringBuilder();
        public DatabaseMaintenanceViewModel(Cards.Services.POService pos, Calteto.Repository.ILocator loc) : base(loc)
        {
            _poService = pos;
        }
        /// <summary>
        /// Registers a repository for later release and returns it unchanged, so a job can wrap its
        /// constructor call inline, as in Scratch(new CacheRepository(Locator)).
        /// </summary>
        T Scratch<T>(T repository) where T : Calteto.Repository.IRepository
        {
            lock (_scratch) { _scratch.Add(repository); }
            return repository;
        }
        public override bool ReleasesCacheOnClose => true;
        public override bool DropsRepositoryOnClose => true;
        /// <summary>
        /// Copies and empties the list under the lock, then releases each repository outside it, so
        /// the lock is not held during release calls. The result is the sum of the int values
        /// ReleaseCacheRepository returns, for example 3 + 0 + 5 = 8 for three repositories.
        /// </summary>
        public override int ReleaseExtraCaches()
        {
            List<Calteto.Repository.IRepository> snapshot;
            lock (_scratch)
            {
                snapshot = _scratch.ToList();
                _scratch.Clear();
            }
            return snapshot.Sum(r => Locator.ReleaseCacheRepository(r, true));
        }
        /// <summary>
        /// Starts at 100 so the task bar reads 0 of 100 before any job sets a real count;
        /// WriteComplete restores this value.
        /// </summary>
        int _taskMaximum = 100;
        /// <summary>
        /// Each progress property setter goes through the base Set with its backing field; jobs
        /// that assign a backing field directly bypass that call.
        /// </summary>
        public int TaskProgress { get => _taskProgress; set => Set(ref _taskProgress, value); }
        public int TaskMinimum { get => _taskMinimum; set => Set(ref _taskMinimum, value); }
        public int TaskMaximum { get => _taskMaximum; set => Set(ref _taskMaximum, value); }
        public int SubTaskProgress { get => _subtaskProgress; set => Set(ref _subtaskProgress, value); }
        public int SubTaskMinimum { get => _subtaskMinimum; set => Set(ref _subtaskMinimum, value); }
        public int SubTaskMaximum { get => _subtaskMaximum; set => Set(ref _subtaskMaximum, value); }
        public bool SubTaskVisible { get => _subTaskVisible; set => Set(ref _subTaskVisible, value); }
        public override string? DisplayName { get => "Admin Console"; }
        
        /// <summary>
        /// Runs the date sync for purchase orders and their items, with the console cleared and the
        /// busy state set around it; the generic method clears the console again before it loads
        /// anything.
        /// </summary>
        public async Task UpdateAllOrderItemDates()
        {
            await ResetConsole();
            AddBusy();
            await UpdateAllOrderItemDates<Cards.Documents.purchaseorder, Cards.Documents.poitem>(); ;
            await WriteComplete();
            RemoveBusy();
        }
        /// <summary>
        /// Finds every bid that owns a bidGroup or bidPart with a null priceId, then reloads each
        /// such bid whole and saves all of its groups and parts, not only the ones that matched.
        /// The same parameter object, built for bidGroup, is used for both queries. Bid ids from
        /// both lists pass through Distinct, so a bid with matches in both lists is processed once.
        /// </summary>
        public async Task UpdateNullPriceId()
        {
            await ResetConsole();
            AddBusy();
            var ser = Locator.Current.Resolve<Cards.Services.BidFunctionService>();
            await WriteLine("Loading priceId null");
            var par = new Cards.Documents.DynamicQueryParameters<Cards.Documents.bidGroup>();
            par.AddIsNull("priceId");
            var groups = await ser.DynamicQuery<Cards.Documents.bidGroup>(par);
            var parts = await ser.DynamicQuery<Cards.Documents.bidPart>(par);
            var gids = groups.Select(g => g.bidId);
            var pids = parts.Select(p => p.bidId);
            var ids = gids.Concat(pids).Distinct();
            foreach (var id in ids)
            {
                // A fresh repository with a new GUID Id for each bid keeps each bid's items apart
                // from the others; all of them stay in _scratch until ReleaseExtraCaches runs.
                var rep = Scratch(new Calteto.Repository.CacheRepository(Locator));
                rep.Id = Guid.NewGuid().ToString();
                await WriteLine("Loading "+id);
                var items = await ser.LoadBid(id);
                rep.StoreItems(items);
                // The bid is looked up by the same id it was loaded by; if that item is not a bid,
                // the cast yields null and the log line shows only " Loaded".
                var bid = rep.Item(id) as Cards.Documents.bid;
                await WriteLine(bid?.number+" Loaded");
                rep.AllItems().OfType<Cards.Documents.IBidItem>().Where(i=>i.priceId.IsEmpty()).ToList();
                var gps = rep.Items<Cards.Documents.bidGroup>();
                var prts = rep.Items<Cards.Documents.bidPart>();
                // Saves whatever groups and parts the repository holds for this bid, in two calls:
                // groups first, then parts.
                await ser.SaveDocuments<Cards.Documents.bidGroup>(gps);
                await ser.SaveDocuments<Cards.Documents.bidPart>(prts);
                await WriteLine("Saved items");
            }
            await WriteComplete();
            RemoveBusy();
        }
        /// <summary>
        /// Fills in jobNumber on jobBilling documents where it is null or absent. Billings are
        /// grouped by jobId so the job number is looked up once per job. If the lookup returns an
        /// empty value, the group is left unsaved, but the log line is still written.
        /// </summary>
        public async Task UpdateBillingNullJobNumber()
        {
            await ResetConsole();
            AddBusy();
            var ser = Locator.Resolve<Cards.Services.JobBillingService>();
            var jobs = Locator.Resolve<Cards.Services.JobFunctionService>();
            await WriteLine("Loading billing jobNumber null");
            var par = new Cards.Documents.DynamicQueryParameters<Cards.Documents.jobBilling>();
            var not = new Cards.Documents.DynamicQueryParameters();
            // Matches both forms of a missing job number: a field stored as null, or a field not
            // present in the document at all.
            par.IsNull("jobNumber").Or().AddNotDefined("jobNumber");
            var items = await ser.DynamicQuery<Cards.Documents.jobBilling>(par);
            var ids = items.Select(g => g.jobId);
            IEnumerable<IGrouping<string, Cards.Documents.jobBilling>> grps = items.GroupBy(j => j.jobId);
            foreach (var id in grps)
            {
                var rep = Scratch(new Calteto.Repository.CacheRepository(Locator));
                rep.Id = Guid.NewGuid().ToString();
                await WriteLine("Loading " + id.Key);
                var jobno = await jobs.JobNumber(id.Key);
                if (jobno.NotEmpty())
                {
                    foreach (var i in id)
                    {
                        i.jobNumber = jobno;
                    }
                    // The whole group is saved in one call, after every billing in it has the
                    // number set.
                    await ser.SaveDocuments(id);
                }
                await WriteLine("Saved items for "+jobno);
            }
            await WriteComplete();
            RemoveBusy();
        }
        /// <summary>
        /// Copies each order's date onto its items' orderedOn. Items and orders are both fetched in
        /// full, items are grouped by order number, and each group is matched to every order with
        /// the same number that has a date. Example: for an order with item A, whose orderedOn
        /// already equals the order date, and item B, whose orderedOn differs, only B is changed
        /// and saved, while A just yields to the dispatcher. The bar's maximum is the item count,
        /// and progress advances once for each item visited under a dated order.
        /// </summary>
        public async Task UpdateAllOrderItemDates<TOrder, TItem>()
            where TOrder : Cards.Documents.orderbase
            where TItem : Cards.Documents.orderitem
        {
            await ResetConsole();
            var par = new Cards.Documents.DynamicQueryParameters<TItem>();
            await WriteLine("Loading " + typeof(TOrder).Name);
            var items = await _poService.DynamicQuery<TItem>(par);
            var orpar = new Cards.Documents.DynamicQueryParameters<TOrder>();
            var orders = await _poService.DynamicQuery<TOrder>(orpar);
            var buff = new TaskBuffer();
            TaskMaximum = items.Count;
            TaskMinimum = 0;
            TaskProgress = 0;
            var grps = items.GroupBy(p=>p.number);
            foreach (var g in grps) 
            {
                // Scans all orders for each group; orders with a null date are passed over, and
                // their items keep their current values.
                var ord = orders.Where(p=>p.number==g.Key);
                foreach (var order in ord)
                {
                    if (order.date is not null)
                    {
                        var date = order.date.Value;
                        await WriteLine($"{order.number} - {typeof(TOrder).Name}");
                        foreach (var i in g)
                        {
                            if (i.orderedOn!= date)
                            {
                                i.orderedOn = date;
                                await WriteLine($"{typeof(TOrder).Name} - {i.number} - {i.Description}");
                                await buff.Add(Repository.Save(i));
                            }
                            else
                            {
                                // Unchanged items await no save and no log write, so this yield is
                                // what lets the UI repaint during long runs of them.
                                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                            }
                            TaskProgress++;
                        }
                    }
                }
            }
            // The buffer is flushed once, after all groups have been processed.
            await buff.Flush();
        }

        /// <summary>
        /// For every employee whose codes include one with IncVac set, loads that employee's time
        /// cards, recomputes vacation pay on each card and saves it. Templates and employees go
        /// into one cache repository before the loop, and each employee's time cards are added to
        /// it as they are loaded. The outer bar counts employees; the sub bar is reset for each
        /// employee to that employee's time-card count. This job does not clear the console or set
        /// the busy state itself.
        /// </summary>
        public async Task UpdateVacationPay()
        {
            var temps = Locator.Current.Resolve<Cards.Services.TemplateService>();
            var emps = Locator.Current.Resolve<Cards.Services.EmployeeService>();
            var times = Locator.Current.Resolve<Cards.Services.TimeCardService>();
            var res = Scratch(new Calteto.Repository.CacheRepository(Locator));
            res.Id = "updatevacationpay";
            await WriteLine("Loading Templates");
            var ts = await temps.Query().Execute();
            res.StoreItems(ts);
            await WriteLine("Loading Employees");
            var items = await emps.Query().Execute();
            // The loop walks the items returned by StoreItems, not the raw query result.
            var emp_itms = res.StoreItems(items);
            var buff = new TaskBuffer();
            ResetTaskMax(emp_itms.Count());
            foreach (var emp in emp_itms)
            {
                await WriteLine("Processing " + emp.Name);
                if (emp.AllCodes(Locator).Any(c=>c.IncVac))
                {
                    // Selects time cards whose EmployeeId equals this employee's Id; the Id is
                    // asserted non-null.
                    var par = times.Query().Add<Cards.Documents.timecard, string>(t=>t.EmployeeId, emp.Id!, Cards.Documents.OperationType.Equals);
                    var tm = await par.Execute();
                    res.StoreItems(tm);
                    ResetSubTaskMax(tm.Count);
                    foreach (var t in tm)
                    {
                        t.SetVacationPay(Locator);
                        await buff.Add(times.SaveDocument(t));
                        SubTaskProgress++;
                    }
                }
                TaskProgress++;
            }
            await buff.Flush();
            await WriteComplete();
        }
        /// <summary>
        /// Re-runs estimator updates on jobs whose numbers match each of the prefixes 18- through
        /// 22-, one search and one batch at a time. For every job, a new repository holds the job
        /// and its prices before UpdateEstimators runs, and the prices are then saved; the job
        /// document itself is not saved here.
        /// </summary>
        public async Task UpdateJobPriceEstimators()
        {
            var funcs = Locator.Current.Resolve<Cards.Services.JobFunctionService>();
            var jobs = await SearchJobs(funcs, "18-");
            // Local function reused for each prefix batch; its parameter shadows the outer jobs
            // variable.
            async Task evt(IEnumerable<Cards.Documents.job> jobs)
            {
                foreach (var j in jobs)
                {
                    var rep = Scratch(Locator.NewRepository());
                    rep.StoreItem(j);
                    var prices = await funcs.LoadJobPrices(j.Id!);
                    rep.StoreItems(prices);
                    await j.UpdateEstimators(funcs, Locator);
                    await WriteLine("Updating "+j.number);
                    await funcs.SaveDocuments(prices);
                }
            }
            await evt(jobs);
            jobs = await SearchJobs(funcs, "19-");
            await evt(jobs);
            jobs = await SearchJobs(funcs, "20-");
            await evt(jobs);
            jobs = await SearchJobs(funcs, "21-");
            await evt(jobs);
            jobs = await SearchJobs(funcs, "22-");
            await evt(jobs);
        }
        /// <summary>
        /// Follows the same flow as UpdateVacationPay, but selects employees with any code whose Wc
        /// is not empty and calls SetWCCode on each time card. The repository gets the same Id
        /// string that UpdateVacationPay uses.
        /// </summary>
        public async Task UpdateWCCode()
        {
            var temps = Locator.Current.Resolve<Cards.Services.TemplateService>();
            var emps = Locator.Current.Resolve<Cards.Services.EmployeeService>();
            var times = Locator.Current.Resolve<Cards.Services.TimeCardService>();
            var res = Scratch(new Calteto.Repository.CacheRepository(Locator));
            res.Id = "updatevacationpay";
            await WriteLine("Loading Templates");
            var ts = await temps.Query().Execute();
            res.StoreItems(ts);
            await WriteLine("Loading Employees");
            var items = await emps.Query().Execute();
            var emp_itms = res.StoreItems(items);
            var buff = new TaskBuffer();
            ResetTaskMax(emp_itms.Count());
            foreach (var emp in emp_itms)
            {
                await WriteLine("Processing " + emp.Name);
                if (emp.AllCodes(Locator).Any(c => c.Wc.NotEmpty()))
                {
                    var par = times.Query().Add<Cards.Documents.timecard, string>(t => t.EmployeeId, emp.Id!, Cards.Documents.OperationType.Equals);
                    var tm = await par.Execute();
                    res.StoreItems(tm);
                    ResetSubTaskMax(tm.Count);
                    foreach (var t in tm)
                    {
                        t.SetWCCode(Locator);
                        await buff.Add(times.SaveDocument(t));
                        SubTaskProgress++;
                    }
                }
                TaskProgress++;
            }
            await buff.Flush();
            await WriteComplete();
        }
        /// <summary>
        /// Sets the main bar to 0 of max; for example, ResetTaskMax(40) before a loop over 40
        /// employees, each of which increments TaskProgress once.
        /// </summary>
        public void ResetTaskMax(int max)
        {
            TaskMaximum = max;
            TaskMinimum = TaskProgress = 0;
        }
        /// <summary>
        /// Shows the sub bar only when there is work: an employee with zero time cards gets a
        /// maximum of 0, and the bar is hidden.
        /// </summary>
        public void ResetSubTaskMax(int max)
        {
            SubTaskVisible = max > 0;
            SubTaskMaximum = max;
            SubTaskMinimum = SubTaskProgress = 0;
        }

        /// <summary>
        /// Runs UpdateItemTypes for six document types in turn; each call resets the task bar to
        /// its own item count, so progress restarts for each type.
        /// </summary>
        public async Task UpdateAllOrderItemTypes()
        {
            await ResetConsole();
            AddBusy();
            await UpdateItemTypes<Cards.Documents.workorder>(); ;
            await UpdateItemTypes<Cards.Documents.shipper>(); ;
            await UpdateItemTypes<Cards.Documents.shipperitem>(); ;
            await UpdateItemTypes<Cards.Documents.workorderitem>(); ;
            await UpdateItemTypes<Cards.Documents.purchaseorder>(); ;
            await UpdateItemTypes<Cards.Documents.poitem>(); ;
            await WriteComplete();
            RemoveBusy();
        }
        /// <summary>
        /// Moves the bidAltId string from each bidNest's additional data into priceId, removes that
        /// entry and saves the nest; nests without a non-empty bidAltId are neither changed nor
        /// saved.
        /// </summary>
        public async Task UpdateBidNestPriceId()
        {
            var buff = new TaskBuffer();
            await WriteLine("Query bidNests");
            var nests = await _poService.Query<Cards.Documents.bidNest>().Execute();
            ResetTaskMax(nests.Count);
            foreach (var item in nests)
            {
                await WriteLine("Nest "+ item.Id);
                var id = item.AdditionalStringData("bidAltId");
                if (id.NotEmpty())
                {
                    item.priceId = id;
                    item.RemoveAdditionalData("bidAltId");
                    await buff.Add(_poService.SaveDocument(item));
                }
            }
            await buff.Flush();
            await WriteComplete();
        }
        /// <summary>
        /// Availability of the next-PO-number job depends only on IsAdministrator.
        /// </summary>
        public bool CanUpdateNextPONumber => IsAdministrator();
        /// <summary>
        /// Command-style entry point that hands the async work to the base Busy helper.
        /// </summary>
        public void UpdateNextPONumber() => Busy(UpdateNextPONumberAsync);
        public async Task UpdateNextPONumberAsync()
        {
            await Locator.Current.Resolve<Cards.Services.POService>().SetNextPONumber();
        }
        public void UpdateNextShipper() => Busy(UpdateNextShipperAsync);
        public async Task UpdateNextShipperAsync()
        {
            await Locator.Current.Resolve<Cards.Services.ShipperService>().SetNextShipperNumber();
        }

        /// <summary>
        /// Re-saves documents of type T whose Id contains the type name but whose docType differs
        /// from it. The Contains filter can also match longer names, so each result is checked
        /// against the type part of its Id. For example, when running for shipper, a document whose
        /// Id type part is shipperitem contains the text shipper but fails the equality check and
        /// is skipped. Progress counts every result, saved or not.
        /// </summary>
        public async Task UpdateItemTypes<T>() where T : Cards.Documents.TDocument
        {
            string name = typeof(T).Name;
            await WriteLine("Querying "+name);
            var wpar = new Cards.Documents.DynamicQueryParameters().AddContains("Id", name);
            var par = wpar.AddString("docType", name, Cards.Documents.OperationType.NotEquals);
            var items = await _poService.DynamicQuery<T>(par);
            var saves = new TaskBuffer();
            TaskMaximum = items.Count();
            TaskMinimum = 0;
            TaskProgress = 0;
            foreach (var item in items)
            {
                (string type, string _) = item.IdStringParts();
                if (type == name)
                {
                    await WriteLine(item.docType + " - " + item.Id);
                    await saves.Add(Repository.Save(item));
                }
                TaskProgress++;
            }
            await saves.Flush();
        }
        public async Task UpdateSearchFields()
        {
            AddBusy();
            await ResetConsole();
            // Zeroes the bar. The maximum is written to the backing field, so no Set call is made
            // for it, and the generic job then raises it with +=.
            _taskMaximum = TaskMinimum = TaskProgress = 0;
            await UpdateSearchFields<Cards.Documents.WorkScope>();
            await WriteComplete();
            RemoveBusy();
        }
        public async Task UpdateSearchFields2()
        {
            AddBusy();
            await ResetConsole();
            // Zeroing once here matters because each generic call adds its order count to
            // TaskMaximum instead of replacing it. For example, 100 purchase orders, 50 work
            // orders and 30 shippers grow the maximum to 100, then 150, then 180, while progress
            // keeps climbing across all three.
            _taskMaximum = TaskMinimum = TaskProgress = 0;
            await UpdateSearchFields2<Cards.Documents.purchaseorder, Cards.Documents.poitem>();
            await UpdateSearchFields2<Cards.Documents.workorder, Cards.Documents.workorderitem>();
            await UpdateSearchFields2<Cards.Documents.shipper, Cards.Documents.shipperitem>();
            await WriteComplete();
            RemoveBusy();
        }
        public async Task UpdateSearchFieldsBids()
        {
            AddBusy();
            await ResetConsole();
            _taskMaximum = TaskMinimum = TaskProgress = 0;
            await UpdateAllSearchFields<Cards.Documents.bid>();
            await WriteComplete();
            RemoveBusy();
        }
        public async Task FixPriceId()
        {
            AddBusy();
            await ResetConsole();
            _taskMaximum = TaskMinimum = TaskProgress = 0;
            await UpdateAllPriceIds();
            await WriteComplete();
            RemoveBusy();
        }
        public async Task FixGlueDescriptions()
        {
            AddBusy();
            await ResetConsole();
            _taskMaximum = TaskMinimum = TaskProgress = 0;
            await WriteComplete();
            RemoveBusy();
        }
        /// <summary>
        /// Sets priceId on every bid's parts and groups from the price each one resolves to, then
        /// saves them and the bid. Runs only when the current user may save bids; otherwise it does
        /// nothing, and the caller still writes Complete. Children whose Price is null, and
        /// IBidItem children that are neither bidPart nor bidGroup, are left unchanged.
        /// </summary>
        async Task UpdateAllPriceIds()
        {
            if (Cards.Documents.BidSaveAuthorization.MaySave(User()))
            {
                var bidService = Locator.Current.Resolve<Cards.Services.BidFunctionService>();
                var par = new Cards.Documents.DynamicQueryParameters<Cards.Documents.bid>();
                await WriteLine("Loading bids Items");
                var bids = await bidService.DynamicQuery<Cards.Documents.bid>(par);
                var saves = new TaskBuffer();
                TaskMaximum += bids.Count();
                foreach (var bid in bids)
                {
                    // Each bid gets a new repository, always given the Id updatepriceids, which
                    // holds that bid's loaded children.
                    var rep = Scratch(new Calteto.Repository.CacheRepository(Locator){Id="updatepriceids"});
                    await WriteLine("processing " + bid.number);
                    var children = await bidService.LoadBid(bid.Id!);
                    // Continues with the documents that StoreItems returns rather than the loaded
                    // list.
                    children = rep.StoreItems(children);
                    foreach (var child in children)
                    {
                        if (child is Cards.Documents.IBidItem p)
                        {
                            var pr = p.Price(Locator);
                            if (pr is not null)
                            { 
                                if (p is Cards.Documents.bidPart ep)
                                {
                                    ep.SetPriceId(pr.Id!);
                                    await saves.Add(bidService.SaveDocument(ep));
                                }
                                else if (p is Cards.Documents.bidGroup g)
                                {
                                    g.SetPriceId(pr.Id!);
                                    await saves.Add(bidService.SaveDocument(g));
                                }
                            }
                        }
                    }
                    // The bid is saved after its children, once per bid, even when no child
                    // changed.
                    await saves.Add(bidService.SaveDocument(bid));
                    TaskProgress++;
                }
                await saves.Flush();
            }
        }
        /// <summary>
        /// Runs SearchConvertBid for the number prefixes 18B, 19B and 20B in turn, logging a year
        /// label before each.
        /// </summary>
        public async Task ConvertBids()
        {
            var bs = Locator.Current.Resolve<Cards.Services.BidFunctionService>();
            await WriteLine("Loading 2018");
            await SearchConvertBid(bs, "18B");
            await WriteLine("Loading 2019");
            await SearchConvertBid(bs, "19B");
            await WriteLine("Loading 2020");
            await SearchConvertBid(bs, "20B");
            await WriteComplete();
        }
        /// <summary>
        /// Finds bids whose Number matches search; for each one, loads its children as raw JSON and
        /// passes the bid, the children and a fresh repository to ProcessBid.
        /// </summary>
        async Task SearchConvertBid(Cards.Services.BidFunctionService bs, string search)
        {
            var page = new Cards.Documents.BidQueryParameters();
            page.Number = search;
            var bids = await bs.FindBids(page);
            foreach (var bid in bids)
            {
                var rep = Scratch(Locator.NewRepository());
                var children = await bs.LoadBidRaw(bid.Id!);
                rep.StoreItem(bid);
                await ProcessBid(bid, children, rep, bs);
            }
        }
        /// <summary>
        /// Thin wrapper that finds jobs by number search; UpdateJobPriceEstimators calls it once
        /// for each prefix.
        /// </summary>
        async Task<IEnumerable<Cards.Documents.job>> SearchJobs(Cards.Services.JobFunctionService bs, string search)
        {
            var page = new Cards.Documents.JobQueryParameters();
            page.Number = search;
            return await bs.FindJobs(page);
        }
        /// <summary>
        /// Applies the same processing to one bid by number; a false BidExists and a null GetBid
        /// result both log that the bid does not exist and stop.
        /// </summary>
        async Task ConvertBid(Cards.Services.BidFunctionService bs, string num)
        {
            if (await bs.BidExists(num))
            {
                var rep = Scratch(Locator.NewRepository());
                var bid = await bs.GetBid(num);
                if (bid is null)
                {
                    await WriteLine("Does not exists " + num);
                    return;
                };
                var children = await bs.LoadBidRaw(bid.Id!);
                rep.StoreItem(bid);
                await ProcessBid(bid, children, rep, bs);
            }
            else 
            {
                await WriteLine("Does not exists " + num);
            }
        }
        /// <summary>
        /// Converts each raw JSON child into a document, stores it in rep and collects the bid
        /// items that have no parentId. Orphans are handled only after every child is stored. Each
        /// orphan is logged, and a bidNest with a non-empty priceId gets that priceId as its
        /// parentId and is saved, provided the user may save bids. Other orphans are only logged.
        /// </summary>
        async Task ProcessBid(Cards.Documents.bid b, IEnumerable<JsonDocument> children, Calteto.Repository.IRepository rep, Cards.Services.BidFunctionService bs)
        {
            await WriteLine("Processing "+b.number);
            var parents = new List<Cards.Documents.IBidItem>();
            var raw = new Dictionary<string, JsonDocument>();
            foreach (var item in children)
            {
                // Children that Convert cannot turn into a document yield null and are skipped
                // entirely.
                var doc = bs.Convert(item);
                if (doc is not null)
                {
                    rep.StoreDocument(doc);
                    if (doc is Cards.Documents.IBidItem id)
                    {
                        // Dictionary.Add throws if two children share an Id, which ends the whole
                        // conversion for this bid.
                        raw.Add(id.Id!, item);
                    }
                    // The bid itself also has no parent, so it is excluded from the orphan list.
                    if (doc is Cards.Documents.IBidItem pi && pi.parentId.IsEmpty() && pi is not Cards.Documents.bid)
                    {
                        parents.Add(pi);
                    }
                }
            }
            foreach (var item in parents)
            {
                if (item is not null)
                {
                    var nest = raw.SafeGet(item.Id!);
                    await WriteLine("\t Needs Parent " + item.PathName + " " + item.Id);
                    if (item is Cards.Documents.bidNest n && n.priceId.NotEmpty() && Cards.Documents.BidSaveAuthorization.MaySave(User()))
                    {
                        n.parentId = n.priceId;
                        await bs.SaveDocument(n);
                        await WriteLine("\t\t saved");
                    }

                }
             }
        }
        /// <summary>
        /// Re-saves only T documents that have no SearchWords field, logging the SearchWords value
        /// each one holds before its save; TaskMaximum grows by the result count.
        /// </summary>
        async Task UpdateSearchFields<T>() where T : Cards.Documents.TDocument, Cards.Documents.ISearchWords
        {
            var par = new Cards.Documents.DynamicQueryParameters<T>().AddNotDefined("SearchWords");
            await WriteLine("Loading " + typeof(T).Name + " Items");
            var items = await _poService.DynamicQuery<T>(par);
            var saves = new TaskBuffer();
            TaskMaximum += items.Count();
            foreach (var item in items)
            {
                await WriteLine(item.Id ?? "");
                await WriteLine("     SearchWords " + string.Join(", ", item.SearchWords) + ")");
                await saves.Add(_poService.SaveDocument(item));
                TaskProgress++;
            }
            await saves.Flush();
        }
        /// <summary>
        /// Works like UpdateSearchFields&lt;T&gt; but without the missing-field filter, so every T
        /// document is re-saved.
        /// </summary>
        async Task UpdateAllSearchFields<T>() where T : Cards.Documents.TDocument, Cards.Documents.ISearchWords
        {
            var par = new Cards.Documents.DynamicQueryParameters<T>();
            await WriteLine("Loading " + typeof(T).Name + " Items");
            var items = await _poService.DynamicQuery<T>(par);
            var saves = new TaskBuffer();
            TaskMaximum += items.Count();
            foreach (var item in items)
            {
                await WriteLine(item.Id ?? "");
                await WriteLine("     SearchWords " + string.Join(", ", item.SearchWords) + ")");
                await saves.Add(_poService.SaveDocument(item));
                TaskProgress++;
            }
            await saves.Flush();
        }
        /// <summary>
        /// Recalculates and saves each order that has at least one item with a non-empty job. All
        /// orders and all items are fetched once, and items are matched to an order by number.
        /// Orders without such an item still count toward progress and yield to the dispatcher
        /// before being skipped.
        /// </summary>
        async Task UpdateSearchFields2<TOrder, TItem>()
            where TOrder : Cards.Documents.orderbase, Cards.Documents.ISearchWords
            where TItem : Cards.Documents.orderitem
        {
            var opar = new Cards.Documents.DynamicQueryParameters<TOrder>();
            var ipar = new Cards.Documents.DynamicQueryParameters<TItem>();
            await WriteLine("Loading " + typeof(TOrder).Name + " Items");
            var orders = await _poService.DynamicQuery<TOrder>(opar);
            var itms = await _poService.DynamicQuery<TItem>(ipar);
            var saves = new TaskBuffer();
            TaskMaximum +=  orders.Count();
            foreach (var order in orders)
            {
                var items = itms.Where(i => i.number == order.number);
                // The order is skipped when none of its items carries a non-empty job; an order
                // with no matching items is skipped as well.
                if (!items.Select(j => j.job).Distinct().Where(j=>j.NotEmpty()).OrderBy(j=>j).ToList().Any())
                {
                    TaskProgress++;
                    await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                    continue;
                }
                // ReCalc receives the order and its matched items before the save; the SearchWords
                // logged next are read after it runs.
                Cards.Documents.PurchaseOrderExtensions.ReCalc(order, items);
                await WriteLine($"{typeof(TOrder).Name}{order.number}");
                await WriteLine("     SearchWords " + string.Join(", ", order.SearchWords) + ")");
                await saves.Add(Repository.Save(order));
                TaskProgress++;
            }
            await saves.Flush();
        }
        /// <summary>
        /// Re-saves every poitem that has a ponumber field through the base Repository, with the
        /// bar counting items.
        /// </summary>
        public async Task UpdatePOItemNumbers()
        {
            await ResetConsole();
            AddBusy();
            var par = new Cards.Documents.DynamicQueryParameters<Cards.Documents.poitem>().IsDefined("ponumber");
            await WriteLine("Loading PO Items");
            var items = await _poService.DynamicQuery<Cards.Documents.poitem>(par);
            var saves = new TaskBuffer();
            
            TaskMaximum = items.Count();
            TaskMinimum = 0;
            TaskProgress = 0;
            foreach (var item in items)
            {
                await WriteLine($"PO# {item.number} - {item.Description}");
                await saves.Add(Repository.Save(item));
                TaskProgress++;
            }
            await saves.Flush();
            await WriteComplete();
            RemoveBusy();
        }
        public string ConsoleLog { get => _consoleLog; set => Set(ref _consoleLog, value); }
        /// <summary>
        /// Clears the text and immediately pushes the empty log to ConsoleLog.
        /// </summary>
        async Task ResetConsole()
        {
            _consoleBuilder.Clear();
            await UpdateConsole();
        }
        /// <summary>
        /// Caps the log: once ConsoleLog passes 3500 characters, the builder is replaced by
        /// everything after the first 500. Example: a 3600-character log becomes a 3100-character
        /// builder. The check reads ConsoleLog, which UpdateConsole has just set, so the trimmed
        /// text appears on the next update.
        /// </summary>
        void ShrinkConsole()
        {
            if (ConsoleLog.Length > 3500)
            {
                var nb = new StringBuilder(ConsoleLog.Substring(500));
                _consoleBuilder = nb;
            }
        }
        /// <summary>
        /// Shrinks after the update, so the displayed text can exceed the cap by one write before
        /// it is trimmed.
        /// </summary>
        async Task WriteLine(string line)
        {
            _consoleBuilder.AppendLine(line);
            await UpdateConsole();
            ShrinkConsole();

        }
        /// <summary>
        /// Appends two blank lines and Complete, then returns the task bar to 0 of 100; the sub bar
        /// is not reset.
        /// </summary>
        async Task WriteComplete()
        {
            _consoleBuilder.AppendLine("");
            _consoleBuilder.AppendLine("");
            _consoleBuilder.AppendLine("Complete");
            await UpdateConsole();
            ShrinkConsole();
            TaskMaximum = 100;
            TaskProgress = 0;
        }
        async Task Write(string text)
        {
            _consoleBuilder.Append(text);
            await UpdateConsole();
            ShrinkConsole();
        }
        /// <summary>
        /// Publishes the whole builder to the bound property, then awaits Dispatcher.Yield at
        /// Background priority, which is lower than rendering, so the UI can draw the new text
        /// before the job continues.
        /// </summary>
        async Task UpdateConsole()
        {
            ConsoleLog = _consoleBuilder.ToString();
            await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns a purchase order's items, loaded by the order's number; a null order, or a
        /// failed load reported through Locator.SendError, gives an empty sequence.
        /// </summary>
        protected async Task<IEnumerable<Cards.Documents.poitem>> LoadOrderItems(Cards.Documents.purchaseorder? po)
        {
            if (po is not null)
            {
                var pnum = po;
                try
                {
                    var id = pnum.number;
                    return await _poService.LoadPOItems(id);
                }
                catch (Exception ex)
                {
                    Locator.SendError(ex);
                }
            }
            return [];
        }
    }
}
