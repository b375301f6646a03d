/*
 * Contract for a selector that prepares a report and loads its data through a settable callback,
 * using the collected parameters. It also reports missing parameters for an open kind, and can
 * preview, design, save to PDF or print the report.
 */
namespace DorriRio.ReportView
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::DorriRio.Services;
    using Cards.Services;
    using Calteto.Tools;
    using Cards.Reports;

    public interface IReportSelector
    {
        string DisplayName { get; set; }

        Task<ReportAdv?> PrepareReport();

        Func<ReportAdv, IEnumerable<ReportParameter>, Task> LoadData { get; set; }

        IEnumerable<ReportParameter> Parameters { get; }

        void AddParameter(ReportParameterType type, string name, object value);

        string? MissingParametersMessage(ReportOpenKind kind);

        Task Preview(TMessenger caller, string? title = null);

        Task Design();

        Task SaveToPdf(string title, string? path = null);

        Task Print();
    }
}
