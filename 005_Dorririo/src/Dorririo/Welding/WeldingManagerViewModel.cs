/*
 * View model for browsing and editing welder qualifications. LoadMore pulls pages from the
 * qualification service through the repository into an observable list. Choosing a current
 * qualification builds a new view bound to it as the shown content. The paged query is made lazily
 * from Filter and kept until Clear drops it, so a new filter takes effect only after Clear. New
 * qualifications are stored at once and selected.
 */
using Cards.Documents;
using Cards.Services;
using System.Collections.ObjectModel;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Welding;

public class WeldingManagerViewModel : CardsViewModelBase
{
    private WelderQualificationService _wqService;

    public WeldingManagerViewModel(TMessenger caller, WelderQualificationService wqService, ILocator loc) : base(loc)
    {
        _wqService = wqService;
        _caller = caller;
        _qualifications = [];
    }
    public override string DisplayName => "Welder Qualification";
    private string _filter = string.Empty;
    private PagedQuery<WelderQualification> pagedResults;
    private ObservableCollection<WelderQualification> _qualifications;
    public ObservableCollection<WelderQualification> Qualifications
    {
        get { return _qualifications; }
        private set
        {
            Set(ref _qualifications, value);
        }
    }

    /// <summary>
    /// Dropping the query makes the next LoadMore start over with the current filter.
    /// </summary>
    public void Clear()
    {
        _qualifications.Clear();
        pagedResults = null;
    }
    public void LoadMore() { Busy(LoadMoreAsync); }
    private async Task LoadMoreAsync()
    {
        // The first call after construction or Clear builds the query. Each later call runs its
        // next page, and the repository's stored items are appended.
        if (pagedResults == null) { pagedResults = NewQuery(); }
        var results = await pagedResults.ExecuteNext();
        var items = Repository.StoreItems<WelderQualification>(results);
        Qualifications.AddRange(items);
    }
    public void NewQualification()
    {
        var wq = new WelderQualification();
        wq.SetNewId();
        // Both dates start as today with no time part.
        wq.TestDate = DateTime.Now.Date;
        wq.DateSigned = DateTime.Now.Date;
        Repository.StoreNew(wq);
        Qualifications.Add(wq);
        CurrentQualification = wq;
    }
    public void DeleteQualification()
    {
        var q = CurrentQualification;
        if (q != null)
        {
            Repository.Delete(q);
            Qualifications.TryRemove(q);
        }
    }

    private WelderQualification _currentQualification;
    public WelderQualification CurrentQualification
    {
        get { return _currentQualification; }
        set
        {
            // Only a real change rebuilds the content view, so selecting the same item again keeps
            // the current one.
            if (Set(ref _currentQualification, value)) { UpdateContent(); }
        }
    }

    private void UpdateContent()
    {
        WelderQualificationView v = new();
        v.DataContext = CurrentQualification;
        WeldingContent = v;
    }
    public string Filter
    {
        get { return _filter; }
        set { Set(ref _filter, value); }
    }

    private PagedQuery<WelderQualification> NewQuery()
    {
        return _wqService.PagedQuery(Filter, 20);
    }

    private object _weldingContent;
    public object WeldingContent
    {
        get { return _weldingContent; }
        set { Set(ref _weldingContent, value); }
    }
}
