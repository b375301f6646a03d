using Cards.Documents;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// State and staged-mutation logic for the scope review screen that converts a bid into a
/// job. Job extra prices copied from the bid's prices are staged on the extra and in the
/// repository. If the user closes the dialog, caller must call <see cref="RevertStagedPrices"/>
/// to remove staged entries from <see cref="jobExtra.Prices"/> and delete them from the repository.
/// </summary>
public class CreateJobFromBidViewModel
{
    private readonly IBid _bid;
    private readonly jobExtra _extra;
    private readonly IRepository _repository;
    private readonly ILocator _locator;
    private readonly BidFunctionService _bidService;
    private readonly List<jobExtraPrice> _stagedPrices = new();

    public CreateJobFromBidViewModel(IBid bid, jobExtra extra, IRepository repository, ILocator locator,
        BidFunctionService bidService)
    {
        _bid = bid;
        _extra = extra;
        _repository = repository;
        _locator = locator;
        _bidService = bidService;
        ScopeName = bid.scopeName ?? string.Empty;
    }

    public string ScopeName { get; set; } = string.Empty;

    public jobExtra Extra => _extra;

    public IReadOnlyList<jobExtraPrice> Prices => _stagedPrices;

    public decimal Total => _stagedPrices.Sum(p => p.DisplayPrice);

    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Loads bidPrice details for this bid and stages jobExtraPrice copies across them.
    /// Prefers locally-stored prices; when none are local, fetches them from the server.
    /// The details are <b>stored</b> in the repository before staging.
    /// </summary>
    public async Task LoadPricesAsync()
    {
        // Nothing is staged when the bid has no prices, but IsLoaded is still set, so the view can
        // tell an empty bid from one not yet loaded.
        var bidPrices = (await BidPricesForJobExtraAsync()).ToList();
        if (bidPrices.Count == 0)
        {
            IsLoaded = true;
            return;
        }

        // The bid prices are stored before being converted, so they are in the repository before
        // AsExtraPrice runs and before anything is staged.
        _repository.StoreItems(bidPrices);

        foreach (var bidPrice in bidPrices)
        {
            var jobPrice = bidPrice.AsExtraPrice();
            // Without a new Id the copy would keep the bid price's identity and might not be
            // treated as a new row.
            jobPrice.SetNewId(); // fresh Id so save/convert treats it as a new staged row

            // The staged price is added to the extra, stored as new and tracked here;
            // RevertStagedPrices undoes the first two using this list.
            _extra.Prices.Add(jobPrice);
            _repository.StoreNew(jobPrice);
            _stagedPrices.Add(jobPrice);
        }

        IsLoaded = true;
    }

    /// <summary>Undo staged mutations: remove prices from the extra, and delete from repository.</summary>
    public void RevertStagedPrices()
    {
        // SafeRemove is used for the extra's list, and the staging list is cleared after the loop,
        // so calling revert a second time does nothing.
        foreach (var p in _stagedPrices)
        {
            _extra.Prices.SafeRemove(p);
            _repository.Delete(p);
        }
        _stagedPrices.Clear();
    }

    /// <summary>
    /// Prices for <see cref="LoadPricesAsync"/>: in-memory bid prices when loaded; otherwise
    /// <see cref="BidFunctionService.LoadBidPrices"/>.
    /// </summary>
    private async Task<IEnumerable<bidPrice>> BidPricesForJobExtraAsync()
    {
        // Local prices win even if the server has more; the server is asked only when none are
        // present locally.
        var localPrices = bidEX.Prices(_bid, _locator).ToList();
        if (localPrices.Count > 0)
            return localPrices;

        return (await _bidService.LoadBidPrices(_bid.Id)).ToList();
    }
}
