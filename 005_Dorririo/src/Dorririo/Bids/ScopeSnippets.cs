/*
 * Scope snippet list. The view model takes the repository's scopeSnippet set at construction. It
 * then loads snippets from ScopeSnippetService under Busy and stores them into the repository.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Cards.Services;
using Calteto.Repository;
using Cards.Documents;
using System.Threading.Tasks;

namespace DorriRio.Bids;


public partial class ScopeSnippetView : UserControl
{
    public ScopeSnippetView()
    {
        InitializeComponent();
    }
}

public class ScopeSnippetViewModel : CardsViewModelBase
{
    private ScopeSnippetService _service;
    private DocumentSet<scopeSnippet> _snippets;
    private scopeSnippet _selectedSnippet;

    public ScopeSnippetViewModel(ScopeSnippetService service, ILocator loc) : base(loc)
    {
        _service = service;
        _snippets = Repository.DocumentSet<scopeSnippet>();
        Busy(LoadSnippets);
    }

    public override string DisplayName => "Scope Snippets";

    /// <summary>
    /// The snippet is marked new before StoreNew and then made the SelectedSnippet.
    /// </summary>
    public void NewSnippet()
    {
        var snippet = new scopeSnippet();
        snippet.SetAsNew();
        snippet.Name = "New Snippet";
        Repository.StoreNew(snippet);
        SelectedSnippet = snippet;
    }

    public scopeSnippet SelectedSnippet
    {
        get => _selectedSnippet;
        set => Set(ref _selectedSnippet, value, nameof(SelectedSnippet));
    }
    
    /// <summary>
    /// Fetched snippets go into the repository rather than into _snippets, which is never
    /// reassigned, so Snippets keeps the same set object.
    /// </summary>
    public async Task LoadSnippets()
    {
        var snippets = await _service.GetScopeSnippets();
        Repository.StoreItems(snippets);
    }

    public DocumentSet<scopeSnippet> Snippets => _snippets;

}
