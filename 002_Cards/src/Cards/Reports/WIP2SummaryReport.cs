/*
 * Work-in-progress summary as of one date. LoadData clears the Repository, records the date in a
 * WIPSummaryInfo and fetches the job WIP rows from JobWIPService. RegisterObjects passes these as
 * Info and Data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Stimulsoft.Report;
using Cards.Services;
using Calteto.Repository;
using Cards.Documents;

namespace Cards.Reports;

public class WIP2SummaryReport:ReportBase
{
	IEnumerable<JobWIP>? _data;
	WIPSummaryInfo info;
	JobWIPService _service;

	public WIP2SummaryReport(JobWIPService wips, ILocator loc) : base(loc)
	{
		_service = wips;
	}

	protected override string GetClassName()
	{
		return "wip2summary";
	}

	protected override void RegisterObjects(StiReport rpt)
	{
        if (_data == null || info == null)
        {
            // Both Info and Data must be set by LoadData before the report can register them;
            // otherwise this throws, naming the report class.
            throw new Exception($"LoadData must be called on {GetClassName()} report");
        }

        rpt.RegBusinessObject("Info", info);
        rpt.RegBusinessObject("Data", _data);        
	}

	public async Task LoadData(DateTime dateTo)
	{
        Repository.Clear();
		info = new WIPSummaryInfo();
		info.DateTo = dateTo;
		_data = await _service.WIP(dateTo);
	}
}

public class WIPSummaryInfo
{
	/// <summary>
	/// The cutoff date passed to LoadData, exposed to the report as Info.
	/// </summary>
	public DateTime DateTo {get;set;}
}
