/*
 * View model that holds a page source string, empty at first, and lets callers set its display
 * name as a title.
 */
using Cards.Micro;
using Calteto.Repository;

namespace DorriRio.WebViews;

public class WebPageViewModel : CardsViewModelBase
{
    public WebPageViewModel(ILocator loc) : base(loc)
    {
    }

    private string _source = string.Empty;
    public string Source
    {
        get { return _source; }
        set { Set(ref _source, value); }
    }

    public void SetTitle(string title)
    {
        this.SetDisplayName(title);
    }
}
