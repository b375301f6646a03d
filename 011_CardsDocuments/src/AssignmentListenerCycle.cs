using System.Collections.Generic;

namespace Cards.Documents;

/// <summary>One poll of the per-user assignment notice listener.</summary>
public static class AssignmentListenerCycle
{
   /// <summary>Load this user's seen-state, apply one snapshot, show the notices in order, save only after
   /// every notice was shown, and return what was newly noticed.
   /// A snapshot without a user returns an empty list. A notice that fails to show leaves the state unsaved,
   /// so the pass is replayed next cycle.</summary>
   public static async Task<IReadOnlyList<AssignmentNotice>> RunAsync(
      IAssignmentSource source,
      Func<string, AssignmentWatchStore> storeForUser,
      Func<AssignmentNotice, bool> show,
      CancellationToken cancellationToken = default)
   {
      var snapshot = await source.LoadAsync(cancellationToken);
      // Without a user, no store is created, loaded or saved.
      if (snapshot is null || string.IsNullOrWhiteSpace(snapshot.UserId))
         return Array.Empty<AssignmentNotice>();

      var store = storeForUser(snapshot.UserId);
      var result = AssignmentWatch.Apply(store.Load(), snapshot);
      // Saving even when nothing is shown persists seeding and removed ids.
      if (result.Notices.Count == 0)
      {
         store.Save(result.Next);
         return Array.Empty<AssignmentNotice>();
      }

      // This stops at the first failed show. Notices shown earlier in the batch are shown again
      // when the unsaved pass replays.
      foreach (var notice in result.Notices)
         if (!show(notice))
            return Array.Empty<AssignmentNotice>();

      store.Save(result.Next);
      return result.Notices;
   }
}
