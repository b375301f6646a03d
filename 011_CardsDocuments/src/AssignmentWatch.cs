using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>Pure seen-state tracking and bounded toast text for task and bid assignment notices.</summary>
public static class AssignmentWatch
{
   /// <summary>Longest toast body; longer text is truncated.</summary>
   public const int BodyLimit = 200;

   /// <summary>Builds a task notice from plain task data. Self-assigned notices are remembered but never toasted.</summary>
   public static AssignmentNotice Task(string documentId, string description, string assignedBy, bool selfAssigned = false)
   {
      // Blank or whitespace-only descriptions fall back to "New task", and inner runs of
      // whitespace collapse to a single space.
      var text = Clean(description) ?? "New task";
      var assigner = Clean(assignedBy);
      // With no assigner there is no separator, so "Fix roof" stays "Fix roof" rather than
      // becoming "Fix roof — ".
      var body = assigner is null ? text : text + " — " + assigner;
      return new AssignmentNotice(AssignmentKind.Task, documentId, "Task assigned", Truncate(body), selfAssigned);
   }

   /// <summary>Projects a full task into a notice. Null when the task is completed or not addressed to this user.</summary>
   public static AssignmentNotice ForTask(TaskItem task, string userId)
   {
      // Completed tasks yield no notice, so they drop out of the remembered id set on the next
      // pass.
      if (task is null || string.IsNullOrWhiteSpace(task.Id) || task.Completed)
         return null;
      // Exact ordinal match without trimming: the assignee id must equal the user id character for
      // character.
      if (string.IsNullOrWhiteSpace(userId) || !string.Equals(task.AssignedTo?.Id, userId, StringComparison.Ordinal))
         return null;

      return Task(task.Id, task.Description, task.CreatedBy?.DisplayName, IsSelfAssigned(task, userId));
   }

   /// <summary>A task the user generated for themselves: a non-blank assigner equal to the recipient.</summary>
   public static bool IsSelfAssigned(TaskItem task, string userId)
   {
      // Unlike the recipient check in ForTask, both sides are trimmed before comparing.
      var assigner = DocumentNotificationRules.Assigner(task)?.Id?.Trim();
      return !string.IsNullOrEmpty(assigner) && !string.IsNullOrWhiteSpace(userId)
             && string.Equals(assigner, userId.Trim(), StringComparison.Ordinal);
   }

   /// <summary>Builds a bid notice from the plain bid fields.</summary>
   public static AssignmentNotice Bid(string documentId, string number, string name, string customer)
   {
      // Number and name are joined when both are present, otherwise whichever exists is used; for
      // example "B12" and "Roof" give "B12 Roof".
      var identity = Clean(number) is { } b && Clean(name) is { } n ? b + " " + n : (Clean(number) ?? Clean(name));
      // The customer follows a dash. With no identity the customer stands alone, and "New bid"
      // appears only when all three fields are blank.
      var subject = identity is null ? (Clean(customer) ?? "New bid") : (Clean(customer) is null ? identity : identity + " — " + Clean(customer));
      return new AssignmentNotice(AssignmentKind.Bid, documentId, "Bid assigned", Truncate(subject), false);
   }

   /// <summary>True when the bid's estimator is the user: by identifier, or by display name when the bid carries no
   /// estimator identifier.</summary>
   public static bool IsBidForUser(string estimatorId, string estimatorName, string userId, string userDisplayName)
   {
      if (!string.IsNullOrWhiteSpace(userId) && !string.IsNullOrWhiteSpace(estimatorId)
          && string.Equals(estimatorId, userId, StringComparison.Ordinal))
         return true;
      // The name fallback applies only when the bid has no estimator id, so a bid carrying someone
      // else's id never matches by name.
      return string.IsNullOrWhiteSpace(estimatorId)
             && !string.IsNullOrWhiteSpace(estimatorName) && !string.IsNullOrWhiteSpace(userDisplayName)
             && string.Equals(estimatorName.Trim(), userDisplayName.Trim(), StringComparison.OrdinalIgnoreCase);
   }

   /// <summary>Core pass: compare this poll's notices with the persisted set per side. Pure — no IO, no UI.</summary>
   public static AssignmentWatchResult Apply(AssignmentWatchState state, AssignmentSnapshot snapshot)
   {
      state ??= new AssignmentWatchState();
      // State saved for a different user is discarded rather than merged, so one user's seen ids
      // never suppress another's notices.
      if (!string.IsNullOrEmpty(state.UserId) && !string.Equals(state.UserId, snapshot.UserId, StringComparison.Ordinal))
         state = new AssignmentWatchState();

      var notices = new List<AssignmentNotice>();
      var next = new AssignmentWatchState
      {
         UserId = snapshot.UserId,
         TasksSeeded = state.TasksSeeded,
         BidsSeeded = state.BidsSeeded,
         TaskIds = (state.TaskIds ?? new List<string>()).Where(id => !string.IsNullOrWhiteSpace(id)).ToList(),
         BidIds = (state.BidIds ?? new List<string>()).Where(id => !string.IsNullOrWhiteSpace(id)).ToList(),
      };

      // A null side leaves that side's ids and seeded flag as they were. An empty list is a real
      // result and clears the remembered ids.
      if (snapshot.Tasks is { } tasks)
         ApplySide(tasks, state.TasksSeeded, next.TaskIds, notices, seeded => next.TasksSeeded = seeded);
      if (snapshot.Bids is { } bids)
         ApplySide(bids, state.BidsSeeded, next.BidIds, notices, seeded => next.BidsSeeded = seeded);

      return new AssignmentWatchResult(next, notices);
   }

   static void ApplySide(IReadOnlyList<AssignmentNotice> current, bool seeded, List<string> previousIds,
      List<AssignmentNotice> notices, Action<bool> setSeeded)
   {
      // Repeats of one document id within a poll collapse to their first occurrence.
      var ids = new List<AssignmentNotice>();
      var seen = new HashSet<string>(StringComparer.Ordinal);
      foreach (var notice in current)
         if (!string.IsNullOrWhiteSpace(notice.DocumentId) && seen.Add(notice.DocumentId))
            ids.Add(notice);

      // The first pass per side only records ids, so assignments that already exist when watching
      // starts never toast.
      if (!seeded)
      {
         previousIds.Clear();
         previousIds.AddRange(ids.Select(n => n.DocumentId).OrderBy(id => id, StringComparer.Ordinal));
         setSeeded(true);
         return;
      }

      // Ids absent from this poll are dropped by the rewrite below, so a document that leaves and
      // later returns toasts again.
      var known = previousIds.ToHashSet(StringComparer.Ordinal);
      // Self-assigned notices are remembered below but never toasted.
      notices.AddRange(ids.Where(n => !n.SelfAssigned && !known.Contains(n.DocumentId)));
      previousIds.Clear();
      // Ordinal sorting keeps the saved list stable across polls with the same ids.
      previousIds.AddRange(ids.Select(n => n.DocumentId).OrderBy(id => id, StringComparer.Ordinal));
   }

   static string Clean(string value)
   {
      if (string.IsNullOrWhiteSpace(value))
         return null;
      // Splitting on an empty separator array splits on every whitespace character.
      var text = string.Join(' ', value.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries));
      return text.Length == 0 ? null : text;
   }

   /// <summary>
   /// For example, 250 characters keep the first 199, trailing spaces are trimmed, and "…" is
   /// added, giving at most 200.
   /// </summary>
   static string Truncate(string value)
   {
      // Back off one to leave room for the ellipsis while staying ≤ BodyLimit total.
      return value.Length <= BodyLimit ? value : value[..(BodyLimit - 1)].TrimEnd() + "…";
   }

   public static string BuildToastXml(AssignmentNotice notice)
      => "<toast><visual><binding template=\"ToastGeneric\"><text>" + EscapeXml(notice.Title) + "</text><text>" + EscapeXml(notice.Body) + "</text></binding></visual></toast>";

   public static string EscapeXml(string value)
   {
      if (string.IsNullOrEmpty(value))
         return "";
      var text = new StringBuilder(value.Length);
      foreach (var ch in value)
         switch (ch)
         {
            case '&': text.Append("&amp;"); break;
            case '<': text.Append("&lt;"); break;
            case '>': text.Append("&gt;"); break;
            case '"': text.Append("&quot;"); break;
            case '\'': text.Append("&apos;"); break;
            // Control characters are dropped, since most of them cannot appear in XML 1.0 text.
            default: if (!char.IsControl(ch)) text.Append(ch); break;
         }
      return text.ToString();
   }

   public static string ToastTag(string documentId)
   {
      var bytes = Encoding.UTF8.GetBytes(documentId ?? "");
      // The tag is the first 32 hex characters, which is 16 bytes of the hash. It is stable per
      // document id, and null and "" give the same tag.
      return Convert.ToHexString(SHA256.HashData(bytes))[..32];
   }

   /// <summary>The task list query, scoped to open tasks assigned to <paramref name="userId" />.</summary>
   public static DynamicQueryParameters<TaskItem> OpenTasksFor(string userId)
   {
      var id = userId;
      var query = new DynamicQueryParameters<TaskItem>();
      query.Add(t => t.AssignedTo.Id == id);
      query.Add(t => t.Completed == false);
      return query;
   }

   /// <summary>Bids query for the given estimator display name.</summary>
   public static BidQueryParameters BidsForEstimator(string displayName)
      => new() { Estimator = displayName };
}
