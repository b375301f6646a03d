/*
 * Manages one week of field time tickets, with live group updates. The constructor sets the week
 * and starts loading employees. Each week change loads that week's tickets into the repository and
 * rebuilds TicketItems as a repository set for the week. EditTicket waits for the employee load,
 * resolves the employees on the ticket and opens the edit dialog; adding or pasting stores the
 * ticket only from the dialog callback. While the view model is registered, CacheSync stores
 * incoming tickets for the shown week, templates, and employees that pass the department filter.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using DorriRio.Services;
using System;
using System.CodeDom;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Payroll
{
    public class TimeTicketsViewModel : CardsSyncViewModelBase
    {
        private readonly TimeTicketService _ticketService;
        private readonly EmployeeService _empService;

        /// <summary>
        /// Kept so EditTicket can wait for the employee set to exist before it opens a dialog.
        /// </summary>
        Task? empTask;
        DocumentSet<employee>? employees;

        DateTime _weekendingDate;
        /// <summary>
        /// Holds a reference to the selected ticket. The copy is made only when pasting, so edits
        /// to the original before the paste carry over.
        /// </summary>
        TimeTicket copiedTicket;

        private GroupSync? updates;
        bool _showDate = true;

        DocumentSet<TimeTicket> _ticketItems = DocumentSet<TimeTicket>.Empty();

        public TimeTicketsViewModel(TimeTicketService tickets, EmployeeService empService)
            : base(tickets.Locator)
        {
            _ticketService = tickets;
            _empService = empService;
            // Setting the week starts the ticket load, which does not depend on the employees
            // being loaded.
            WeekEndingDate = DateTime.Now.NextSaturday();
            empTask = LoadEmployees();

            SetDisplayName("Field Tickets");
        }

        public bool ShowDate
        {
            get
            {
                return _showDate;
            }
            set
            {
                _showDate = value;
            }
        }

        /// <summary>
        /// Loads the department employees into the repository.
        /// </summary>
        /// <returns></returns>
        async Task LoadEmployees()
        {
            await Repository.LoadAll(() => _empService.DepartmentEmployees(true));
            var departments = _empService.DepartmentFilters;
            // With no department filters, the set covers every employee in the repository, which
            // matches InDepartment.
            if(departments.Any())
            {
                this.employees = Repository.DocumentSet<employee>(e => departments.Contains(e.Department));
            }
            else
            {
                this.employees = Repository.DocumentSet<employee>();
            }

        }
        public void CopyShift()
        {
            if (SelectedItem is TimeTicket ticket)
            {
                this.copiedTicket = ticket;
            }
        }
        public void PasteShift()
        {
            // Does nothing until CopyShift has captured a ticket.
            if (copiedTicket != null)
                this.AddTicket(copiedTicket);
        }
        public void RemoveTicket()
        {
            if (SelectedItem is TimeTicket ticket)
            {
                // Only the repository is told; TicketItems is not edited here.
                this.Repository.Delete(ticket);
            }
        }

        public DateTime WeekEndingDate
        {
            get
            {
                return _weekendingDate;
            }
            set
            {
                if (Set(ref _weekendingDate, value))
                {
                    LoadTickets(_weekendingDate);
                    RaisePropertyChanged(nameof(DisplayName));
                    RaisePropertyChanged(nameof(SundayCategory));
                    RaisePropertyChanged(nameof(MondayCategory));
                    RaisePropertyChanged(nameof(TuesdayCategory));
                    RaisePropertyChanged(nameof(WednesdayCategory));
                    RaisePropertyChanged(nameof(ThursdayCategory));
                    RaisePropertyChanged(nameof(FridayCategory));
                    RaisePropertyChanged(nameof(SaturdayCategory));
                }
            }
        }
        public override string DisplayName
        {
            get
            {
                return $"Time Tickets {_weekendingDate:M/d}";
            }
        }

        public void AddTicket()
        {
            var ticket = new TimeTicket();
            ticket.SetNewId();
            // New tickets default to eight hours, start now and are dated to the displayed week.
            ticket.Hours = 8.0m;

            ticket.CompanyId = CompanyId();
            ticket.WeekEndingDate = WeekEndingDate.ToLong();
            ticket.TimeIn = DateTime.Now;
            EditTicket(ticket, (vm) =>
            {
                Repository.StoreNew(ticket);
            });
        }

        public void AddTicket(TimeTicket copy)
        {
            var ticket = TimeTicketEX.Copy(copy);
            // A fresh id keeps the pasted ticket from replacing the original. The week is the one
            // currently displayed, not the source ticket's week.
            ticket.SetNewId();
            ticket.CompanyId = CompanyId();
            ticket.WeekEndingDate = WeekEndingDate.ToLong();
            EditTicket(ticket, (vm) =>
            {
                Repository.StoreNew(ticket);
            });
        }

        public async Task EditTicket(TimeTicket ticket, Action<EditTimeTicketViewModel> okCallback)
        {
            // Employees must be loaded first; otherwise the dialog could receive the empty
            // fallback list below.
            await empTask;
            await LoadEmployees(ticket);
            var vm = DialogViewModel.Show(new EditTimeTicketViewModel(ticket, employees ?? Enumerable.Empty<employee>(), Locator), okCallback, Locator);
        }
        private async Task LoadEmployees(TimeTicket ticket)
        {
			foreach (var e in ticket.EmployeeTickets)
			{
				// True when Employee is null or points at another id; for example, Employee null
				// with EmployeeId set. When both are null, nothing is done.
				if (e.Employee?.Id != e.EmployeeId)
				{
					var emp = employees?.FirstOrDefault(emp => emp.Id == e.EmployeeId);
					if (emp == null)
						emp = await _empService.LoadAsync(e.EmployeeId);
					e.Employee = emp;
				}
			}
        }
        private async Task LoadTickets(DateTime weekendingDate)
        {
            var we = weekendingDate.ToLong();

            await Repository.LoadAll(_ticketService.TicketsByWeekEnding(we));
            // Drops the result if the week changed during the load, because the setter does not
            // await this call.
            if (_weekendingDate.ToLong() != we)
                return;

            // The set takes its tickets from the repository, filtered to this week, and not from
            // the load result.
            this.TicketItems = Repository.DocumentSet<TimeTicket>(t => t.WeekEndingDate == we, t => t.Job);
            
         
        }

        public DocumentSet<TimeTicket> TicketItems {
            get
            {
                return _ticketItems;
            }
            set
            {
                // The old set is disposed before it is replaced, and null becomes an empty set, so
                // the getter never returns null.
                if(_ticketItems != null)
                    _ticketItems.Dispose();
                _ticketItems = value ?? DocumentSet<TimeTicket>.Empty();
                RaisePropertyChanged(nameof(TicketItems));
            }
        }
        public void NextWeek()
        {
            this.WeekEndingDate = this.WeekEndingDate.NextWeek();
        }
        public void PrevWeek()
        {
            this.WeekEndingDate = this.WeekEndingDate.PreviousSaturday();
        }
        public void UpdateCard(TimeTicket t)
        {
            if(TicketItems.Contains(t))
            {

            }
        }
       

        protected override async Task DeleteRegistrations()
        {
			// Leaves the group only if RegisterForUpdates created one.
			if (updates != null)
				await LeaveGroup(updates);
        }
        /// <summary>
        /// Sets up for synchronizing with groups.
        /// </summary>
        protected override async Task RegisterForUpdates()
        {
			// The group object is kept so DeleteRegistrations can leave the same group later.
			updates = new GroupSync()
			{
				GroupName = "TimeTickets",
				IncludeCompanyId = true
			};
			await JoinGroup(updates);
        }
        protected override void CacheSync(object obj)
        {
            var dept = _empService.DepartmentFilters;

            switch (obj)
            {
                case TimeTicket t:
					// Tickets for weeks other than the displayed one are ignored, so the
					// repository gains tickets only for the current week.
					if (t.WeekEndingDate != WeekEndingDate.ToLong())
						return;
					Repository.StoreItem(t);
					break;
                // Templates are stored whatever the week or department.
                case template tpl:
					Repository.StoreItem(tpl);
					break;
                case employee emp:
					// See if we store it in our repository
					if(InDepartment(emp))
						Repository.StoreItem(emp);
					break;
            }
        }

        protected bool InDepartment(employee emp)
        {
			var dept = _empService.DepartmentFilters;
			// An empty filter list counts every employee as in the department.
			if (!dept.Any() || dept.Contains(emp.Department))
				return true;
			return false;
		}

        public DateTime SundayCategory
        {
            get
            {
                // Example: with WeekEndingDate on a Saturday, minus six days is that week's
                // Sunday; each category drops the time of day.
                return WeekEndingDate.AddDays(-6).Date;
            }

        }
        public DateTime MondayCategory
        {
            get
            {
                return WeekEndingDate.AddDays(-5).Date;
            }

        }
        public DateTime TuesdayCategory
        {
            get
            {
                return WeekEndingDate.AddDays(-4).Date;
            }

        }
        public DateTime WednesdayCategory
        {
            get
            {
                return WeekEndingDate.AddDays(-3).Date;
            }

        }
        public DateTime ThursdayCategory
        {
            get
            {
                return WeekEndingDate.AddDays(-2).Date;
            }

        }
        public DateTime FridayCategory
        {
            get
            {
                return WeekEndingDate.AddDays(-1).Date;
            }

        }
        public DateTime SaturdayCategory
        {
            get
            {
                return WeekEndingDate.Date;
            }

        }
        public string MiscCategory
        {
            get
            {
                // A fixed label; unlike the day categories, it does not change with the week.
                return "Misc";
            }

        }
    }
}
