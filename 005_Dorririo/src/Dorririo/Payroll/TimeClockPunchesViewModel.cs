/*
 * Looks up the clock punches for a job through ClockOperationService and holds them, oldest first,
 * for display and printing. FindPunches must run first, because PrintPunches prints whatever
 * collection is current.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Cards.Documents;
using Cards.Reports;
using Cards.Services;

namespace DorriRio.Payroll
{
    /// <summary>The clock punches recorded against a job (TimeClockPunchesView).</summary>
    public class TimeClockPunchesViewModel : CardsViewModelBase
    {
        private readonly ClockOperationService _service;
        private string _job = string.Empty;
        private ObservableCollection<ClockOperation> _punches = new();

        public TimeClockPunchesViewModel(ClockOperationService service, ILocator loc) : base(loc)
        {
            _service = service;
            SetDisplayName("Punches");
        }

        public string Job
        {
            get => _job;
            set => Set(ref _job, value);
        }

        public ObservableCollection<ClockOperation> Punches
        {
            get => _punches;
            private set => Set(ref _punches, value);
        }

        public async Task FindPunches()
        {
            // A blank job leaves the earlier results in place rather than searching.
            if (string.IsNullOrWhiteSpace(Job)) return;
            // The job is trimmed first, so " 42 " searches for "42".
            var found = await _service.FindOperations(Job.Trim());
            // Builds a new collection sorted by TimeStamp, oldest first, in place of the old one.
            Punches = new ObservableCollection<ClockOperation>(found.OrderBy(p => p.TimeStamp));
        }

        /// <summary>Prints the punches found, as Job Labor prints its rows (DxReport layout "TimeClockPunches").</summary>
        public Task PrintPunches() => new DxReport().Named("TimeClockPunches").With("Punches", Punches).Print(Locator);
    }
}
