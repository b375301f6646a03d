using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Documents;
using Cards.Micro;
using Calteto.Repository;

namespace DorriRio.Payroll
{
    /// <summary>
    /// The field time ticket dialog: edits the ticket in place (job, code, description, hours, date,
    /// flags) and the employees on it, picked from the employees given.
    /// </summary>
    public class EditTimeTicketViewModel : ScreenViewModel
    {
        private employee? _selectedEmployee;
        private TimeTicketEnrty? _selectedEntry;

        public EditTimeTicketViewModel(TimeTicket ticket, IEnumerable<employee> employees, ILocator loc) : base(loc)
        {
            Ticket = ticket;
            Employees = employees.ToList();
            SetDisplayName("Edit Time Ticket");
        }

        public TimeTicket Ticket { get; }

        public IReadOnlyList<employee> Employees { get; }

        public IEnumerable<TimeTicketEnrty> EmployeeTickets => Ticket.EmployeeTickets;

        public string Job { get => Ticket.Job; set => Ticket.Job = value; }

        public string Code { get => Ticket.Code; set => Ticket.Code = value; }

        public string Description { get => Ticket.Description; set => Ticket.Description = value; }

        public decimal Hours { get => Ticket.Hours; set => Ticket.Hours = value; }

        public DateTime TimeIn { get => Ticket.TimeIn; set => Ticket.TimeIn = value; }

        public bool Travel { get => Ticket.Travel; set => Ticket.Travel = value; }

        public bool Subs { get => Ticket.Subs; set => Ticket.Subs = value; }

        public bool TnM { get => Ticket.TnM; set => Ticket.TnM = value; }

        public employee? SelectedEmployee
        {
            get => _selectedEmployee;
            set => Set(ref _selectedEmployee, value);
        }

        public TimeTicketEnrty? SelectedEntry
        {
            get => _selectedEntry;
            set => Set(ref _selectedEntry, value);
        }

        /// <summary>Puts the selected employee on the ticket once.</summary>
        public void AddEmployee()
        {
            if (SelectedEmployee is not { } e || Ticket.EmployeeTickets.Any(t => t.EmployeeId == e.Id)) return;
            Ticket.AddEntry(new TimeTicketEnrty { TicketId = Ticket.Id, Employee = e });
        }

        public void RemoveEmployee()
        {
            if (SelectedEntry is { } entry) Ticket.RemoveEntry(entry);
        }
    }
}
