using Cards.Documents;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
    /// <summary>Clock-in/out: list the active employees, post a ClockOperation, and read an employee's last one.</summary>
    public interface IClockService
    {
        /// <summary>The active employees.</summary>
        Task<IEnumerable<ClockEmployee>> GetActiveEmployees();

        /// <summary>Posts a clock operation.</summary>
        Task<bool> PostClockOperation(ClockOperation op);

        /// <summary>The employee's most recent ClockOperation.</summary>
        Task<ClockOperation> GetLastOperation(string employeeId);
    }
}
