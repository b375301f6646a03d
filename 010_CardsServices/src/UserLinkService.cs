/*
 * Keeps two sorted, observable sets of user links fetched through IUserService and reloads them at
 * most once per five minutes through EnsureUsersLoaded. Both Links and ActiveLinks stay null until
 * LoadUsers first runs.
 */
using Cards.Documents;
using DynamicData;
using Calteto.Documents;
using Calteto.Repository;
using DynamicData.Binding;

namespace Cards.Services;

public class UserLinkService : PropertyChangedBase, IUserLinkService
{
    DocumentSet<UserLink> _userLinks;
    DocumentSet<UserLink> _activeuserLinks;
    IUserService _userService;
    DateTime _lastLoaded;

    public UserLinkService(IUserService serv)
    {
        try
        {
            _userService = serv;
        }
        catch
        {
        }
    }

    public async Task LoadUsers()
    {
        var res = await _userService.Links();
        // All links are sorted by DisplayName descending.
        _userLinks = res.AsObservableChangeSet().Sort(SortExpressionComparer<UserLink>.Descending(u => u.DisplayName), resetThreshold: 50).DocumentSet();
        RaisePropertyChanged("Links");
        var act = await _userService.ActiveLinks();
        // Active links are sorted by DisplayName ascending, the reverse of Links.
        _activeuserLinks = act.AsObservableChangeSet().Sort(SortExpressionComparer<UserLink>.Ascending(u => u.DisplayName), resetThreshold: 50).DocumentSet();
        RaisePropertyChanged("ActiveLinks");
        // The timestamp is set only after both fetches succeed, so if either throws, the next
        // EnsureUsersLoaded tries again.
        _lastLoaded = DateTime.Now;
    }

    public async Task EnsureUsersLoaded()
    {
        // _lastLoaded starts at DateTime.MinValue, so the first call always loads.
        if (DateTime.Now - _lastLoaded > new TimeSpan(0,5,0 ) )
            await LoadUsers();
    }

    public DocumentSet<UserLink> Links
    {
        get 
        {            
            return _userLinks; 
        }
    }

    public DocumentSet<UserLink> ActiveLinks
    {
        get
        {
            return _activeuserLinks;
        }
    }


}
