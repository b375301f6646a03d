/*
 * DesignTab wraps a ReportAdv in a ReportDesignViewModel titled with its DisplayName and opens the
 * designer tab, provided SetDesignReport accepts it.
 */
using Cards.Services;
using DevExpress.XtraReports.UI;
using Calteto.Repository;
using Calteto.Tools;
using DorriRio;
using Stimulsoft.Report;

namespace Cards.Reports
{ 
    public static class ReportEX
    {
        public static void DesignTab(this ReportAdv rpt, TMessenger caller, ILocator loc)
        {
            var s = new ReportDesignViewModel(caller, rpt, loc, rpt.DisplayName);
            s.Design();
        }
    }
}
