// Stand-in for DevExpress.XtraReports.IReport and DevExpress.XtraReports.Services.IReportProviderAsync
// (DevExpress Reporting): what a report viewer takes, and how it asks for a report by id.
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports
{
    public interface IReport : IDisposable
    {
    }
}

namespace DevExpress.XtraReports.Services
{
    public interface IReportProviderAsync
    {
        Task<XtraReport> GetReportAsync(string id, ReportProviderContext context);
    }

    public class ReportProviderContext
    {
    }
}
