/*
 * Builds a workers' compensation recap for a single pay date. LoadData clears the report's
 * repository and loads that date's time cards and employees, together with the templates. It then
 * stores everything in the repository and reads it back into _data and _info. RegisterObjects
 * later hands these to the Stimulsoft report as the "Time" and "Info" business objects. The output
 * file name is also reset from the pay date on each load.
 */
using Cards.Documents.Extensions;
using Cards.Documents;
using Cards.Services;
using Calteto.Tools;
using Calteto.Repository;

namespace Cards.Reports;

/// <summary>
/// Workers' compensation recap of the time cards paid on one pay date; LoadData must complete
/// before rendering.
/// </summary>
public class WCReportRecap : ReportBase
{
	TimeCardService _timeService;
	DTSData? _data;
	WCInfo? _info;
	string _filename;

	public WCReportRecap(TimeCardService timeService, ILocator loc) : base(loc) {
		_timeService = timeService;
		_filename = "WC Recap";
	}
	public override string FileName => _filename;
	protected override string GetClassName() {
		return "workerscomp_recap";
	}

	protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt){
		if (_data == null || _info == null) {
			throw new Exception("LoadData must be called on workerscomp_recap report");
		}
		// The time list is taken from the loaded data; the employee and template lists built in
		// LoadData are not registered here.
		rpt.RegBusinessObject("Time", _data.time);
		rpt.RegBusinessObject("Info", _info);
	}

	public async Task LoadData(DateTime payDate)
	{
		// Clearing first keeps items from an earlier load out of this recap.
		Repository.Clear();
		// The pay date is formatted as month-day-two-digit-year, so each loaded date gives its own
		// file name.
		_filename = $"WC Recap PD {payDate:MM-dd-yy}";
		_info = new WCInfo(){ DateFrom = payDate.Date, DateTo = payDate.Date };
		// The same value is passed as both ends of the range, so the request covers that one pay
		// date only.
		int pdLong = payDate.ToLong();
		// The time card request and the template load both start before either is awaited, so they
		// run at the same time.
		var dataTask = _timeService.DataByPayDateRange(pdLong, pdLong);
		var tempTask = Repository.LoadAll(() => _timeService.Templates());
		var data = await dataTask;
		await tempTask;
		// Employees and time cards are stored only after both awaits, so templates are already in
		// the repository when the dictionaries below are built.
		Repository.LoadAll<employee>(data.employees);
		Repository.LoadAll<timecard>(data.timecards);
		var tm = Repository.Items<timecard>().ToList();
		// ToDictionary throws if two stored employees share an Id; the values are then turned back
		// into lists for _data.
		var empls = Repository.Items<employee>().ToDictionary(e => e.Id)!;
		var temps = Repository.Items<template>().ToDictionary(e => e.Id)!;
		_data = new (){time = tm, employees = empls.Values.ToList(), templates = temps.Values.ToList()};
	}
}
