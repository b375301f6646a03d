/*
 * Collects named data objects and parameter values for a DxReport. It then turns the data into
 * filled ObjectDataSources and applies the parameters to the report's XtraReport.
 * DxReportExtensions calls Build and then SetParameters.
 */
using Cards.Documents;
using Cards.Reports.Core;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Tools;

namespace Cards.Reports
{
    public class ReportDataBuilder
    {
        /// <summary>
        /// Data and parameters are both keyed by name. The name becomes the data source's name or
        /// the parameter's name.
        /// </summary>
        private IDictionary<string, object> _data = new Dictionary<string, object>();
        private IDictionary<string, object> _parameters = new Dictionary<string, object>();
        private Func<DxReport, Task> _parametersChanged;

        public void Add(string name, object data)
        {
            _data.SafeAdd(name, data);
        }

        /// <summary>
        /// True when any payload is a bond summary list — used to choose correct print geometry before layout.
        /// </summary>
        public bool IncludesBidSummary() =>
            _data.Values.Any(BidSummaryBondLayout.IsSummaryData);

        public void AddParameter(string name, object data)
        {
            _parameters.SafeAdd(name, data);
        }

        public void OnParametersChanged(Func<DxReport, Task> changed)
        {
            _parametersChanged = changed;
        }

        /// <summary>
        /// Each entry becomes a new ObjectDataSource named by its key and filled at once. Every
        /// call creates fresh sources.
        /// </summary>
        IList<ObjectDataSource> run()
        {
            var lst = new List<ObjectDataSource>();
            foreach (var kv in _data)
            {
                var o = new ObjectDataSource();
                o.Name = kv.Key;
                o.DataSource = kv.Value;
                o.Fill();
                lst.Add(o);
            }

            return lst;
        }

        public IEnumerable<(string, IComponent)> Build()
        {
            // Pairs each component with its name so Build can match it against sources already
            // stored in the report.
            return run().Select(obj => (obj.Name, (IComponent)obj));
        }

        /// <summary>
        /// A parameter that already exists on the report only gets its value replaced; otherwise a
        /// new one is added. Turning off RequestParameters stops the report from prompting for
        /// values before it is generated.
        /// </summary>
        public void SetParameters(DxReport rpt)
        {
            foreach (var kv in _parameters)
            {
                var param = rpt.Report.Parameters[kv.Key];
                if (param != null)
                {
                    param.Value = kv.Value;
                }
                else
                {
                    rpt.Report.Parameters.Add(new Parameter() { Name = kv.Key, Value = kv.Value });
                }
            }
            rpt.Report.RequestParameters = false;
            rpt.Report.ShowPreviewMarginLines = false;
            if (_parametersChanged != null)
            {
                // When a callback is registered, submitting parameters in the preview passes this
                // report to it.
                rpt.Report.ParametersRequestSubmit += (s, e) =>
                {
                    _parametersChanged(rpt);
                };
            }

        }



    }
}
