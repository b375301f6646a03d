/*
 * A menu item that builds four submenus (Preview, Print, Save to Pdf and Design) and sends each
 * click to the object bound to its ReportPrint property. Before each action, a BeforeClick
 * subscriber can supply data for the chosen PrintType, and that data is stored in PrintData.
 * ReportPrint and DxReportPrint both implement this printing contract. Each gets its report from a
 * sync or async callback passed to its constructor, then hands the report the messenger, title and
 * print type.
 */
using Cards.Reports;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tools;
public class ReportMenuItem : MenuItem
{
    public ReportMenuItem()
    {
        // The submenus are created once, during construction, and this call order is the order
        // they appear in the menu.
        AddChildren();
    }
    /// <summary>
    /// With several subscribers, only the last handler's return value reaches PrintData; with none,
    /// PrintData is set to null on every click.
    /// </summary>
    public event Func<PrintType, object?>? BeforeClick;
    private void AddChildren()
    {
        AddPreview();
        AddPrint();
        AddPdf();
        AddDesign();
    }
    private MenuItem AddPreview()
    {
        var menuitem0 = new MenuItem();
        menuitem0.Header = "Preview";
        menuitem0.Click += PreviewClick;
        Items.Add(menuitem0);
        return menuitem0;
    }
    private MenuItem AddPrint()
    {
        var menuitem0 = new MenuItem();
        menuitem0.Header = "Print";
        menuitem0.Click += PrintClick;
        Items.Add(menuitem0);
        return menuitem0;
    }
    private MenuItem AddDesign()
    {
        var menuitem0 = new MenuItem();
        menuitem0.Header = "Design";
        menuitem0.Click += DesignClick;
        Items.Add(menuitem0);
        return menuitem0;
    }
    private void DesignClick(object sender, RoutedEventArgs e)
    {
        // Clicks do nothing while ReportPrint is null or bound to an object that does not
        // implement IReportPrint.
        if (ReportPrint is not IReportPrint rp) return;
        rp.PrintData = BeforeClick?.Invoke(PrintType.Design);
        rp.Design();
    }
    private MenuItem AddPdf()
    {
        var menuitem0 = new MenuItem();
        menuitem0.Header = "Save to Pdf";
        menuitem0.Click += PdfClick;
        Items.Add(menuitem0);
        return menuitem0;
    }
    private void PdfClick(object? sender, RoutedEventArgs e)
    {
        if (ReportPrint is not IReportPrint rp) return;
        rp.PrintData = BeforeClick?.Invoke(PrintType.Pdf);
        rp.SaveToPdf();
    }
    private void PrintClick(object sender, RoutedEventArgs e)
    {
        if (ReportPrint is not IReportPrint rp) return;
        rp.PrintData = BeforeClick?.Invoke(PrintType.Print);
        rp.Print();
    }
    private void PreviewClick(object sender, RoutedEventArgs e)
    {
        if (ReportPrint is not IReportPrint rp) return;
        rp.PrintData = BeforeClick?.Invoke(PrintType.Preview);
        rp.Preview();
    }
    /// <summary>
    /// Typed as object so it can be bound to any value; only IReportPrint implementations have an
    /// effect.
    /// </summary>
    public object? ReportPrint
    {
        get { return GetValue(ReportPrintProperty); }
        set { SetValue(ReportPrintProperty, value); }
    }

    // Using a DependencyProperty as the backing store for ReportPrint.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty ReportPrintProperty =
        DependencyProperty.Register("ReportPrint", typeof(object), typeof(ReportMenuItem), new PropertyMetadata(null));

}
public class ReportPrint : IReportPrint
{
    /// <summary>
    /// Only one of these two callbacks is set, depending on which constructor was used.
    /// </summary>
    private readonly Func<ReportPrint, ReportAdv>? _getReport;
    private readonly Func<ReportPrint, Task<ReportAdv>>? _getReportAsync;
    private TMessenger _caller;
    private string? _title;
    /// <summary>
    /// The menu fills this from BeforeClick just before each action runs.
    /// </summary>
    public object? PrintData { get; set; }
    public ReportPrint(Func<ReportPrint, ReportAdv> getReport, TMessenger caller)
    {
        _getReport = getReport;
        _caller = caller;
    }
    public ReportPrint(Func<ReportPrint, Task<ReportAdv>> getReport, TMessenger caller)
    {
        _getReportAsync = getReport;
        _caller = caller;
    }
    public string Title
    {
        get => _title!;
        set => _title = value;
    }
    public string? DefaultPath { get; set; }
    public async Task Design() => await InternalPrint(PrintType.Design);
    public async Task SaveToPdf() => await InternalPrint(PrintType.Pdf);
    public async Task Print() => await InternalPrint(PrintType.Print);
    public async Task Preview() => await InternalPrint(PrintType.Preview);
    /// <summary>
    /// Tries the synchronous callback first and uses the async one only if the first is absent or
    /// returns null. The report document is loaded before the action runs, and nothing happens if
    /// no report is produced.
    /// </summary>
    private async Task InternalPrint(PrintType ptype)
    {
        var report = _getReport?.Invoke(this); // try sync version first
        if (report is null && _getReportAsync is not null)
            report = await _getReportAsync(this);
        if (report is ReportAdv por)
        {
            await por.LoadReportDoc();
            por.PrintPreviewDesignSave(_caller, Title, ptype);
        }
    }

}
public class DxReportPrint : IReportPrint
{
    private readonly Func<DxReportPrint, DxReport>? _getReport;
    private readonly Func<DxReportPrint, Task<DxReport>>? _getReportAsync;
    private TMessenger _caller;
    private string? _title;
    private string? _defaultPath;
    /// <summary>
    /// Passed unchanged to every report action.
    /// </summary>
    private ILocator loc;

    public object? PrintData { get; set; }
    public string? DefaultPath 
    { 
        get => _defaultPath; 
        set => _defaultPath = value; 
    }
    public DxReportPrint(Func<DxReportPrint, DxReport> getReport, TMessenger caller, ILocator loc)
    {
        this.loc = loc;
        _getReport = getReport;
        _caller = caller;
    }
    public DxReportPrint(Func<DxReportPrint, Task<DxReport>> getReport, TMessenger caller, ILocator loc)
    {
        this.loc = loc;
        _getReportAsync = getReport;
        _caller = caller;
    }
    public string Title
    {
        get => _title!;
        set => _title = value;
    }
    public async Task Design() => await InternalPrint(PrintType.Design);
    public async Task SaveToPdf() => await InternalPrint(PrintType.Pdf);
    public async Task Print() => await InternalPrint(PrintType.Print);
    public async Task Preview() => await InternalPrint(PrintType.Preview);
    /// <summary>
    /// Uses the same lookup order as ReportPrint, but the DxReport performs the action itself and
    /// also receives DefaultPath and the locator.
    /// </summary>
    private async Task InternalPrint(PrintType ptype)
    {
        var report = _getReport?.Invoke(this); // try sync version first
        if (report is null && _getReportAsync is not null)
            report = await _getReportAsync.Invoke(this);
        if (report is not null)
            await report.PrintPreviewDesignSave(_caller, Title, ptype, _defaultPath, loc);
    }
}
