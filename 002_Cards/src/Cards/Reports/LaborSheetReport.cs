/*
 * A Stimulsoft report that registers plain labor entries as the "Labor" business object and
 * supplies sheet parameters. It shares the "laborsheet" class name with JobLaborSheetReport.
 */
using Cards.Documents;
using Stimulsoft.Report;
using Calteto.Repository;

namespace Cards.Reports
{
    public class LaborSheetReport : ReportBase
    {
        IList<Labor> labor;
        LaborSheetParameters parameters;

        public LaborSheetReport(LaborSheetParameters parameters, IEnumerable<Labor> labor, ILocator loc)
            : base(loc)
        {
            this.parameters = parameters;
            // The list copy fixes which entries the report will show.
            this.labor = labor.ToList();
        }

        protected override string GetClassName()
        {
            return "laborsheet";
        }

        protected override void RegisterObjects(StiReport rpt)
        {
            rpt.RegBusinessObject("Labor", labor);
        }

        protected override object? LoadParameters()
        {
            return parameters;
        }
    }
    /// <summary>
    /// Holds the job, date range and employee that LoadParameters hands to the report.
    /// </summary>
    public class LaborSheetParameters
    {
        public string Job { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string Employee { get; set; }
    }

}
