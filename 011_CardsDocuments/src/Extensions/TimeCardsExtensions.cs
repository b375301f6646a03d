/*
 * Extension helpers that look up the employee for a timecard or clock operation in the locator
 * cache by EmployeeId, then resolve the card's code on that employee to read workers' comp data.
 */
using Cards.Documents.Extensions;
using Calteto.Repository;
using Date = NodaTime.LocalDate;

// ReSharper disable once CheckNamespace
namespace Cards.Documents.Extensions;

public static class TimeCardsExtensions
{
    public static employee Employee(this ITimecard card, ILocator loc)
    {
        return loc.CacheItem<employee>(card.EmployeeId);
    }
    public static employee Employee(this ClockOperation card, ILocator loc)
    {
        return loc.CacheItem<employee>(card.EmployeeId);
    }
    
    public static string WorkmensCompCode(this ITimecard card, ILocator loc)
    {
        var emp = card.Employee(loc);
        var code = emp?.Code(card.Code, loc);
        // A missing employee or code yields an empty string rather than null.
        return code != null ? code.Wc : "";
    }
    public static bool WorkmensCompCodeExempt(this ITimecard card, ILocator loc)
    {
        var emp = card.Employee(loc);
        // A missing employee or code yields false instead of throwing.
        return emp?.Code(card.Code, loc)?.WorkmensCompExempt == true;
    }
}
