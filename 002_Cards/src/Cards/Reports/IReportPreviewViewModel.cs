/*
 * Contract for a view model that exposes a named report, its printable document, a settable save
 * callback and an asynchronous preview.
 */
using System;
using System.Threading.Tasks;
using DevExpress.XtraReports.UI;

namespace Cards.Reports
{
    public interface IReportPreviewViewModel
    {
        string DisplayName { get; }

        DxReport Report { get; }


        XtraReport DocumentSource { get; }


        Action SaveAction { get; set; }

        Task Preview();

    }

}
