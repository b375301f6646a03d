/*
 * Loads jobs from the job service into a full in-memory list, narrows them to a filtered list for
 * display, and raises OnChange so the UI re-renders. LoadAsync and SearchAsync build server query
 * parameters from the filter properties, fetch, optionally merge pinned jobs, then hand off to
 * ApplyFilter, which re-applies the same filters in memory. Overlapping loads share a
 * lock-protected cancellation source and version counter so only the newest load publishes
 * results. After the first load it publishes, it registers a sync group, and document update or
 * delete events trigger a reload through a debouncer on the UI dispatcher. Dispose sets a flag
 * read by in-flight work, cancels the current load and unhooks the busy and sync subscriptions.
 */
using Cards.Services;
using Cards.Documents;
using Cards.Graph;
using Dorririo.ViewModels;
using Dorririo.ViewModels.Jobs;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.Services;
using DateRange = Cards.Documents.DateRange;

namespace Dorririo.UI.ViewModels
{
    public class JobManagerViewModel : IDisposable
    {
        private readonly JobFunctionService _jobService;
        private readonly BusinessFunctionService _customerService;
        private readonly BidFunctionService _bidService;
        private readonly SearchService _searchService;
        /// <summary>
        /// Optional; it is null when no Teams service is supplied, and both Teams methods check it
        /// and warn instead of failing.
        /// </summary>
        private readonly TeamsGraphService _teamsGraph;

        // Shared state
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly ILocator _locator;

        /// <summary>
        /// Holds the result of the last load that published, plus jobs created or minus jobs
        /// deleted here. ApplyFilter always reads from this list.
        /// </summary>
        private List<job> _allJobs = [];
        /// <summary>
        /// Rebuilt as a new list by each ApplyFilter. Deletes also remove items from it directly so
        /// the view updates without refiltering.
        /// </summary>
        private List<job> _filteredJobs = [];
        private readonly ISyncService _syncService;
        /// <summary>
        /// Stays null until EnsureJobSyncAsync has run once. Once set, later loads skip sync setup
        /// until Dispose removes the registration.
        /// </summary>
        private GroupSync? _jobsSyncGroup;
        /// <summary>
        /// Keeps the sync event handlers from being attached twice, and tells Dispose whether there
        /// is anything to detach.
        /// </summary>
        private bool _syncSubscribed;
        /// <summary>
        /// Sync notifications go through this 400 ms debouncer rather than starting a reload
        /// directly.
        /// </summary>
        private readonly Debouncer _syncRefresh = new Debouncer(TimeSpan.FromMilliseconds(400));
        /// <summary>
        /// Guards the swap of _loadCts and _loadVersion in LoadJobsCoreAsync against Dispose
        /// running at the same time.
        /// </summary>
        private readonly object _loadGate = new();
        private CancellationTokenSource? _loadCts;
        /// <summary>
        /// Incremented once per load under the lock. A load publishes only if the number it
        /// captured is still the latest.
        /// </summary>
        private int _loadVersion;
        /// <summary>
        /// Used as a 0/1 flag through Volatile reads and writes, because sync callbacks and
        /// dispatcher work may check it from other threads. 1 means disposed.
        /// </summary>
        private int _disposed;

        public event Action? OnChange;

        // ------------------------------------------------------------
        // Filter properties
        // ------------------------------------------------------------
        public string SearchText { get; set; } = string.Empty;
        /// <summary>
        /// Each text filter is used twice: it is sent to the server by BuildQueryParameters and
        /// matched again in memory by ApplyFilter.
        /// </summary>
        public string ProjectManagerFilter { get; set; } = string.Empty;
        public string JobNumberFilter { get; set; } = string.Empty;
        public string JobNameFilter { get; set; } = string.Empty;
        public string CustomerFilter { get; set; } = string.Empty;
        public string DateWrittenFilter { get; set; } = string.Empty;
        public string StatusFilter { get; set; } = string.Empty;
        public string DetailerFilter { get; set; } = string.Empty;
        /// <summary>
        /// Parsed as a number for the server query, but in memory it is matched as a prefix of the
        /// job number.
        /// </summary>
        public string ActiveYearFilter { get; set; } = string.Empty;
        public string AddressFilter { get; set; } = string.Empty;

        // Checkbox filters
        public bool Active { get; set; } = true;
        public bool ShowOnlyActive { get; set; } = true;
        public bool UnBilled { get; set; }
        public bool Pinned { get; set; }
        /// <summary>
        /// Billing is sent to the server as Flagged. Retention, Detailing, FieldMeasure and Rush
        /// map to the matching ...Flagged query fields.
        /// </summary>
        public bool Billing { get; set; }
        public bool Retention { get; set; }
        public bool Detailing { get; set; }
        public bool FieldMeasure { get; set; }
        public bool Rush { get; set; }

        // Selected customer (from autocomplete)
        public businessRecord? SelectedCustomer { get; set; }

        // Customer source for autocomplete
        public IEnumerable<businessRecord> Customers { get; private set; } = [];

        /// <summary>
        /// The Teams and sync services are optional. The busy service subscription made here is
        /// removed again in Dispose.
        /// </summary>
        public JobManagerViewModel(
            JobFunctionService jobService,
            BusinessFunctionService customerService,
            BidFunctionService bidService,
            SearchService searchService,
            BusyService busy,
            ISnackbar snackbar,
            ILocator locator,
            TeamsGraphService? teamsGraph = null,
            ISyncService? syncService = null)
        {
            _jobService = jobService;
            _customerService = customerService;
            _bidService = bidService;
            _searchService = searchService;
            _teamsGraph = teamsGraph;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;
            _syncService = syncService;
            // When the busy state changes, the UI is notified, so a spinner bound to IsBusy
            // refreshes.
            _busy.OnChange += Notify;
        }

        public ILocator Locator => _locator;
        public bool IsBusy => _busy.IsBusy;

        /// <summary>
        /// Returns the current filtered list instance. The next ApplyFilter replaces it with a new
        /// one.
        /// </summary>
        public List<job> Jobs => _filteredJobs;

        public job? SelectedJob { get; set; }

        /// <summary>
        /// LoadAsync and SearchAsync behave the same and differ only in the prefix of the error
        /// message.
        /// </summary>
        public Task LoadAsync() => LoadJobsCoreAsync(showBusy: true, failure: "Error loading jobs");

        public Task SearchAsync() => LoadJobsCoreAsync(showBusy: true, failure: "Error searching jobs");

        /// <summary>
        /// Does the actual load, with supersede handling. When called with showBusy true, it calls
        /// itself with showBusy false inside the busy scope, so the work runs once under the busy
        /// indicator.
        /// </summary>
        private async Task LoadJobsCoreAsync(bool showBusy, string failure)
        {
            if (showBusy)
            {
                await _busy.While(() => LoadJobsCoreAsync(false, failure));
                return;
            }

            CancellationTokenSource cts;
            CancellationToken token;
            int version;

            // A cheap exit before taking the lock. The check is repeated inside the lock because
            // Dispose may run in between.
            if (Volatile.Read(ref _disposed) == 1) return;

            lock (_loadGate)
            {
                if (Volatile.Read(ref _disposed) == 1) return;
                // Cancels the previous load's token so that load's IsCurrentLoad checks fail and
                // it stops before publishing.
                _loadCts?.Cancel();
                _loadCts?.Dispose();
                _loadCts = new CancellationTokenSource();
                cts = _loadCts;
                token = cts.Token;
                // For example, load A captures version 1 and load B captures version 2. When A's
                // fetch returns, 1 differs from 2, so A exits without touching _allJobs.
                version = ++_loadVersion;
            }

            // A load counts as current only if it is not cancelled, has not been superseded, and
            // the instance has not been disposed. It is checked after every await.
            bool IsCurrentLoad() =>
                !token.IsCancellationRequested
                && version == Volatile.Read(ref _loadVersion)
                && Volatile.Read(ref _disposed) == 0;

            try
            {
                var queryParams = BuildQueryParameters();
                var jobs = await _jobService
                    .FindJobs(queryParams)
                    .ConfigureAwait(true);
                if (!IsCurrentLoad()) return;

                // Passes the fetched jobs through the repository, and keeps the jobs the
                // repository returns rather than the raw ones.
                var list = _locator.Repository().StoreItems(jobs).ToList();

                if (queryParams.Pinned)
                {
                    // Pinned jobs are fetched separately, so they appear even when the main query
                    // does not match them.
                    var pinned = await JobManagerLogic.LoadPinnedJobsAsync(_jobService, _locator, token)
                        .ConfigureAwait(true);
                    if (!IsCurrentLoad()) return;
                    if (pinned.Count > 0)
                    {
                        foreach (var job in _locator.Repository().StoreItems(pinned))
                        {
                            // Removes duplicates by Id. For example, if the query returns ids 1
                            // and 2 and the pinned jobs are 2 and 3, the list ends up as 1, 2, 3.
                            if (list.All(j => j.Id != job.Id))
                                list.Add(job);
                        }
                    }
                }

                // This is the last check before the shared lists are replaced.
                if (!IsCurrentLoad()) return;

                _allJobs = list;
                ApplyFilter();
                // Runs after publishing because the sync group takes its company id from the first
                // job in _allJobs.
                await EnsureJobSyncAsync();
            }
            catch (OperationCanceledException) when (!IsCurrentLoad())
            {
            }
            catch (Exception e)
            {
                // Errors from a load that has been superseded or disposed are dropped, so only the
                // newest load can show a message. The same goes for a cancellation that arrives
                // while this load is still current.
                if (!IsCurrentLoad()) return;

                // When the server is busy, the user only sees a warning. The error is not logged
                // or reported.
                if (ServerBusyNotice.IsServerBusy(e))
                {
                    _snackbar.Add("The server is busy. Try again.", Severity.Warning);
                    return;
                }

                Console.WriteLine($"{failure}: {e}");
                // The report is sent without awaiting, so the snackbar message is not delayed.
                ErrorServiceFactory.Current?.SendAsync(e);
                _snackbar.Add(failure + ": " + HttpUserMessage.ForDisplay(e), Severity.Error);
            }
        }

        /// <summary>
        /// Converts the filter text into typed query fields. Text that fails to parse leaves that
        /// field unset, so the server does not filter on it, while ApplyFilter still matches it as
        /// a substring.
        /// </summary>
        public JobQueryParameters BuildQueryParameters()
        {
            var q = new JobQueryParameters
            {
                Manager = ProjectManagerFilter,
                Number = JobNumberFilter,
                Name = JobNameFilter,
                Customer = CustomerFilter,
                Address = AddressFilter,
                ActiveYear = int.TryParse(ActiveYearFilter, out int y) ? y : (int?)null,
                Detailer = DetailerFilter,
                Active = Active,
                UnBilled = UnBilled,
                Pinned = Pinned,
                Flagged = Billing,
                RetentionFlagged = Retention,
                DetailingFlagged = Detailing,
                FieldMeasureFlagged = FieldMeasure,
                RushFlagged = Rush
            };

            // A date that parses becomes a range covering that single date, with Start equal to
            // End.
            if (!string.IsNullOrWhiteSpace(DateWrittenFilter)
                && DateTime.TryParse(DateWrittenFilter, out var d))
            {
                q.Date = new DateRange { Start = d, End = d };
            }

            // The status is parsed by enum name, ignoring case. An unknown name leaves Status
            // unset.
            if (!string.IsNullOrWhiteSpace(StatusFilter)
                && Enum.TryParse<JobStatus>(StatusFilter, true, out var status))
            {
                q.Status = status;
            }

            return q;
        }

        /// <summary>Apply in-memory filters on loaded jobs.</summary>
        public void ApplyFilter()
        {
            // Applies the filters lazily and materializes them once at the end. Blank filters are
            // skipped entirely, and jobs whose field is null fail that field's filter.
            IEnumerable<job> filtered = _allJobs;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The free search term is trimmed and lowercased, and a job matches if the term
                // appears in its number, name, customer name or project manager.
                var term = SearchText.Trim().ToLowerInvariant();
                filtered = filtered.Where(j =>
                    (j.number?.ToLowerInvariant().Contains(term) ?? false) ||
                    (j.name?.ToLowerInvariant().Contains(term) ?? false) ||
                    (j.customer?.Name?.ToLowerInvariant().Contains(term) ?? false) ||
                    (j.projectManager?.ToLowerInvariant().Contains(term) ?? false));
            }

            if (!string.IsNullOrWhiteSpace(ProjectManagerFilter))
                filtered = filtered.Where(j => j.projectManager?.Contains(ProjectManagerFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            if (!string.IsNullOrWhiteSpace(JobNumberFilter))
                filtered = filtered.Where(j => j.number?.Contains(JobNumberFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            if (!string.IsNullOrWhiteSpace(JobNameFilter))
                filtered = filtered.Where(j => j.name?.Contains(JobNameFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            if (!string.IsNullOrWhiteSpace(CustomerFilter))
                filtered = filtered.Where(j => j.customer?.Name?.Contains(CustomerFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            // The date text matches as a substring of either the ISO form or the US form, so a
            // partial entry can match many jobs.
            if (!string.IsNullOrWhiteSpace(DateWrittenFilter))
                filtered = filtered.Where(j =>
                    (j.date?.ToString("yyyy-MM-dd").Contains(DateWrittenFilter, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (j.date?.ToString("MM/dd/yyyy").Contains(DateWrittenFilter, StringComparison.OrdinalIgnoreCase) ?? false));

            // Status is matched by enum name substring, so a partial name can match several
            // statuses.
            if (!string.IsNullOrWhiteSpace(StatusFilter))
                filtered = filtered.Where(j => j.Status?.ToString().Contains(StatusFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            if (!string.IsNullOrWhiteSpace(DetailerFilter))
                filtered = filtered.Where(j => j.detailer?.Contains(DetailerFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            // This is a case-sensitive prefix test on the job number. For example, "24" keeps
            // number "24017" and drops "1024".
            if (!string.IsNullOrWhiteSpace(ActiveYearFilter))
                filtered = filtered.Where(j => j.number?.StartsWith(ActiveYearFilter) ?? false);

            if (!string.IsNullOrWhiteSpace(AddressFilter))
                filtered = filtered.Where(j => j.address?.SingleLine?.Contains(AddressFilter, StringComparison.OrdinalIgnoreCase) ?? false);

            // The checkbox flags are applied by JobManagerLogic, which also receives the locator.
            filtered = JobManagerLogic.ApplyFlagFilters(
                filtered,
                Active,
                UnBilled,
                Pinned,
                Billing,
                Retention,
                Detailing,
                FieldMeasure,
                Rush,
                _locator);

            // Materializing here means later changes to _allJobs do not affect the list until the
            // next ApplyFilter.
            _filteredJobs = filtered.ToList();
            Notify();
        }

        /// <summary>
        /// The pinned merge happens only in the load path, so changing the pinned filter needs a
        /// full search rather than a local refilter.
        /// </summary>
        public async Task ApplyPinnedFilterAsync()
        {
            await SearchAsync();
        }

        /// <summary>
        /// The search box only refilters the jobs already loaded. It does not query the server.
        /// </summary>
        public void OnSearchChanged(string text)
        {
            SearchText = text;
            ApplyFilter();
        }

        public void OnCustomerChanged(businessRecord customer)
        {
            SelectedCustomer = customer;
            ApplyFilter();
        }

        /// <summary>
        /// Returns an empty list for a null customer, an empty id or a failed load. A failure is
        /// also shown as a warning.
        /// </summary>
        public async Task<IReadOnlyList<contact>> GetCustomerContactsAsync(businessRecord? customer)
        {
            if (customer == null || customer.Id.IsEmpty())
                return [];

            try
            {
                var business = await _customerService.LoadCache(customer.Id);
                return business?.Contacts?.ToList() ?? [];
            }
            catch (Exception ex)
            {
                _snackbar.Add("Could not load customer contacts: " + ex.Message, Severity.Warning);
                return [];
            }
        }

        /// <summary>
        /// Authorization and name checks happen before the busy scope. The method returns null on
        /// any failure, including when the service returns no new job, which happens silently.
        /// </summary>
        public async Task<job?> CreateJobAsync(string name, address? jobAddress, businessRecord? customer, contact? contact)
        {
            if (_locator.Current.CurrentUser() is not { } user || !CardsAuthorization.IsCreateAuthorized(user, "Jobs"))
            {
                _snackbar.Add("You are not authorized to create jobs.", Severity.Warning);
                return null;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                _snackbar.Add("Job name is required.", Severity.Warning);
                return null;
            }

            job? created = null;

            await _busy.While(async () =>
            {
                try
                {
                    var job = await _jobService.GetNewJob();
                    if (job == null)
                        return;
                    job.name = name.Trim();
                    // The written date and the received date are both set to the local time at
                    // creation.
                    job.date = DateTime.Now;
                    job.Received = DateTime.Now;

                    if (jobAddress != null)
                        jobAddress.CopyTo(job.address);

                    if (customer != null)
                        job.customer = customer;

                    if (contact != null)
                        job.SetContact(contact);

                    await _jobService.SaveDocument(job);
                    // The new job is put at the front of _allJobs. ApplyFilter may still hide it
                    // if the current filters exclude it.
                    _allJobs.Insert(0, job);
                    ApplyFilter();
                    _snackbar.Add("Created job " + job.number + ".", Severity.Success);
                    created = job;
                }
                catch (Exception e)
                {
                    _snackbar.Add("Error creating job: " + e.Message, Severity.Error);
                }
            });

            return created;
        }

        /// <summary>
        /// Deletes jobs one at a time, so one failure produces its own message and does not stop
        /// the rest. The input is copied first so the loop does not enumerate a sequence that
        /// changes as it goes.
        /// </summary>
        public async Task DeleteSelectedJobsAsync(IEnumerable<job> jobsToDelete)
        {
            if (jobsToDelete == null || !jobsToDelete.Any())
                return;

            await _busy.While(async () =>
            {
                foreach (var j in jobsToDelete.ToList())
                {
                    try
                    {
                        if (await _jobService.DeleteJob(j))
                        {
                            // Removes the job from both lists so the view updates without a
                            // reload.
                            _allJobs.Remove(j);
                            _filteredJobs.Remove(j);
                        }
                        else
                        {
                            _snackbar.Add("Could not delete " + j.number + ".", Severity.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        _snackbar.Add("Failed to delete " + j.number + ": " + ex.Message, Severity.Error);
                    }
                }
            });
            Notify();
        }

        public async Task CreateTeamChannelForSelectedJobAsync()
        {
            if (SelectedJob == null)
            {
                _snackbar.Add("Please select a job first.", Severity.Warning);
                return;
            }

            if (_teamsGraph == null)
            {
                _snackbar.Add("Teams integration is not configured.", Severity.Warning);
                return;
            }

            await _busy.While(async () =>
            {
                try
                {
                    var channelService = new JobTeamsChannelService(_teamsGraph);
                    var request = new TeamsChannelCreateRequest
                    {
                        CustomerDisplayName = TeamsChannelLogic.CustomerDisplayName(SelectedJob)
                    };
                    var result = await channelService.CreateForJobAsync(SelectedJob, request);
                    if (result.Succeeded)
                    {
                        // A warning from the result takes priority over the success text and
                        // lowers the message's severity to Warning.
                        var message = result.Warning ?? $"Teams channel created: {result.Channel?.DisplayName}";
                        _snackbar.Add(message, result.Warning == null ? Severity.Success : Severity.Warning);
                    }
                    else
                    {
                        _snackbar.Add(result.Error ?? "Failed to create Teams channel.", Severity.Error);
                    }
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error creating Teams channel: " + ex.Message, Severity.Error);
                }
            });
            Notify();
        }

        /// <summary>
        /// Tries the team and channel ids stored on the job first. Otherwise it looks up the
        /// channel by job number and writes the found ids back onto the in-memory job. The result
        /// is null or empty when no channel is found.
        /// </summary>
        public async Task<string?> GetTeamsChannelWebUrlAsync(job job)
        {
            if (_teamsGraph == null)
            {
                _snackbar.Add("Teams integration is not configured.", Severity.Warning);
                return null;
            }

            string? url = null;
            await _busy.While(async () =>
            {
                try
                {
                    if (job.TeamChannelId.NotEmpty() && job.TeamId.NotEmpty())
                        url = await _teamsGraph.GetChannelWebUrlAsync(job.TeamId!, job.TeamChannelId!);

                    if (url == null)
                    {
                        var channel = await _teamsGraph.LookupChannel(job.number!);
                        if (channel != null)
                        {
                            job.TeamChannelId = channel.Id;
                            job.TeamChannelName = channel.DisplayName;
                            var team = await _teamsGraph.GetTeam(channel);
                            if (team != null)
                                job.TeamId = team.Id;
                            url = channel.WebUrl;

                            // When the looked-up channel has no web URL, the URL is requested
                            // again using the ids just stored on the job.
                            if (url.IsEmpty() && job.TeamId.NotEmpty() && job.TeamChannelId.NotEmpty())
                                url = await _teamsGraph.GetChannelWebUrlAsync(job.TeamId, job.TeamChannelId);
                        }
                    }

                    if (url.IsEmpty())
                        _snackbar.Add("No Teams channel found for this job.", Severity.Info);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error opening Teams channel: " + ex.Message, Severity.Error);
                }
            });
            Notify();
            return url;
        }

        public void OpenJob(job j)
        {
            _snackbar.Add($"Open job {j.number} - navigation not wired in this skeleton yet.", Severity.Info);
        }

        /// <summary>
        /// A refresh is a full reload with the busy indicator.
        /// </summary>
        public Task RefreshAsync() => LoadAsync();

        /// <summary>
        /// Sets up sync only when a sync service exists and no group is registered yet. It waits
        /// for the service to finish initializing before registering.
        /// </summary>
        private async Task EnsureJobSyncAsync()
        {
            if (_syncService == null || _jobsSyncGroup != null)
                return;
            try
            {
                await _syncService.Initializing;
                // The company id comes from the first loaded job. When it is missing or blank,
                // IncludeCompanyId is false.
                var companyId = _allJobs.FirstOrDefault()?.CompanyId;
                _jobsSyncGroup = new GroupSync
                {
                    GroupName = "Jobs",
                    CompanyId = companyId,
                    IncludeCompanyId = !string.IsNullOrWhiteSpace(companyId)
                };
                await _syncService.RegisterUpdatesFor(_jobsSyncGroup);
                if (!_syncSubscribed)
                {
                    _syncService.DocumentUpdated += OnDocumentUpdatedFromSync;
                    _syncService.DocumentDeleted += OnDocumentDeletedFromSync;
                    _syncSubscribed = true;
                }
            }
            catch (Exception ex)
            {
                _snackbar?.Add("Live sync unavailable: " + ex.Message, Severity.Warning);
            }
        }

        /// <summary>
        /// The document contents are not inspected. Any update, like any delete below, schedules a
        /// full reload.
        /// </summary>
        private void OnDocumentUpdatedFromSync(JsonDocument doc)
        {
            if (doc == null || Volatile.Read(ref _disposed) == 1)
                return;
            _syncRefresh.Run(RefreshFromSyncAsync);
        }

        private void OnDocumentDeletedFromSync(JsonDocument doc)
        {
            if (doc == null || Volatile.Read(ref _disposed) == 1)
                return;
            _syncRefresh.Run(RefreshFromSyncAsync);
        }

        /// <summary>
        /// Moves the reload onto the UI dispatcher without the busy indicator. The load reports its
        /// own errors, and only dispatch failures reach this handler.
        /// </summary>
        internal async Task RefreshFromSyncAsync()
        {
            if (Volatile.Read(ref _disposed) == 1)
                return;

            try
            {
                await DispatcherService.CurrentDispatcher
                    .InvokeAsync(async () =>
                    {
                        // Disposal is checked again here because it may happen while the work
                        // waits for the dispatcher.
                        if (Volatile.Read(ref _disposed) == 1)
                            return;
                        await LoadJobsCoreAsync(showBusy: false, failure: "Job manager live sync refresh failed");
                    })
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Job manager live sync refresh failed: {ex}");
                ErrorServiceFactory.Current?.SendAsync(ex);
            }
        }

        private void Notify() => OnChange?.Invoke();

        /// <summary>
        /// Saves everything pending in the repository, not only the selected job, after checking
        /// edit permission.
        /// </summary>
        public async Task SaveAsync()
        {
            if (!ManagerSaveLogic.CanEditJobs(_locator))
            {
                _snackbar.Add("You are not authorized to save jobs.", Severity.Warning);
                return;
            }

            await _busy.While(async () =>
            {
                try
                {
                    await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository(), default);
                    _snackbar.Add("Saved.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
                }
            });
        }

        /// <summary>
        /// Sets the disposed flag first, so in-flight loads and sync handlers see it before the
        /// resources they use are released.
        /// </summary>
        public void Dispose()
        {
            Volatile.Write(ref _disposed, 1);
            _syncRefresh.Dispose();
            lock (_loadGate)
            {
                _loadCts?.Cancel();
                _loadCts?.Dispose();
                _loadCts = null;
            }

            _busy.OnChange -= Notify;
            if (_syncSubscribed && _syncService != null)
            {
                _syncService.DocumentUpdated -= OnDocumentUpdatedFromSync;
                _syncService.DocumentDeleted -= OnDocumentDeletedFromSync;
                _syncSubscribed = false;
            }
            if (_jobsSyncGroup != null && _syncService != null)
            {
                _syncService.RemoveGroupRegistration(_jobsSyncGroup);
                _jobsSyncGroup = null;
            }
        }
    }
}
