/*
 * Summary reports over a pay-date range. LoadData fetches time cards through the Repository, then
 * loads their employees and the templates, and keeps the cards ordered by TimeIn. RegisterObjects
 * passes the cards as Time and a WCInfo holding the range as Info. WCSummaryDetailReport reuses
 * all of this and changes only the class name it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Stimulsoft.Report;
using Cards.Services;
using Calteto.Repository;
using Cards.Documents.Extensions;
using Cards.Documents;
using Calteto.Tools;

namespace Cards.Reports;

public class WCSummaryReport : ReportBase
{
	protected TimeCardService _time;
	protected EmployeeService _emps;
	protected TemplateService _temps;
	protected WCInfo _info;
	protected IList<timecard> _timecards;

	protected override string GetClassName()
	{
		return "WCSummary";
	}
	public WCSummaryReport(TimeCardService time, EmployeeService emp, TemplateService temp, ILocator loc) : base(loc)
	{
		_time = time;
		_emps = emp;
		_temps = temp;
	}

	protected override void RegisterObjects(StiReport rpt)
	{
		rpt.RegBusinessObject("Time", _timecards);
		rpt.RegBusinessObject("Info", _info);
	}

	public async Task LoadData(DateTime from, DateTime to)
	{
		// The range is converted with ToLong for the query, while WCInfo keeps the original
		// DateTime values.
		_timecards = (await LoadData(from.ToLong(), to.ToLong())).ToList();
		_info = new WCInfo(){DateFrom = from, DateTo = to};
	}
	private async Task<IEnumerable<timecard>> LoadData(int dateFrom, int dateTo)
	{
		var cs = await Repository.LoadAll(() => _time.TimeByPayDateRange(dateFrom, dateTo));
		// Employees are requested only for the ids that appear in the loaded cards, each id once.
		var eids = cs.Select(c => c.EmployeeId).Distinct();
		var ttask = Repository.LoadAll(() => _emps.LoadAsync(eids));
		var tetask = Repository.LoadAll(() => _time.Templates());

		// The employee and template loads are started before this list is built, and both are
		// awaited before the cards are returned.
		var time = cs.ToList();
		await ttask;
		await tetask;
		// Cards are sorted by ascending TimeIn; the public LoadData materializes the sequence with
		// ToList.
		return time.OrderBy(t => t.TimeIn);
	}
}

public class WCSummaryDetailReport : WCSummaryReport
{
	public WCSummaryDetailReport(TimeCardService time, EmployeeService emp, TemplateService temp, ILocator loc) : base(time, emp, temp, loc){}
	/// <summary>
	/// Only the class name differs, so the same loaded data feeds a different report layout.
	/// </summary>
	protected override string GetClassName()
	{
		return "WCSummaryDetail";
	}
}
public class WCInfo
{
    public DateTime DateFrom {get;set;}
    public DateTime DateTo {get;set;}
}
