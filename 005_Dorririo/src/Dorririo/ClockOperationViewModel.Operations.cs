using Cards.Documents;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio
{
    public partial class ClockOperationViewModel
    {
        /// <summary>
        /// Loads the selected employee's punches for the shown week into the cache and shows them,
        /// kept live as punches of that week and employee come and go; with no employee or week the
        /// list is cleared.
        /// </summary>
        private async Task UpdateCurrentOperationsAsync()
        {
            var empId = CurrentEmployee?.Id;
            var week = WeekEndingDate;
            if (empId == null || week == null)
            {
                CurrentOperations = null;
                return;
            }
            var weekEnding = week.Value.ToLong();
            foreach (var op in await service.OperationsByWeekEndingAndEmployee(weekEnding, empId))
                Repository.StoreItem(op);
            CurrentOperations = Locator.VMQuery<ClockOperation, int, ClockOperationVM>(op => op.WeekEndingDate,
                op => op.EmployeeId == empId && op.WeekEndingDate == weekEnding, op => Locator.ResolveVM<ClockOperationVM>(op));
        }
    }
}
