/*
 * Merges a task's due date, has-time flag and time stamp as one three-way group. Each side is read
 * into a due value and a has-time flag, and a due value is picked by comparing mine and theirs
 * with the base. The three keys are then written back together, and a null result means no merged
 * values were produced.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Cards.Documents;

public sealed class TaskDueMerge : IThreeWayMergeGroup
{
	private const string DueKey = nameof(TaskItem.DateDue);
	private const string FlagKey = nameof(TaskItem.DueTimeSet);
	private const string StampKey = nameof(TaskItem.DueTimeSetFor);
	private readonly TimeZoneInfo? _viewer;
	public IReadOnlyList<string> Keys { get; } = [DueKey, FlagKey, StampKey];

	public TaskDueMerge() { }
	/// <summary>
	/// Lets a caller fix the viewer zone; the public constructor leaves it null, so Viewer falls
	/// back to TaskDueClock.Viewer.
	/// </summary>
	internal TaskDueMerge(TimeZoneInfo? viewer) => _viewer = viewer;

	private TimeZoneInfo Viewer => _viewer ?? TaskDueClock.Viewer;

	public JsonObject? Merge(JsonObject baseValues, JsonObject mine, JsonObject theirs)
	{
		var original = Read(baseValues);
		var local = Read(mine);
		var after = Read(theirs);
		var clearedMine = ClearedTime(original, local);
		var clearedTheirs = ClearedTime(original, after);
		// True when mine still equals the base instant or only dropped the time on the same viewer
		// day; theirsDirty applies the same test to theirs.
		var mineDirty = clearedMine || SameDue(local.Due, original.Due);
		var theirsDirty = clearedTheirs || SameDue(after.Due, original.Due);
		DateTime? chosen;
		// If mine is unchanged, take theirs, unless mine cleared the time and theirs is unchanged
		// or cleared too. If mine changed, keep it when theirs is unchanged or equal to it; when
		// both moved apart, null is returned. Example: base 14:00, mine 14:00, theirs 16:00 gives
		// 16:00.
		if (mineDirty)
			chosen = clearedMine && theirsDirty ? local.Due : after.Due;
		else if (theirsDirty || SameDue(after.Due, local.Due))
			chosen = local.Due;
		else
			return null;

		// A cleared due date also clears the flag and stamp.
		if (chosen is null)
		{
			return new()
			{
				[DueKey] = null,
				[FlagKey] = null,
				[StampKey] = null,
			};
		}

		// The flag follows mine when mine toggled it or moved the viewer clock time away from the
		// base; otherwise it follows theirs.
		var flag = local.HasTime != original.HasTime || ClockChanged(original, local)
			? local.HasTime
			: after.HasTime;
		if (flag is false && chosen.Value.Kind != DateTimeKind.Unspecified)
			chosen = TaskDueClock.ToViewer(chosen.Value, true, Viewer);

		// Due and stamp hold the same value; due gets a clone because a JsonNode can belong to
		// only one parent object.
		var node = JsonSerializer.SerializeToNode(chosen, DocumentEditBase.Options);

		return new JsonObject
		{
			[DueKey] = node?.DeepClone(),
			[FlagKey] = flag,
			[StampKey] = node,
		};
	}

	/// <summary>
	/// Compares UTC instants, so one moment stored with different kinds counts as equal; two nulls
	/// are equal, one null is not.
	/// </summary>
	private static bool SameDue(DateTime? a, DateTime? b) =>
		a is null && b is null
			|| (a is not null && b is not null
				&& TaskDueClock.ToUtcInstant(a.Value) == TaskDueClock.ToUtcInstant(b.Value));

	/// <summary>
	/// True when the time was set before, and afterwards it is unset with an Unspecified-kind due
	/// on the date the viewer saw before.
	/// </summary>
	private bool ClearedTime(
		(DateTime? Due, bool HasTime) before,
		(DateTime? Due, bool HasTime) after) =>
		before.HasTime && before.Due is { } then
		&& after.HasTime is false && after.Due is { Kind: DateTimeKind.Unspecified } now
		&& now.Date == TaskDueClock.ToViewer(then, true, Viewer).Date;

	private bool ClockChanged(
		(DateTime? Due, bool HasTime) before,
		(DateTime? Due, bool HasTime) after) =>
		before.Due is { } origin && after.Due is { } theirs
		&& TaskDueClock.ToViewer(origin, before.HasTime, Viewer).TimeOfDay
			!= TaskDueClock.ToViewer(theirs, after.HasTime, Viewer).TimeOfDay;

	private static (DateTime? Due, bool HasTime) Read(JsonObject values)
	{
		var due = Value<DateTime?>(values, DueKey);
		var set = Value<bool?>(values, FlagKey);
		var stamp = Value<DateTime?>(values, StampKey);
		return (due, TaskDue.Resolve(set, stamp, due));
	}

	/// <summary>
	/// A missing key or a JSON null yields default, which is null for the nullable types read here.
	/// </summary>
	private static T? Value<T>(JsonObject values, string key) =>
		values.TryGetPropertyValue(key, out var node) && node is not null
			? node.Deserialize<T>(DocumentEditBase.Options)
			: default;
}
