/*
 * Holds the state and commands behind the Bid Recap page. It loads bid and award data for a date
 * range, keeps a filter, and lazily derives the summary result, monthly trend and list rows,
 * caching each until the data, filter or list kind changes. Every period or range change goes
 * through LoadRangeAsync, which runs inside the busy service and drops the outcome of any load
 * that a later load has superseded. OnChange fires after each state change, and also whenever the
 * busy service changes, until Dispose unhooks it. Drill methods set the list kind and filter
 * together and raise ListRequested so the page can show the list.
 */
using Dorririo.UI.Bids.Recap;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Presentation state and commands for the Bid Recap page.</summary>
public class BidsOverviewViewModel : IDisposable
{
    /// <summary>
    /// Chip kinds that RemoveChip matches on to decide which part of the filter to drop.
    /// </summary>
    public const string EstimatorChip = "estimator";
    public const string CustomerChip = "customer";
    public const string StatusChip = "status";
    public const string MonthChip = "month";

    private readonly IBidRecapDataSource _source;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    /// <summary>
    /// Incremented at the start of each load; a finishing load compares its own number against it,
    /// so only the most recent load applies its data or error.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// Lazily built caches, where null means rebuild on the next read; Invalidate clears all three.
    /// </summary>
    private BidRecapResult? _result;
    private IReadOnlyList<BidRecapMonthRow>? _trend;
    private IReadOnlyList<BidRecapListRow>? _listRows;

    public event Action? OnChange;
    public event Action? ListRequested;

    public BidsOverviewViewModel(IBidRecapDataSource source, BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _source = source;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;

        // Raises OnChange when the busy state changes; Dispose removes this handler so the busy
        // service no longer holds a reference to this instance.
        _busy.OnChange += Notify;

        // The property initializer for Today has already run here, so this initial range uses the
        // default clock even if a test clock is assigned later; LoadAsync reuses this range.
        var (from, to) = BidRecapPeriods.Range(Period, Today());
        From = from;
        To = to;
        // Starts with empty data so the derived properties can be read before any load, while
        // HasLoaded stays false.
        Data = BidRecapData.Empty(from, to);
    }

    public ILocator Locator => _locator;

    /// <summary>Supplies today's date; tests and demos can inject a clock.</summary>
    public Func<DateTime> Today { get; set; } = () => DateTime.Today;

    public bool IsBusy => _busy.IsBusy;

    public BidRecapPeriod Period { get; private set; } = BidRecapPeriod.ThisQuarter;
    /// <summary>
    /// Period of the last successful load; after a failed load, Period reverts to it so the
    /// selector matches the data on screen.
    /// </summary>
    private BidRecapPeriod _loadedPeriod = BidRecapPeriod.ThisQuarter;
    public DateTime From { get; private set; }
    public DateTime To { get; private set; }
    public bool HasLoaded { get; private set; }
    public bool LoadStarted { get; private set; }
    public string? LoadError { get; private set; }
    public BidRecapData Data { get; private set; }

    private BidRecapFilter _filter = BidRecapFilter.None;

    public BidRecapFilter Filter
    {
        get => _filter;
        set
        {
            // Assigning null means no filter, and an equal filter skips both cache invalidation
            // and notification.
            var next = value ?? BidRecapFilter.None;
            if (next.Equals(_filter))
                return;
            _filter = next;
            Invalidate();
            Notify();
        }
    }

    public BidRecapListKind ListKind { get; private set; } = BidRecapListKind.Bids;
    /// <summary>
    /// Each cache is built on first read for the current data and filter; ListRows reads Result, so
    /// it fills _result as well.
    /// </summary>
    public BidRecapResult Result => _result ??= BidRecapCalculator.Calculate(Data, _filter);
    public IReadOnlyList<BidRecapMonthRow> Trend => _trend ??= BidRecapCalculator.Months(Data, _filter);
    public IReadOnlyList<BidRecapListRow> ListRows => _listRows ??= BidRecapCalculator.ListRows(Result, ListKind);

    public IReadOnlyList<KeyValuePair<string, string>> EstimatorOptions { get; private set; } =
        Array.Empty<KeyValuePair<string, string>>();

    public IReadOnlyList<KeyValuePair<string, string>> CustomerOptions { get; private set; } =
        Array.Empty<KeyValuePair<string, string>>();

    public string Title => "Bid Recap";
    public string RangeLabel => $"{From:M/d/yyyy} – {To:M/d/yyyy}";

    public IReadOnlyList<BidRecapChip> Chips
    {
        get
        {
            // Chips are ordered estimators, customers, outcomes, then month; outcomes follow
            // BidRecapOutcomes.All order rather than the order in the filter.
            var chips = new List<BidRecapChip>();
            foreach (var key in _filter.Estimators)
                chips.Add(new BidRecapChip(EstimatorChip, key, "Estimator: " + EstimatorName(key)));
            foreach (var key in _filter.Customers)
                chips.Add(new BidRecapChip(CustomerChip, key, "Customer: " + CustomerName(key)));
            foreach (var outcome in BidRecapOutcomes.All.Where(_filter.Outcomes.Contains))
                chips.Add(new BidRecapChip(StatusChip, outcome.ToString(), $"Status: {BidRecapOutcomes.Label(outcome)}"));
            if (_filter.Month is { } month)
                chips.Add(new BidRecapChip(MonthChip, $"{month.Year}-{month.Month}", $"Month: {month.LongLabel}"));
            return chips;
        }
    }

    public Task LoadAsync() => LoadRangeAsync(From, To);

    public Task SetPeriodAsync(BidRecapPeriod period)
    {
        Period = period;
        // Custom only records the choice; nothing loads until SetCustomRangeAsync receives both
        // dates.
        if (period == BidRecapPeriod.Custom)
        {
            Notify();
            return Task.CompletedTask;
        }

        var (from, to) = BidRecapPeriods.Range(period, Today());
        return LoadRangeAsync(from, to);
    }

    public Task SetCustomRangeAsync(DateTime? from, DateTime? to)
    {
        // A half-picked range is ignored, and reversed dates are swapped, so picking the later
        // date first still loads an ascending range.
        if (from is null || to is null)
            return Task.CompletedTask;
        Period = BidRecapPeriod.Custom;
        var start = from.Value.Date;
        var end = to.Value.Date;
        if (end < start)
            (start, end) = (end, start);
        return LoadRangeAsync(start, end);
    }

    private async Task LoadRangeAsync(DateTime from, DateTime to)
    {
        LoadStarted = true;
        from = from.Date;
        to = to.Date;
        // Period is captured now because it can change before this load finishes.
        var period = Period;
        var version = Interlocked.Increment(ref _loadVersion);
        // Notifies before awaiting so the page can show that loading has started.
        Notify();
        await _busy.While(async () =>
        {
            try
            {
                var data = await _source.LoadAsync(from, to);
                // A newer load has started, so this result is dropped and From, To and Data stay
                // untouched.
                if (version != Volatile.Read(ref _loadVersion))
                    return;
                From = from;
                To = to;
                _loadedPeriod = period;
                Data = data;
                LoadError = null;
                HasLoaded = true;
                // Options are rebuilt from the new data and the current filter.
                RebuildOptions();
                // A month filter lying wholly before From or after To is cleared directly on the
                // field, so no extra notification fires; Invalidate follows.
                if (_filter.Month is { } filteredMonth && (filteredMonth.LastDay < From || filteredMonth.FirstDay > To))
                    _filter = _filter with { Month = null };
                Invalidate();
            }
            catch (Exception exception)
            {
                // A stale failure is also ignored. Otherwise the error is shown and reported, and
                // a failure to report it is swallowed so the handler cannot throw.
                if (version != Volatile.Read(ref _loadVersion))
                    return;
                Period = _loadedPeriod;
                LoadError = "Bid recap could not be loaded. " + exception.Message;
                _snackbar.Add(LoadError, Severity.Error);
                try { await _locator.SendErrorAsync(exception); } catch { }
            }
        });
        // Runs after success, failure and stale outcomes alike, so the page always refreshes.
        Notify();
    }

    /// <summary>
    /// A null list of keys is treated as empty.
    /// </summary>
    public void SetEstimators(IEnumerable<string> keys) => Filter = _filter.WithEstimators(keys ?? Array.Empty<string>());
    public void SetCustomers(IEnumerable<string> keys) => Filter = _filter.WithCustomers(keys ?? Array.Empty<string>());
    public void SetOutcomes(IEnumerable<BidRecapOutcome> outcomes) => Filter = _filter.WithOutcomes(outcomes ?? Array.Empty<BidRecapOutcome>());
    public void ClearFilters() => Filter = BidRecapFilter.None;

    public void RemoveChip(BidRecapChip chip)
    {
        // An unknown kind or an unparsable status key yields the same filter, so the setter then
        // does nothing.
        Filter = chip.Kind switch
        {
            EstimatorChip => _filter.WithoutEstimator(chip.Key),
            CustomerChip => _filter.WithoutCustomer(chip.Key),
            StatusChip when Enum.TryParse<BidRecapOutcome>(chip.Key, out var outcome) => _filter.WithoutOutcome(outcome),
            MonthChip => _filter with { Month = null },
            _ => _filter
        };
    }

    /// <summary>Selects a list view without changing the filters and requests the list.</summary>
    public void ShowList(BidRecapListKind kind) { SetListKind(kind); ListRequested?.Invoke(); }
    /// <summary>
    /// Only the list cache depends on the kind, so Result and Trend are kept.
    /// </summary>
    public void SetListKind(BidRecapListKind kind)
    {
        if (ListKind == kind)
            return;
        ListKind = kind;
        _listRows = null;
        Notify();
    }
    /// <summary>
    /// Kind and list cache are reset here because the Filter setter skips invalidation when the
    /// estimator filter is unchanged. Notify runs for the same reason, and the estimator filter is
    /// replaced by this single key.
    /// </summary>
    public void DrillEstimator(string key, BidRecapListKind kind)
    {
        ListKind = kind;
        _listRows = null;
        Filter = _filter.WithEstimators(new[] { key });
        Notify();
        ListRequested?.Invoke();
    }

    public void DrillCustomer(string key, BidRecapListKind kind)
    {
        ListKind = kind;
        _listRows = null;
        Filter = _filter.WithCustomers(new[] { key });
        Notify();
        ListRequested?.Invoke();
    }

    public void DrillOutcome(BidRecapOutcome outcome)
    {
        // Drilling into the award outcome leaves the current list view intact;
        // other outcomes switch to the bids list.
        ListKind = outcome == BidRecapOutcome.Awarded ? ListKind : BidRecapListKind.Bids;
        _listRows = null;
        Filter = _filter.WithOutcomes(new[] { outcome });
        Notify();
        ListRequested?.Invoke();
    }

    public void DrillMonth(BidRecapMonth month, BidRecapListKind kind)
    {
        ListKind = kind;
        _listRows = null;
        // Drilling into the month already selected clears it, and in that case no list is
        // requested.
        Filter = _filter with { Month = _filter.Month == month ? null : month };
        Notify();
        if (_filter.Month is not null)
            ListRequested?.Invoke();
    }

    /// <summary>
    /// A missing key gives a default pair with a null Value, so the fallback applies: an empty key
    /// becomes "Unassigned", and any other key shows itself.
    /// </summary>
    public string EstimatorName(string key) =>
        EstimatorOptions.FirstOrDefault(o => o.Key == key).Value ?? (key.Length == 0 ? "Unassigned" : key);
    public string CustomerName(string key) =>
        CustomerOptions.FirstOrDefault(o => o.Key == key).Value ?? (key.Length == 0 ? "No customer" : key);

    private void RebuildOptions()
    {
        // Labels come from both bids and awards, so estimators that appear only on awards are
        // still listed.
        EstimatorOptions = Options(
            Data.Bids.Select(b => (b.EstimatorKey, b.Estimator)).Concat(Data.Awards.Select(a => (a.EstimatorKey, a.Estimator))),
            _filter.Estimators,
            EstimatorOptions,
            "Unassigned");
        CustomerOptions = Options(
            Data.Bids.Select(b => (b.CustomerKey, b.Customer)).Concat(Data.Awards.Select(a => (a.CustomerKey, a.Customer))),
            _filter.Customers,
            CustomerOptions,
            "No customer");
    }

    private static List<KeyValuePair<string, string>> Options(
        IEnumerable<(string Key, string Label)> rows,
        IEnumerable<string> active,
        IReadOnlyList<KeyValuePair<string, string>> previous,
        string blankLabel)
    {
        // Retain the label an actively filtered estimator/customer was last known by, so its chip
        // keeps its label even when the loaded range holds none of its bids.
        var known = previous.ToDictionary(o => o.Key, o => o.Value, StringComparer.Ordinal);
        var retained = active.Select(k => (k, known.TryGetValue(k, out var label) ? label : k.Length == 0 ? blankLabel : k));
        // Loaded rows come before retained ones, so for each key the label from the loaded data
        // wins. Blank keys sort last, and the rest sort by label ignoring case; for example,
        // labels Zed, amy and a blank key give amy, Zed, then the blank key.
        return rows.Concat(retained)
            .GroupBy(p => p.Item1, StringComparer.Ordinal)
            .Select(g => new KeyValuePair<string, string>(g.Key, g.First().Item2))
            .OrderBy(p => p.Key.Length == 0)
            .ThenBy(p => p.Value, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private void Invalidate()
    {
        _result = null;
        _trend = null;
        _listRows = null;
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}
