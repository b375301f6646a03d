/*
 * Runs the Tasks tab's glue search. Setting SearchText starts a search, which asks SearchService
 * only for the item kinds that are both ticked in TaskSearchFlags and allowed by the current
 * user's permissions. Each serialized hit is turned into a document wrapped in SearchWrapper. Each
 * new search cancels the token of the one before it, so results that arrive after a newer search
 * has started are dropped. Changes to IsBusy and SearchItems are announced through PropertyChanged
 * for the bound view.
 */
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Job, bid, scope, po, shipper, wo, and submittal glue search for the
/// Tasks tab, over the shared SearchService, gated on the user's view
/// permissions. Results come back serialized and are turned into documents
/// wrapped for display.
/// </summary>
public sealed class WebTaskGlueSearch : ITaskGlueSearch, INotifyPropertyChanged
{
    private readonly SearchService _search;
    private readonly ActiveData _active;
    /// <summary>
    /// Token of the newest search, replaced on each search so that older searches can tell they are
    /// stale.
    /// </summary>
    private CancellationTokenSource? _work;
    private readonly List<SearchWrapper> _results = new();
    private string _text = string.Empty;

    public WebTaskGlueSearch(SearchService search, ActiveData active)
    {
        _search = search;
        _active = active;
        Settings = new TaskSearchFlags();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public TaskSearchFlags Settings { get; }

    ITaskSearchFlags ITaskGlueSearch.Settings => Settings;

    public bool IsBusy { get; private set; }

    public string SearchText
    {
        get => _text;
        set
        {
            _text = value ?? string.Empty;
            Raise();
            // The search starts without being awaited, so the setter returns at the search's first
            // await, or at once for a blank term.
            _ = SearchAsync();
        }
    }

    public IEnumerable SearchItems => _results;

    /// <summary>
    /// Scopes and submittals use the jobs view permission. With no current user, every CanSearch
    /// flag is false.
    /// </summary>
    public bool CanSearchJobs => _active.CurrentUser is not null && userEX.CanViewJobs(_active.CurrentUser);
    public bool CanSearchBids => _active.CurrentUser is not null && userEX.CanViewBids(_active.CurrentUser);
    public bool CanSearchScopes => _active.CurrentUser is not null && userEX.CanViewJobs(_active.CurrentUser);
    public bool CanSearchPOs => _active.CurrentUser is not null && userEX.CanViewPOs(_active.CurrentUser);
    public bool CanSearchShippers => _active.CurrentUser is not null && userEX.CanViewShippers(_active.CurrentUser);
    public bool CanSearchWOs => _active.CurrentUser is not null && userEX.CanViewWOs(_active.CurrentUser);
    public bool CanSearchSubmittals => _active.CurrentUser is not null && userEX.CanViewJobs(_active.CurrentUser);

    public void OpenFor(IEnumerable<Glue>? glue, IDocument? parent)
    {
        // The first glue with a non-blank link id wins. With none, a parent job or bid supplies
        // its number as the search term, and anything else sets an empty term, which clears the
        // results.
        var link = glue?.FirstOrDefault(link => !string.IsNullOrWhiteSpace(link.LinkToId));
        SearchText = link is not null
            ? TaskGlueSearch.NumberLine(link.DisplayText)
            : parent switch
            {
                IJob job => job.number,
                IBid bid => bid.number,
                _ => string.Empty
            };
    }

    public void ClearSearch()
    {
        _results.Clear();
        SearchText = string.Empty;
        Raise(nameof(SearchItems));
    }

    private async Task SearchAsync()
    {
        _work?.Cancel();
        var cts = new CancellationTokenSource();
        _work = cts;

        var term = SearchText;

        // A blank term clears the results and skips both the service call and the busy flag.
        if (string.IsNullOrWhiteSpace(term))
        {
            _results.Clear();
            Raise(nameof(SearchItems));
            return;
        }

        IsBusy = true;
        Raise(nameof(IsBusy));

        try
        {
            var found = await _search.Search(term, AllowedTypes());

            // The token is only checked after the call returns, so a superseded search still runs
            // but its hits never replace the newer ones.
            if (cts.IsCancellationRequested)
                return;

            _results.Clear();
            // A null result or null Items gives no hits. A result of another type fails the cast
            // and lands in the catch below.
            foreach (var serialized in ((QueryResults<System.Text.Json.JsonDocument>)found)?.Items
                                       ?? new List<System.Text.Json.JsonDocument>())
            {
                var document = GenericsService.AsDocument(serialized);

                // Hits that cannot be turned into a document are skipped.
                if (document is not null)
                    _results.Add(new SearchWrapper(document));
            }

            Raise(nameof(SearchItems));
        }
        catch (Exception error)
        {
            Console.WriteLine($"Task glue search failed: {error.Message}");
        }
        finally
        {
            IsBusy = false;
            Raise(nameof(IsBusy));
        }
    }

    private SearchTypes AllowedTypes()
    {
        // Each kind needs both its tick and the matching permission. For example, SearchBids
        // ticked with CanViewBids false leaves Bids off.
        var ticked = Settings;
        var user = _active.CurrentUser;

        return new SearchTypes
        {
            Jobs = ticked.SearchJobs && user is not null && userEX.CanViewJobs(user),
            Bids = ticked.SearchBids && user is not null && userEX.CanViewBids(user),
            Scopes = ticked.SearchScopes && user is not null && userEX.CanViewJobs(user),
            POs = ticked.SearchPOs && user is not null && userEX.CanViewPOs(user),
            Shippers = ticked.SearchShippers && user is not null && userEX.CanViewShippers(user),
            WOs = ticked.SearchWOs && user is not null && userEX.CanViewWOs(user),
            Submittals = ticked.SearchSubmittals && user is not null && userEX.CanViewJobs(user)
        };
    }

    private void Raise([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

/// <summary>Which kinds of item the task glue search looks for.</summary>
public sealed class TaskSearchFlags : ITaskSearchFlags, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool SearchJobs { get => _jobs; set => Set(ref _jobs, value); }
    /// <summary>
    /// Jobs and bids are searched by default, and the other kinds start off.
    /// </summary>
    private bool _jobs = true;

    public bool SearchBids { get => _bids; set => Set(ref _bids, value); }
    private bool _bids = true;

    public bool SearchScopes { get => _scopes; set => Set(ref _scopes, value); }
    private bool _scopes;

    public bool SearchPOs { get => _pos; set => Set(ref _pos, value); }
    private bool _pos;

    public bool SearchShippers { get => _shippers; set => Set(ref _shippers, value); }
    private bool _shippers;

    public bool SearchWOs { get => _wos; set => Set(ref _wos, value); }
    private bool _wos;

    public bool SearchSubmittals { get => _submittals; set => Set(ref _submittals, value); }
    private bool _submittals;

    private void Set(ref bool field, bool value, [CallerMemberName] string? name = null)
    {
        // Only a real change raises PropertyChanged, so setting the same value twice sends one
        // notification.
        if (field == value)
            return;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
