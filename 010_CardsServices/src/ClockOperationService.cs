/*
 * Builds server queries for clock operations filtered by week-ending date, employee, job and a
 * time range, and returns the executed results.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Documents;


namespace Cards.Services
{
    public class ClockOperationService :  QueryService<ClockOperation>
    {

        public ClockOperationService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
        {
        }

        public async Task<IEnumerable<ClockOperation>> OperationsByWeekEnding(int weekEndingDate)
        {
            return await Query().Add(nameof(ClockOperation.WeekEndingDate), weekEndingDate).Execute();
        }

        public virtual async Task<IEnumerable<ClockOperation>> OperationsByWeekEndingAndEmployee(int weekEndingDate, string employeeId)
        {
            var q = this.Query<ClockOperation>().Add(nameof(ClockOperation.WeekEndingDate), weekEndingDate).Add(nameof(ClockOperation.EmployeeId), employeeId);
            return await q.Execute();
        }
        public async Task<IEnumerable<ClockOperation>> FindOperations(string Job,DateTime? From = null, DateTime? To = null, string EmpId = null)
        {
            // Only From or Job mark the query as allowed; without either, an empty array comes
            // back and nothing is sent, for example on a call with just To and EmpId.
            bool haveDateParameter = false;
            DynamicQueryParameters<ClockOperation> q = Query();
            if (From.HasValue)
            {
                q = q.Add(nameof(ClockOperation.TimeStamp), From.Value);
                haveDateParameter = true;
            }
            if (To.HasValue)
            {
                // To becomes midnight at the start of the following day, so any time on the To day
                // still falls inside the range.
                q = q.Add(nameof(ClockOperation.TimeStamp), To.GetValueOrDefault().AddDays(1).Date);
                
            }
            if (EmpId != null && EmpId.Trim().Length > 0)
            {
                q = q.Add(nameof(ClockOperation.EmployeeId), EmpId.Trim());
            }
            
            if(Job != null && Job.Trim().Length > 0)
            {
                // Job is matched with Contains on its trimmed text, while EmpId is an exact match.
                q = q.Contains(nameof(ClockOperation.Job), Job.Trim());
                haveDateParameter = true;

            }

            if (haveDateParameter)
                return await q.Execute();
            return new ClockOperation[0];
        }


    }
}
