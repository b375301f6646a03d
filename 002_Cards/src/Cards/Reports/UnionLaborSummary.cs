/*
 * Union labor summary over a pay-date range, loaded the same way as the time-card report. LoadData
 * fills the shared Repository with time cards, employees and templates and keeps the range in a
 * DTSSummaryInfo. RegisterObjects passes these as Time and Info and throws until LoadData has
 * completed.
 */
using Cards.Documents.Extensions;
using Cards.Documents;
using Cards.Services;
using Calteto.Tools;
using Calteto.Repository;

namespace Cards.Reports;

public class UnionLaborSummary : ReportBase
{
	TimeCardService _timeService;
	DTSData? _data;
	DTSSummaryInfo? _info;
	string _filename;

	public UnionLaborSummary(TimeCardService timeService, ILocator loc) : base(loc) {
		_timeService = timeService;
		_filename = "UnionLaborSummary";
	}
	public override string FileName => _filename;
	protected override string GetClassName() {
		return "union_labor_summary";
	}

	protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt){
		if (_data == null || _info == null) {
			throw new Exception("LoadData must be called on report");
		}
		rpt.RegBusinessObject("Time", _data.time);
		rpt.RegBusinessObject("Info", _info);
	}

	public async Task LoadData(DateTime pdFrom, DateTime pdTo)
	{
		Repository.Clear();
		_filename = $"DTS Summary PD From: {pdFrom:MM-dd-yy} PD TO: {pdTo:MM-dd-yy}";
		// The Info dates are trimmed to midnight with .Date, while the service query below
		// converts the full DateTime values with ToLong.
		_info = new DTSSummaryInfo(){
			PayDateFrom = pdFrom.Date, PayDateTo = pdTo.Date
		};
		int pdFromLong = pdFrom.ToLong();
		int pdToLong = pdTo.ToLong();
		// Data and template fetches run at the same time, and both finish before any Repository
		// items are read.
		var dataTask = _timeService.DataByPayDateRange(pdFromLong, pdToLong);
		var tempTask = Repository.LoadAll(() => _timeService.Templates());
		var data = await dataTask;
		await tempTask;
		Repository.LoadAll<employee>(data.employees);
		Repository.LoadAll<timecard>(data.timecards);
		var tm = Repository.Items<timecard>().ToList();
		// Employees and templates are keyed by Id, so a duplicate Id in the Repository makes
		// ToDictionary throw.
		var empls = Repository.Items<employee>().ToDictionary(e => e.Id)!;
		var temps = Repository.Items<template>().ToDictionary(e => e.Id)!;
		_data = new (){time = tm, employees = empls.Values.ToList(), templates = temps.Values.ToList()};
	}
}
