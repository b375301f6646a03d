/*
 * Builds the DTS summary report for a range of pay dates. LoadData clears the shared Repository
 * and requests the range's data and the templates at the same time. It loads both into the
 * Repository and copies timecards, employees and templates into a DTSData. RegisterObjects passes
 * the timecards as "Time" and the range as "Info" to the Stimulsoft report, and throws unless
 * LoadData has already run.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Reports;

public class DTSReportSummary : ReportBase
{
    TimeCardService _timeService;
    DTSData _data;
    DTSSummaryInfo _info;
    string _filename;

    public DTSReportSummary(TimeCardService timeService, ILocator loc) : base(loc)
    {
        _timeService = timeService;
        // Default name used until LoadData builds one from the range.
        _filename = "DTSSummary";
    }

    public override string FileName => _filename;

    protected override string GetClassName() => "dts_summary";

    protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt)
    {
        if (_data == null || _info == null)
            throw new Exception("LoadData must be called on report");

        rpt.RegBusinessObject("Time", _data.time);
        rpt.RegBusinessObject("Info", _info);
    }

    public async Task LoadData(DateTime pdFrom, DateTime pdTo)
    {
        Repository.Clear();

        _filename = "DTS Summary PD From: " + pdFrom.ToString("MM-dd-yy") + " PD TO: " + pdTo.ToString("MM-dd-yy");

        _info = new()
        {
            PayDateFrom = pdFrom.Date,
            PayDateTo = pdTo.Date
        };

        int pdFromL = pdFrom.ToLong();
        int pdToL = pdTo.ToLong();
        // Started before awaiting, so it overlaps with the template load on the next line.
        var dataTask = _timeService.DataByPayDateRange(pdFromL, pdToL);
        var tempTask = Repository.LoadAll<template>(() => _timeService.Templates());

        var data = await dataTask;
        await tempTask;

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
/// Passed to the report as "Info" to give the pay-date range.
/// </summary>
public class DTSSummaryInfo
{
    public DateTime PayDateFrom { get; set; }
    public DateTime PayDateTo { get; set; }
}
