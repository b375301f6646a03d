/*
 * Shows and edits one employee's own time tickets for a selected week. The constructor sets the
 * week to the coming Saturday and starts loading the current user's employee record. Once that
 * record arrives, the week's tickets are loaded into TicketItems. Changing WeekEndingDate reloads
 * the tickets and refreshes the title and the seven day-category dates. AddTicket and RemoveTicket
 * change TicketItems and the repository together.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using DorriRio.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Payroll
{
    public class MyTimeViewModel : CardsViewModelBase
    {
        private readonly EmployeeTicketService _ticketService;
        private readonly EmployeeService _empService;

        Task? empTask;
        /// <summary>
        /// Holds at most the current user's employee, because LoadEmployees clears it and adds only
        /// the result of Me.
        /// </summary>
        ObservableCollection<employee> employees = new ObservableCollection<employee>();

        DateTime _weekendingDate;
        /// <summary>
        /// Stays null until Me returns a record; LoadTickets does nothing while it is null.
        /// </summary>
        employee _emp;
        ObservableCollection<EmployeeTicket> _items = new ObservableCollection<EmployeeTicket>();

        public MyTimeViewModel(EmployeeTicketService tickets, EmployeeService empService, ILocator loc)
        : base(loc)
        {
            _ticketService = tickets;
            _empService = empService;
            // Setting the week starts LoadTickets, which needs _emp. LoadEmployees only assigns
            // _emp after its await, so it loads the week's tickets itself once _emp is set.
            WeekEndingDate = DateTime.Now.NextSaturday();
            empTask = LoadEmployees();
            
            SetDisplayName("My Time Tickets");
        }

        async Task LoadEmployees()
        {
            var email = User().Email;
            employees.Clear();
            var emp = await _empService.Me();
            // When Me returns null, _emp stays null and the ticket list stays empty for every
            // week.
            if (emp != null)
            {
                employees.Add(emp);
                _emp = emp;
                await LoadTickets(_weekendingDate);
            }
        }
        public void RemoveTicket()
        {
            if (SelectedItem is TimeTicket ticket)
            {
                // The repository delete happens only when TryRemove reports that the ticket was
                // taken out of the list, so a ticket that is absent from the list is not deleted.
                if (ReflectionEX.TryRemove(_items, ticket))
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
                // Set's result gates this block, so setting the same date again neither reloads
                // nor re-announces anything.
                if (Set(ref _weekendingDate, value))
                {
                    // Not awaited, so loads for several weeks may overlap; LoadTickets discards
                    // any load that finishes after the week has changed.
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
                // Formats the week-ending date as month and day without leading zeros.
                return $"Time Tickets {_weekendingDate:M/d}";
            }
        }

        public void AddTicket()
        {
            var ticket = new EmployeeTicket();
            ticket.SetNewId();
            ticket.CompanyId = CompanyId();
            ticket.WeekEndingDate = WeekEndingDate.ToLong();
            ticket.TimeIn = DateTime.Now;
            // The new ticket is stored and appended to TicketItems only inside the callback handed
            // to EditTicket; the list is not refilled from the repository here.
            EditTicket(ticket, (vm) =>
            {
                Repository.StoreNew(ticket);
                TicketItems.Add(ticket);
            });
        }

        public async Task EditTicket(EmployeeTicket ticket, Action<EditTimeTicketViewModel> okCallback)
        {
            
        }

        private async Task LoadEmployees(TimeTicket ticket)
        {
            foreach (var e in ticket.EmployeeTickets)
            {
                // Only entries whose employee is unresolved and that carry an EmployeeId are
                // filled in. The lookup uses the local list, so anyone other than the current user
                // resolves to null.
                if (e.GetEmployee(Locator) == null)
                {
                    if (e.EmployeeId != null)
                    {
                        var emp  = employees.FirstOrDefault(emp => emp.Id == e.EmployeeId);

                        e.Employee = emp;   
                    }
                }
            }
        }
        private async Task LoadTickets(DateTime weekendingDate)
        {
            if (_emp == null)
                return;

            var we = weekendingDate.ToLong();

            // The query is limited to the current employee's id and the week, passed in its long
            // form.
            var loaded = await Repository.LoadAll(_ticketService.TicketsByWeekEnding(we, _emp.Id));

            // A load for a week that is no longer displayed is dropped.
            if (weekendingDate != _weekendingDate)
                return;

            // Clear the ticket list to remove all the tickets.
            TicketItems.Clear();

            // The list is cleared and filled together after the await so that switching weeks
            // never mixes tickets from two weeks.
            foreach (var t in loaded)
            {
                TicketItems.Add(t);
            }
        }

        /// <summary>
        /// Returns the same collection instance for the life of the view model; only its contents
        /// change.
        /// </summary>
        public ObservableCollection<EmployeeTicket> TicketItems {
            get
            {
                return _items;
            }
        }
        public void NextWeek()
        {
            // Both navigation methods go through the WeekEndingDate setter, which triggers the
            // reload and the notifications.
            this.WeekEndingDate = this.WeekEndingDate.NextWeek();
        }
        public void PrevWeek()
        {
            this.WeekEndingDate = this.WeekEndingDate.PreviousSaturday();
        }
        public void UpdateCard(EmployeeTicket t)
        {
            if(TicketItems.Contains(t))
            {

            }
        }

        public DateTime SundayCategory
        {
            get
            {
                // With WeekEndingDate on a Saturday, subtracting six days gives that week's
                // Sunday. The seven properties run from Sunday to Saturday and drop the time of
                // day.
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
    }
}
