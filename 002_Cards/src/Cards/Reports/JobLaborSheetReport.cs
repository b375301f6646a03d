/*
 * A Stimulsoft report that registers a list of job labor entries as the "Labor" business object
 * and supplies sheet parameters. It uses the class name "laborsheet", the same one
 * LaborSheetReport uses.
 */
using Cards.Documents;
using Stimulsoft.Report;
using Calteto.Repository;

namespace Cards.Reports
{
    public class JobLaborSheetReport : ReportBase
    {
        IList<JobLabor> labor;
        LaborSheetParameters parameters;

        public JobLaborSheetReport(LaborSheetParameters parameters, IEnumerable<JobLabor> labor, ILocator loc)
            : base(loc)
        {
            this.parameters = parameters;
            // Labor is copied into a list once, so later changes to the source sequence do not
            // reach the report.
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
}
