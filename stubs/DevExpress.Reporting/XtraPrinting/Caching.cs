// Stand-in for DevExpress.XtraPrinting.Caching.CachedReportSource and MemoryDocumentStorage (DevExpress
// Reporting): a report whose printed document is kept in memory for a preview.
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraPrinting.Caching;

public class MemoryDocumentStorage
{
    public PrintingDocument? Document { get; internal set; }
}

public class CachedReportSource
{
    public CachedReportSource(XtraReport report, MemoryDocumentStorage storage)
    {
        Report = report;
        Storage = storage;
    }

    public XtraReport Report { get; }

    public MemoryDocumentStorage Storage { get; }

    public event EventHandler? DocumentCreated;

    public Task CreateDocumentAsync() => Task.Run(() =>
    {
        Report.CreateDocument();
        Storage.Document = Report.Document;
        DocumentCreated?.Invoke(this, EventArgs.Empty);
    });
}
