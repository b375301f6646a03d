using System.Windows;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// A report drawn as WPF pages: one date (and optionally a second date and a parameter) chosen by
/// the user; subclasses give the pages and the data behind them.
/// </summary>
public class BaseReport : IReport
{
    public BaseReport(ILocator loc)
    {
        Locator = loc;
    }

    protected ILocator Locator { get; }

    public virtual Task<IEnumerable<FrameworkElement>> GetPages() => Task.FromResult(Enumerable.Empty<FrameworkElement>());

    public virtual Task<IEnumerable<object>> GetData() => Task.FromResult(Enumerable.Empty<object>());

    public DateTime Date1 { get; set; } = DateTime.Today;
    public DateTime Date2 { get; set; } = DateTime.Today;

    public virtual bool Date1Visible => true;
    public virtual bool Date2Visible => false;
    public virtual string Date1Label => "Date";
    public virtual string Date2Label => "To";

    /// <summary>Letter, 8.5 by 11 inches, in device-independent units.</summary>
    public Size PageSize { get; set; } = new Size(8.5 * 96, 11 * 96);

    public DateTime PrintDate { get; } = DateTime.Now;

    public string Parameter { get; set; }
    public virtual string ParameterLabel => "";
    public virtual bool ParameterVisible => false;
}
