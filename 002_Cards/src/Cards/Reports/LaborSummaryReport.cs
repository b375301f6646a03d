/*
 * A Stimulsoft labor summary report built from timecards. LoadData must run before
 * RegisterObjects; it clears the repository and loads work-in-progress time and templates as of a
 * cutoff date. RegisterObjects then registers the timecards as "Time" and the cutoff as "Info".
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Reports;
using Cards.Services;
using Stimulsoft.Report;
using Calteto.Repository;

namespace Cards.Reports
{

    public class LaborSummaryReport : ReportBase
    {
        TimeCardService timeService;
        IEnumerable<timecard> time;
        LaborSummaryInfo info;

        public LaborSummaryReport(TimeCardService timeService, ILocator loc) :
            base(loc)
        {
            this.timeService = timeService;
        }

        protected override string GetClassName()
        {
            return "laborsummary";
        }

        protected override void RegisterObjects(StiReport rpt)
        {
            // Enforces the call order: both fields stay null until LoadData has completed.
            if (time == null || info == null)
                throw new Exception("LoadData must be called on " + GetClassName() + " report");
            rpt.RegBusinessObject("Time", time);
            rpt.RegBusinessObject("Info", info);
        }

        public async Task LoadData(DateTime dateTo)
        {
            // The repository is cleared so records from an earlier load do not mix with this
            // date's results.
            Repository.Clear();
            info = new LaborSummaryInfo()
            {
                DateTo = dateTo,
            };

            // Both loads start before either is awaited, so they run concurrently.
            var task =
                Repository.LoadAll<employee, timecard>(() => timeService.WorkInProgress(dateTo));
            var tempTask = Repository.LoadAll<template>(() => timeService.Templates());
            await task;
            await tempTask;
            // Timecards with no EmployeeId are dropped.
            var time = Repository.Items<timecard>().Where(t => t.EmployeeId != null).ToList();
            this.time = time;
        }
    }

    public class LaborSummaryInfo
    {
        public DateTime DateTo { get; set; }
    }
}
