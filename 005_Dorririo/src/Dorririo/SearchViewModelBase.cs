/*
 * Gives search screens shared search state: setting the text runs a search through the
 * SearchService resolved at construction, and the results replace SearchItems as wrapped
 * documents. Which kinds of record are searched is recomputed for each search from the user's
 * authorization checks combined with the Settings flags, so a kind is searched only when both
 * allow it.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace  DorriRio;

public class SearchViewModelBase : CardsViewModelBase
{
    protected SearchService _service;
    private ObservableCollection<object> _searchItems;
    private string _searchText = string.Empty;
    public SearchViewModelBase(ILocator loc) : base(loc)
    {
        _service = Locator.Current.Resolve<SearchService>();
    }

    public string SearchText
    {
        get => _searchText;
        set => AssignSearchText(value, true);
    }
    /// <summary>
    /// Null becomes empty; passing search as false lets derived classes update the text without
    /// running a search.
    /// </summary>
    protected void AssignSearchText(string? text, bool search)
    {
        _searchText = text ?? string.Empty;
        RaisePropertyChanged(nameof(SearchText));
        if(search)
          FindNow();

    }

    public void ClearSearch()
    {
        // Clears the existing collection in place and resets the text without calling FindNow,
        // unlike the SearchText setter.
        SearchItems?.Clear();

        _searchText = string.Empty;
        RaisePropertyChanged(nameof(SearchText));
    }

    public virtual void FindNow() => Busy(PolulateSearchItems, _searchText);

    async Task PolulateSearchItems(string? searchText)
   {

      // Text that fails NotEmpty leaves SearchItems as it was; a null query result sets an empty
      // list.
      if (searchText.NotEmpty())
      {
        var qr = await _service.Search(searchText, searchtypes);
        if (qr is null)
            SearchItems = [];
        else
        {
          // Turns each JSON result into a document, drops those that come back null, and wraps the
          // rest for display.
          var sw = ((QueryResults<JsonDocument>)qr).Items.Select(d => (object?)d.AsDocument()).Where(d=>d != null).Select(d=>new SearchWrapper(d!));
          SearchItems = new ObservableCollection<object>(sw);
        }

      }

   }

   public bool CanSearchJobs => CardsAuthorization.IsAuthorized(User(), "Jobs");
   public bool CanSearchScopes => CardsAuthorization.IsAuthorized(User(), "Jobs");
   public bool CanSearchBids => CardsAuthorization.IsAuthorized(User(), "Bids");
   public bool CanSearchShippers => CardsAuthorization.IsAuthorized(User(), "Shippers");
   public bool CanSearchPOs => CardsAuthorization.IsAuthorized(User(), "PurchaseOrders");
   public bool CanSearchWOs => CardsAuthorization.IsAuthorized(User(), "WorkOrders");
 
    public ObservableCollection<object> SearchItems
    {
        get => _searchItems;
        set => Set(ref _searchItems, value);
    }
    DorriRio.Services.ISearchSettings _settings1;
    public DorriRio.Services.ISearchSettings Settings
   {
      get => _settings1; set => Set(ref _settings1 , value);
   }

   protected SearchTypes searchtypes
   {
      get
      {
         // With Settings null every flag is false; for example, being authorized for Bids with
         // SearchBids false leaves Bids off.
         var t = new SearchTypes()
         {
            Jobs = CanSearchJobs && Settings?.SearchJobs == true,
            Bids = CanSearchBids && Settings?.SearchBids == true,
            POs = CanSearchPOs && Settings?.SearchPOs == true,
            WOs = CanSearchWOs && Settings?.SearchWOs == true,
            Shippers = CanSearchShippers && Settings?.SearchShippers == true,
            Scopes = CanSearchScopes && Settings?.SearchScopes == true,
         };


         return t;
      }

   }
}
