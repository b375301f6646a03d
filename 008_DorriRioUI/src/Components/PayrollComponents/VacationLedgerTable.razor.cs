using Cards.Documents;
using System.Runtime.CompilerServices;

namespace Dorririo.UI.Components.PayrollComponents
{
    /// <summary>
    /// Row-shaped view of one vacation grant or one vacation use, as the ledger table displays it.
    /// </summary>
    /// <param name="Date">Column Date.</param>
    /// <param name="Hours">Column Hours.</param>
    /// <param name="IsAccrual">True for vacation accrued, false for vacation used.</param>
    /// <param name="Source">The backing object - an <c>AccruedVacation</c> for an accrual, a <c>timecard</c>
    /// for a use.</param>
    public sealed record VacationEntry(DateTime Date, decimal Hours, bool IsAccrual, object Source = null)
    {
        /// <summary>
        /// Used <paramref name="card"/> -> a ledger entry: Date is the card's time in, Hours are all of its hours.
        /// </summary>
        public static VacationEntry Used(timecard card) => new(card.TimeIn, card.AllHours, false, card);

        /// <summary>
        /// Accrued <paramref name="vac"/> -> a ledger entry with the accrual's date and hours.
        /// </summary>
        public static VacationEntry Accrued(AccruedVacation vac) => new(vac.Date, vac.Hours, true, vac);

        /// <summary>
        /// Mixes the employee's used cards and accruals into one date-ordered ledger list.
        /// </summary>
        public static IReadOnlyList<VacationEntry> Combine(IEnumerable<timecard> used, IEnumerable<AccruedVacation> accrued)
            => used.Select(Used)
                   .Concat(accrued.Select(Accrued))
                   .OrderBy(e => e.Date)
                   .ToList();
    }
}
