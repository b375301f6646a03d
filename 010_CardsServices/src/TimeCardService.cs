using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services
{
    public class TimeCardService: QueryService<Cards.Documents.timecard>
    {
        private EmployeeService empService;
        private TemplateService tempService;
        public TimeCardService
        (
            EmployeeService empService,
            TemplateService tempService,
            ITokenProviderFactory factory,
            ILocator loc
        )
            : base(factory, loc)
        {
            this.empService = empService;
            this.tempService = tempService;
        }

        public override async Task<IEnumerable<timecard>> LoadAsync(IEnumerable<string> ids, DateTime? stamp = null)
        {
            var time = await base.LoadAsync(ids, stamp);
            await LoadEmployees(time);
            return time;
        }

        public override async Task<timecard> LoadAsync(string id, DateTime? stamp = null)
        {
            timecard tc = await base.LoadAsync(id, stamp);
            if (tc != null)
                await empService.LoadAsync(tc.EmployeeId);

            return tc;
        }

        public async Task<IEnumerable<timecard>> TimeByWeekEndingRange(int dateFrom, int dateTo)
        {
            var e = await this
                .Query()
                .AddGTE(t => t.WeekEndingDate, dateFrom)
                .AddLTE(t => t.WeekEndingDate, dateTo)
                .Execute();

            e = Post(e).ToList();
            return e;
        }

        public async Task<IEnumerable<timecard>> TimeByPayDateRange(int dateFrom, int dateTo)
        {
            var e = await this
                .Query()
                .AddGTE(t => t.PayDate, dateFrom)
                .AddLTE(t => t.PayDate, dateTo)
                .Execute();

            e = Post(e).ToList();
            return e;
        }

        public async Task<IEnumerable<timecard>> TimeByWeekEnding(int weekEndingDate)
        {
            var e = await this
                .Query()
                .Add(t => t.WeekEndingDate, weekEndingDate)
                .Execute();

            e = Post(e).ToList();
            return e;
        }

        public async Task<IEnumerable<timecard>> TimeByPayDate(int payDate)
        {
            var e = await this
                .Query()
                .Add(t => t.PayDate, payDate)
                .Execute();

            e = Post(e).ToList();
            return e;
        }

        public async Task<IEnumerable<timecard>> TimeByJob(string job)
        {
            var e = await this
                .Query()
                .Contains(t => t.Job, job)
                .Execute();

            e = Post(e).ToList();
            return e;
        }

        public async Task<IEnumerable<timecard>> TimeByWeekEndingAndEmployee(int weekEndingDate, string employeeId)
        {
            var e = await this
                .Query()
                .Add(t => t.WeekEndingDate, weekEndingDate)
                .Add(t => t.EmployeeId, employeeId)
                .Execute();

            e = Post(e).ToList();
            return e;
        }

        private IEnumerable<timecard> Post(IEnumerable<timecard> items)
        {
            return items;
        }

        public virtual async Task<IEnumerable<Cards.Documents.employee>> DepartmentEmployeesByWeekEnding(int weekEndingDate, bool withActive = true)
        {

            var employees = (await EmployeeIdsByWeekEnding(weekEndingDate)).Distinct().ToList();

            var emps = await empService.LoadAsync(employees);

            var filters = User.DepartmentFilters();
            if(filters.Any())
            {
                emps = emps.Where(e => filters.Contains(e.Department));
            }

            if(withActive)
            {
                var active = await empService.DepartmentEmployees(true);
                emps = emps.Union(active, new Documents.Tools.EmployeeComparer());
            }

            return emps;
        }

        class empIdResult
        {
            public string EmployeeId { get; set; }
        }

        protected virtual async Task<IEnumerable<string>> EmployeeIdsByWeekEnding(int weekEndingDate)
        {

            var q1 = this.Query()
                .Add(t => t.WeekEndingDate, weekEndingDate);

            var q2 = q1.Select("EmployeeId");
            var q3 = await q2.Execute<timecard, empIdResult>();
            return q3.Select(r => r.EmployeeId);
        }

        public async Task<(IEnumerable<employee> employees, IEnumerable<timecard> timecards)> DataByWeekEndingDatePayDate(int we, int payDate)
        {
            var time = await this
                .Query()
                .Add(t => t.PayDate, payDate)
                .Add(t => t.WeekEndingDate, we)
                .Execute();

            time = Post(time).ToList();

            var empids = time.Select(t => t.EmployeeId).Distinct();
            var employees = await empService.LoadAsync(empids);

            return (employees, time);
        }

        public async Task<(IEnumerable<employee> employees, IEnumerable<timecard> timecards)> DataByPayDateRange(int pdFrom, int pdTo)
        {
            var time = await this
                .Query()
                .AddGTE(t => t.PayDate, pdFrom)
                .AddLTE(t => t.PayDate, pdTo)
                .Execute();

            time = Post(time).ToList();

            var empids = time.Select(t => t.EmployeeId).Distinct();
            var employees = await empService.LoadAsync(empids);

            return (employees, time);
        }

        class jobresult
        {
            public string Job { get; set; }
        }

        public async Task<(IEnumerable<employee> employees, IEnumerable<timecard> timecards)> WorkInProgress(DateTime dateTo)
        {
            var dt = new DateTime(dateTo.Year, 1, 1);
            var q = Query()
                .AddDate(nameof(timecard.TimeIn), dateTo, OperationType.LessThanOrEqual)
                .AddDate(nameof(timecard.TimeIn), dt, OperationType.GreaterThanOrEqual)
                .Select(nameof(timecard.Job));

            var q2 = await q.Execute<timecard, jobresult>();

            var jobs = q2.Where(j => j != null && j.Job.NotEmpty() && JobNo.parse(j.Job).dbJob.NotEmpty())
                .Select(j => j.Job)
                .Distinct()
                .ToList();

            jobs = jobs.Where(j => j != "YIW" && j != "yiw" && j != "Yiw").ToList();

            var time = await Query()
                .ArrayContains(jobs, j => j.Job)
                .Execute();
            time = Post(time).ToList();

            var employees = time.Select(t => t.EmployeeId).Distinct();
            var emps = await empService.LoadAsync(employees);

            return (emps, time);
        }

        public async Task<IEnumerable<template>> Templates()
        {
            return await tempService.All();
        }

        private async Task<IEnumerable<employee>> LoadEmployees(IEnumerable<timecard> time)
        {
            var empids = time.Select(t => t.EmployeeId).Distinct();
            return await empService.LoadAsync(empids);
        }
    }
}
