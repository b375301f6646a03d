/*
 * Stages link additions from search rows and removals of existing glue without touching the item,
 * then applies them in one pass. Staging rejects duplicates and each change can be undone. Apply
 * does nothing for completed tasks, removes before it adds, and then empties both lists. The
 * static helpers choose dialog behaviour from whether edits are pending.
 */
namespace Cards.Documents;

using Calteto.Repository;

/// <summary>Search links can be staged like other unsaved request edits.</summary>
public sealed class TaskLinkDraft
{
	public IReadOnlyList<SearchWrapper> PendingAdds => _adds;
	public IReadOnlyList<Glue> PendingRemoves => _removes;
	public bool HasChanges => _adds.Count > 0 || _removes.Count > 0;

	/// <summary>
	/// Pending edits are applied when the dialog is dismissed without being settled.
	/// </summary>
	public bool ShouldApplyOnDismiss(bool settled) =>
		HasChanges && settled is false;

	public static bool AllowBackdrop(bool hasUnsavedChanges) =>
		hasUnsavedChanges is false;

	/// <summary>
	/// With pending edits, a null answer keeps the dialog open; true applies the edits and false
	/// discards them before the link opens.
	/// </summary>
	public static LinkOpen OpenWithDraft(bool hasChanges, bool? apply) =>
		hasChanges is false
			? LinkOpen.Open
			: apply switch
			{
				true => LinkOpen.ApplyThenOpen,
				false => LinkOpen.DiscardThenOpen,
				_ => LinkOpen.Stay,
			};

	public enum LinkOpen
	{
		Open,
		Stay,
		ApplyThenOpen,
		DiscardThenOpen,
	}

	public bool IsPendingRemove(Glue? glue) =>
		glue is not null
		&& _removes.Any(link => SameGlue(link, glue));

	/// <summary>
	/// Rejected when the row has no id, is already staged, or is already linked by glue that is not
	/// staged for removal. Example: glue to X is staged for removal and X is added again, so the
	/// add is accepted.
	/// </summary>
	public bool StageAdd(SearchWrapper row, IEnumerable<Glue>? existing)
	{
		if (row is null || string.IsNullOrEmpty(row.Id))
			return false;
		if (_adds.Any(item => string.Equals(item.Id, row.Id, StringComparison.Ordinal)))
			return false;
		if (existing is not null
			&& existing.Any(glue =>
				string.Equals(glue.LinkToId, row.Id, StringComparison.Ordinal)
				&& IsPendingRemove(glue) is false))
			return false;
		_adds.Add(row);
		return true;
	}

	public bool StageRemove(Glue glue)
	{
		// A glue already staged is refused, so each appears once.
		if (glue is null || IsPendingRemove(glue))
			return false;
		_removes.Add(glue);
		return true;
	}

	public bool UndoRemove(Glue glue)
	{
		if (glue is null)
			return false;
		// Drops every staged entry that matches by SameGlue, not just the first.
		return _removes.RemoveAll(item => SameGlue(item, glue)) > 0;
	}

	public bool UndoAdd(SearchWrapper row)
	{
		if (row is null || string.IsNullOrEmpty(row.Id))
			return false;
		return _adds.RemoveAll(item =>
			string.Equals(item.Id, row.Id, StringComparison.Ordinal)) > 0;
	}

	public bool UndoAdd(string linkToId)
	{
		if (string.IsNullOrEmpty(linkToId))
			return false;
		return _adds.RemoveAll(item =>
			string.Equals(item.Id, linkToId, StringComparison.Ordinal)) > 0;
	}

	public void Clear()
	{
		_adds.Clear();
		_removes.Clear();
	}

	/// <summary>VM path already has Add/Delete glue documents.</summary>
	public void Apply(IGlueableVM item)
	{
		if (item is null || TaskCompletedGate.IsCompleted(item))
			return;
		// Removals run before additions, so a link removed and re-added in one draft ends up
		// linked.
		foreach (var glue in _removes.ToArray())
			TaskGlueEditor.Remove(item, glue);
		foreach (var row in _adds.ToArray())
			TaskGlueEditor.Add(item, row);
		Clear();
	}

	/// <summary>Records and reopened drafts carry Glue without the VM interface.</summary>
	public void Apply(IGlueable item, ILocator locator)
	{
		if (TaskCompletedGate.IsCompleted(item))
			return;
		if (item is IGlueableVM vm)
		{
			Apply(vm);
			return;
		}
		// Plain items edit their Glue collection directly; a staged removal with no matching held
		// glue is skipped.
		var glue = item?.Glue;
		if (glue is not null)
		{
			foreach (var link in _removes.ToArray())
			{
				var held = glue.FirstOrDefault(row => SameGlue(row, link));
				if (held is not null)
					glue.Remove(held);
			}
		}
		// Additions need both an item and a locator; without them they are dropped, because Clear
		// still runs.
		if (locator is not null && item is not null)
			foreach (var row in _adds.ToArray())
				TaskGlueEditor.Publish(item.GlueTo(row, locator, "GeneralGlue"), row, locator);
		Clear();
	}

	/// <summary>
	/// Two glue entries match when they are the same object, share a non-empty Id, or link to the
	/// same id with the same label.
	/// </summary>
	private static bool SameGlue(Glue left, Glue right) =>
		ReferenceEquals(left, right)
		|| (string.IsNullOrEmpty(left.Id) is false
			&& string.Equals(left.Id, right.Id, StringComparison.Ordinal))
		|| (string.Equals(left.LinkToId, right.LinkToId, StringComparison.Ordinal)
			&& string.Equals(left.Label, right.Label, StringComparison.Ordinal));

	private readonly List<SearchWrapper> _adds = new();
	private readonly List<Glue> _removes = new();
}
