/*
 * Builds the DTS report for one week-ending date and one pay date. LoadData clears the shared
 * Repository and requests the period's data and the templates at the same time. It loads both
 * results into the Repository and copies timecards, employees and templates into a DTSData.
 * RegisterObjects then gives the Stimulsoft report the timecards as "Time" and the two dates as
 * "Info". LoadData must finish first, because RegisterObjects throws while either field is null.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Reports;

public class DTSReport : ReportBase
{
    TimeCardService _timeService;
    DTSData _data;
    DTSInfo _info;
    string _filename;

    public DTSReport(TimeCardService timeService, ILocator loc) : base(loc)
    {
        _timeService = timeService;
        // Default name used until LoadData replaces it with a name built from the two dates.
        _filename = "DTS";
    }

    public override string FileName => _filename;

    protected override string GetClassName() => "dts";
    protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt)
    {
        if (_data == null || _info == null)
            throw new Exception("LoadData must be called on report");

        rpt.RegBusinessObject("Time", _data.time);
        rpt.RegBusinessObject("Info", _info);
    }

    public async Task LoadData(DateTime weDate, DateTime payDate)
    {
        Repository.Clear();

        // Both dates are written as two-digit month, day and year separated by dashes.
        _filename = "DTS WE " + weDate.ToString("MM-dd-yy") + " PD " + payDate.ToString("MM-dd-yy");

        _info = new()
        {
            WeekEndingDate = weDate,
            PayDate = payDate,
        };

        int weL = weDate.ToLong();
        int payL = payDate.ToLong();
        // Both tasks start before either is awaited, so the data query and the template load run
        // at the same time.
        var dataTask = _timeService.DataByWeekEndingDatePayDate(weL, payL);
        var tempTask = Repository.LoadAll<template>(() => _timeService.Templates());

        var data = await dataTask;
        await tempTask;

        // Adds both collections from the returned tuple to the Repository alongside the templates.
        Repository.LoadAll(data.Item1);
        Repository.LoadAll(data.Item2);

        List<timecard> time = Repository.Items<timecard>().ToList();
        // ToDictionary throws ArgumentException if two items share an Id.
        Dictionary<string, employee> employees = Repository.Items<employee>().ToDictionary(e => e.Id);
        Dictionary<string, template> templates = Repository.Items<template>().ToDictionary(e => e.Id);

        time.ToList();

        _data = new()
        {
            time = time,
            employees = employees.Values.ToList(),
            templates = templates.Values.ToList()
        };
    }
}

/// <summary>
/// Holds the loaded collections; RegisterObjects passes only time to the report.
/// </summary>
public class DTSData
{
    public IList<timecard> time { get; set; }
    public IList<employee> employees { get; set; }
    public IList<template> templates { get; set; }
}

/// <summary>
/// Passed to the report as "Info"; both dates are stored exactly as given, time of day included.
/// </summary>
public class DTSInfo
{
    public DateTime WeekEndingDate { get; set; }
    public DateTime PayDate { get; set; }
}
