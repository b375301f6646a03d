/*
 * Copies a time ticket into a new ticket: properties are mapped across, link fields are cleared,
 * and each employee entry is rebuilt as a new entry.
 */
using Cards.Documents;
using System.Linq;
using Calteto.Data;

namespace DorriRio.Payroll
{
    public static class TimeTicketEX
    {
        public static TimeTicket Copy(this TimeTicket tt)
        {
            var copy = new TimeTicket();
            tt.AutoMap(copy, exclude: ["EmployeeTickets"]);
            copy.SetBaseAsNew();
            copy.SelfLink = string.Empty;
            copy.ResourceId = string.Empty;

            var entries = tt.EmployeeTickets.ToList();
            foreach (var e in entries)
            {
                var entry = new TimeTicketEnrty();
                e.AutoMap(entry, exclude: ["Employee", "Id"]);
                // Employee and Id are left out of the mapping, while EmployeeId is carried over
                // explicitly.
                entry.EmployeeId = e.EmployeeId;
                entry.SetBaseAsNew();
                copy.AddEntry(entry);
            }

            return copy;
        }
    }
}
