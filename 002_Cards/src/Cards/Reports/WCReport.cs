/*
 * Report named workerscomp for one week-ending date and pay date. LoadData clears the Repository,
 * loads that period's time cards, employees and templates, and keeps the dates as DTSInfo.
 * RegisterObjects passes the time cards as Time and the dates as Info, and throws when LoadData
 * has not been awaited first.
 */
using Cards.Documents.Extensions;
using Cards.Documents;
using Cards.Services;
using Calteto.Tools;
using Calteto.Repository;

namespace Cards.Reports;

public class WCReport : ReportBase
{
	TimeCardService timeService;
	DTSData? data;
	DTSInfo info;
	string _filename;

	public WCReport(TimeCardService timeService, ILocator loc) : base(loc)
	{
		this.timeService = timeService;
		_filename = "WC";
	}
	public override string FileName => _filename;
	protected override string GetClassName() {
		return "workerscomp";
	}

	protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt){
		if (data == null || info == null) {
			throw new Exception("LoadData must be called on workerscomp report");
		}
		rpt.RegBusinessObject("Time", data.time);
		rpt.RegBusinessObject("Info", info);
	}

	public async Task LoadData(DateTime weDate, DateTime payDate)
	{
		// Clearing first keeps records from an earlier load out of the lists built below.
		Repository.Clear();
		_filename = $"WC WE {weDate:MM-dd-yy} PD {payDate:MM-dd-yy}";
		info = new DTSInfo(){WeekEndingDate = weDate, PayDate = payDate};
		int weLong = weDate.ToLong();
		int pdLong = payDate.ToLong();
		var dataTask = timeService.DataByWeekEndingDatePayDate(weLong, pdLong);
		// Templates load concurrently with the time data, and the later awaits ensure both are in
		// place before reading.
		var tempTask = Repository.LoadAll(() => timeService.Templates());
		var data = await dataTask;
		await tempTask;
		Repository.LoadAll<employee>(data.employees);
		Repository.LoadAll<timecard>(data.timecards);
		var tm = Repository.Items<timecard>().ToList();
		var empls = Repository.Items<employee>().ToDictionary(e => e.Id)!;
		// Dictionary keys require unique Ids; a repeated Id throws.
		var temps = Repository.Items<template>().ToDictionary(e => e.Id)!;
		this.data = new (){time = tm, employees = empls.Values.ToList(), templates = temps.Values.ToList()};
	}
}
