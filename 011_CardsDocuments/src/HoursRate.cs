/*
 * Holds a labor rate and hour count with their cost and a flag to leave the hours out; equality
 * rests on the rounded rate and hours.
 */
using System;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents
{
    public class HoursRate
    {
        readonly decimal _hours;
        readonly decimal _rate;
        readonly bool _excludeHours;

        public HoursRate(decimal rate, decimal hours)
        {
            _hours = hours;
            _rate = rate;
            _excludeHours = false;
        }

        /// <summary>
        /// JSON deserialization uses this overload so excludeHours round-trips; the two-argument
        /// one always sets it false.
        /// </summary>
        [JsonConstructor]
        public HoursRate(decimal rate, decimal hours, bool excludeHours)
        {
            _hours = hours;
            _rate = rate;
            _excludeHours = excludeHours;
        }

        public decimal Rate => _rate;
        public decimal Hours => _hours;
        /// <summary>
        /// For example, a rate of 45.50 over 2 hours gives 91.00.
        /// </summary>
        public decimal Cost => (_rate * _hours).RoundTo(2);
        /// <summary>
        /// Depends on the rate alone, so entries with equal rates but different hours share a key.
        /// </summary>
        public decimal Key => _rate.RoundTo(5);
        decimal roundedRate => _rate.RoundTo(5);
        decimal roundedHours => _hours.RoundTo(5);
        public bool ExcludeHours => _excludeHours;

        public void Deconstruct(out decimal rate, out decimal hours, out bool excludeHours)
        {
            rate = roundedRate;
            hours = roundedHours;
            excludeHours = _excludeHours;
        }

        /// <summary>
        /// ExcludeHours is ignored here and in the hash, so values differing only in that flag are
        /// equal; any object that is not an HoursRate compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is HoursRate item)
            {
                var (r2, h2, _) = this;
                var (r, h, _) = item;
                return (r2, h2).Equals((r, h));
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return (roundedRate, roundedHours).GetHashCode();
        }
    }
}
