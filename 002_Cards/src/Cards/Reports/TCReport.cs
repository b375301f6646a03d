/*
 * Time-card report for one week-ending date and pay date. LoadData fetches time cards, employees
 * and templates into the shared Repository and builds the data object. RegisterObjects then passes
 * the time cards as Time and the dates as Info, and throws if LoadData has not run first.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Reports;

public class TCReport : ReportBase
{
	TimeCardService timeService;
	DTSData? data;
	DTSInfo info;
	string _filename;

	public TCReport(TimeCardService timeService, ILocator loc) : base(loc)
	{
		this.timeService = timeService;
		_filename = "Time Cards";
	}
	public override string FileName => _filename;
	protected override string GetClassName() {
		return "timecards";
	}

	protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt){
		if (data == null || info == null) {
			throw new Exception("LoadData must be called on timecards report");
		}
		rpt.RegBusinessObject("Time", data.time);
		rpt.RegBusinessObject("Info", info);
	}

	public async Task LoadData(DateTime weDate, DateTime payDate)
	{
		// Clearing first means the item lists read below hold only records from this load.
		Repository.Clear();
		_filename = $"Time Cards WE {weDate:MM-dd-yy} PD {payDate:MM-dd-yy}";
		info = new DTSInfo(){WeekEndingDate = weDate, PayDate = payDate};
		int weLong = weDate.ToLong();
		int pdLong = payDate.ToLong();
		// The two fetches run concurrently, and both are awaited before the Repository is read.
		var dataTask = timeService.DataByWeekEndingDatePayDate(weLong, pdLong);
		var tempTask = Repository.LoadAll(() => timeService.Templates());
		var data = await dataTask;
		await tempTask;
		Repository.LoadAll<employee>(data.employees);
		Repository.LoadAll<timecard>(data.timecards);
		var tm = Repository.Items<timecard>().ToList();
		// ToDictionary by Id throws if the Repository yields two items with the same Id.
		var empls = Repository.Items<employee>().ToDictionary(e => e.Id)!;
		var temps = Repository.Items<template>().ToDictionary(e => e.Id)!;
		this.data = new (){time = tm, employees = empls.Values.ToList(), templates = temps.Values.ToList()};
	}
}
