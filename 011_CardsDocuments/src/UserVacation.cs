/*
 * Two sub-documents: vacation holds a start date and hours to accrue, and vacrate holds a rate and
 * an integer date, both written through Set.
 */
using Calteto.Documents;
using System;

namespace Cards.Documents
{
    public class vacation : SubDocument
    {
        public DateTime StartedOn { get; set; }

        public decimal HoursToAccrue { get; set; }
    }
    public class vacrate : SubDocument
    {
        private decimal _rate;

        public decimal Rate { get => _rate; set => Set(ref _rate, value); }

        private int _date;

        public int Date { get => _date; set => Set(ref _date, value); }
    }

}
