/*
 * Holds the state for saving a bid: the bid string is fixed at construction, while NewBid and
 * BidRevision are bindable flags that raise change notifications through Set.
 */
using Calteto.Repository;

namespace DorriRio.Bids;

public class BidSaveAsViewModel : CardsViewModelBase
{
    private readonly string _bid;
    private bool _newBid;
    private bool _bidRevision;

    public BidSaveAsViewModel(string bid, ILocator loc) : base(loc)
    {
        _bid = bid;
    }

    public string Bid => _bid;

    public bool NewBid
    {
        get => _newBid;
        set => Set(ref _newBid, value, nameof(NewBid));
    }

    public bool BidRevision
    {
        get => _bidRevision;
        set => Set(ref _bidRevision, value, nameof(BidRevision));
    }
}
