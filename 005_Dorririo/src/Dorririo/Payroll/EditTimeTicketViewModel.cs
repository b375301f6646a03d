using Cards.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Documents;
using Calteto.Repository;

namespace DorriRio.Payroll
{
    /// <summary>
    /// The edit dialog of a field time ticket: its date worked, kept inside the ticket's week, and
    /// its crew, picked from the employees offered.
    /// </summary>
    public class EditTimeTicketViewModel : PropertyChangedBase
    {
        string _error;

        public EditTimeTicketViewModel(TimeTicket ticket, IEnumerable<employee> employees, ILocator loc)
        {
            Ticket = ticket;
            Employees = employees.ToList();
            Locator = loc;
        }

        public TimeTicket Ticket { get; }

        public IReadOnlyList<employee> Employees { get; }

        public ILocator Locator { get; }

        /// <summary>
        /// A date outside the ticket's week is refused and leaves its message in Error.
        /// </summary>
        public DateTime? DateWorked
        {
            get => Ticket.TimeIn == default ? null : Ticket.TimeIn;
            set
            {
                TimeTicketWeek.TrySetDateWorked(Ticket, value, out var error);
                Error = error;
                RaisePropertyChanged(nameof(DateWorked));
            }
        }

        public string Error
        {
            get => _error;
            private set => Set(ref _error, value);
        }

        /// <summary>
        /// An employee already on the crew is not added twice.
        /// </summary>
        public void AddEmployee(employee emp)
        {
            if (emp == null || Ticket.EmployeeTickets.Any(e => e.EmployeeId == emp.Id))
                return;
            var entry = new TimeTicketEnrty { Employee = emp };
            entry.SetNewId();
            Ticket.AddEntry(entry);
        }

        public void RemoveEntry(TimeTicketEnrty entry) => Ticket.RemoveEntry(entry);
    }
}
