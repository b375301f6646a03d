using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>Query, ordering and read-flag helpers for the per-user notification feed.</summary>
public static class CardsNotificationFeed
{
   public const int Limit = 100;

   /// <summary>The user's notifications within their company, newest first, bounded by <see cref="Limit" />.</summary>
   public static IQueryable<CardsNotification> ForUser(IQueryable<CardsNotification> source, user u)
   {
      // Copied into locals so the query expression captures plain values rather than the user
      // object.
      var companyId = u.CompanyId;
      var userId = u.Id;
      return source
         .Where(n => n.CompanyId == companyId && n.NotifyUserId == userId)
         .OrderByDescending(n => n.createdOn)
         .Take(Limit);
   }

   /// <summary>Creation time, falling back to the timestamp when absent, as UTC.</summary>
   public static DateTime SortStamp(CardsNotification n)
      => ToUtc(n.createdOn ?? n.timestamp);

   /// <summary>Bounded newest-first view of whatever a backend returned, keeping the latest row per id.
   /// This only orders and bounds.</summary>
   public static IReadOnlyList<CardsNotification> Newest(IEnumerable<CardsNotification> items, int limit = Limit)
   {
      if (items is null)
         return [];
      // OfType also drops null entries.
      return items.OfType<CardsNotification>()
         .Where(n => !string.IsNullOrEmpty(n.Id))
         .GroupBy(n => n.Id, StringComparer.Ordinal)
         .Select(g => g.OrderByDescending(n => n.timestamp).First())
         .OrderByDescending(SortStamp)
         .ThenBy(n => n.Id, StringComparer.Ordinal)
         .Take(System.Math.Max(0, limit))
         .ToList();
   }

   /// <summary>True when the stored recipient and company match the user. Null, empty and mismatched all fail.</summary>
   public static bool IsOwnedBy(CardsNotification n, user u)
      => n is not null && u is not null
         && !string.IsNullOrEmpty(u.Id)
         && string.Equals(n.NotifyUserId, u.Id, System.StringComparison.Ordinal)
         && string.Equals(n.CompanyId, u.CompanyId, System.StringComparison.Ordinal);

   /// <summary>Read-flag write: a row found but not owned by the user is refused rather than reported as not found.</summary>
   public static NotificationReadChange ApplyRead(CardsNotification stored, user u, bool read)
   {
      if (stored is null)
         return NotificationReadChange.NotFound;
      // Ownership is checked before the current flag, so a foreign row is always refused and never
      // reported as unchanged.
      if (!IsOwnedBy(stored, u))
         return NotificationReadChange.NotOwned;
      if (stored.Read == read)
         return NotificationReadChange.Unchanged;
      stored.Read = read;
      return NotificationReadChange.Changed;
   }

   /// <summary>Distinct, non-blank ids in first-seen order — what the service writes.</summary>
   public static List<string> CleanIds(IEnumerable<string> ids)
      => ids is null ? [] : ids.Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id.Trim()).Distinct(StringComparer.Ordinal).ToList();

   /// <summary>Converts local times to UTC and treats unspecified times as UTC without shifting them.</summary>
   public static System.DateTime ToUtc(System.DateTime value)
      => value.Kind switch
      {
         System.DateTimeKind.Utc => value,
         System.DateTimeKind.Local => value.ToUniversalTime(),
         _ => System.DateTime.SpecifyKind(value, System.DateTimeKind.Utc),
      };
}
