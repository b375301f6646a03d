namespace Dorririo.UI.Components;

/// <summary>
/// One zone on the Bins page: every distinct non-empty bucket holds its own zone id, while
/// null/empty/whitespace buckets share the sentinel <see cref="NoneId"/>.
///
/// <para>Bin names are compared case-insensitively (OrdinalIgnoreCase) in <see cref="InZone"/>,
/// <see cref="MatchCase"/>, <see cref="Suggest"/>, <see cref="Zones"/> and <see cref="TryAssign"/>.
/// <see cref="MatchCase"/> maps a newly typed name onto an existing bucket's exact casing so that
/// differently cased spellings do not create duplicate bins.</para>
/// </summary>
public static class TaskBuckets
{
	/// <summary>
	/// A string holding only the NUL character stands for the None zone, so a typed bucket name can
	/// never produce this id after trimming.
	/// </summary>
	public const string NoneId = "\0";
	public const string NoneTitle = "No Bucket";

	/// <summary>The zone/bin id for a task's stored Bucket field (whitespace-only buckets are The None zone).</summary>
	public static string ZoneId(string bucket) => string.IsNullOrWhiteSpace(bucket) ? NoneId : bucket.Trim();

	/// <summary>Case-insensitive dictionary key: trimmed and upper-cased with the invariant culture.</summary>
	public static string ZoneKey(string bucket) => string.IsNullOrWhiteSpace(bucket)
		? NoneId
		: bucket.Trim().ToUpperInvariant();

	/// <summary>Whether a task's bucket belongs in the given zone (both sides trimmed; None zone is null/blank).</summary>
	public static bool InZone(string bucket, string zoneId)
	{
		// The None zone is checked first; otherwise the sentinel would be compared as an ordinary
		// name and blank buckets would never match it.
		if (zoneId == NoneId)
			return string.IsNullOrWhiteSpace(bucket);
		if (string.IsNullOrWhiteSpace(bucket))
			return false;
		return string.Equals(bucket.Trim(), zoneId, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>Case-insensitive match (same OrdinalIgnoreCase fold as <see cref="InZone"/>).
	/// Returns an existing bucket's exact case for the match, else the input unchanged.</summary>
	public static string MatchCase(string trimmed, IEnumerable<string> existing)
	{
		// Null input is passed through unchanged rather than throwing.
		if (trimmed is null || existing is null)
			return trimmed;
		foreach (var bucket in existing)
		{
			if (string.IsNullOrWhiteSpace(bucket))
				continue;
			// Existing entries are trimmed before comparison, so " Paint " matches a typed "paint"
			// and returns "Paint".
			var candidate = bucket.Trim();
			if (string.Equals(candidate, trimmed, StringComparison.OrdinalIgnoreCase))
				return candidate;
		}
		return trimmed;
	}

	/// <summary>
	/// Case-insensitive grouping key for a bucket's zone: <see cref="NoneId"/> for blank buckets,
	/// otherwise a <see cref="CaseKey"/> box so that buckets differing only in case fall in one group.
	/// </summary>
	public static object GroupKey(string bucket) => string.IsNullOrWhiteSpace(bucket)
		? NoneId
		: new CaseKey(bucket.Trim());

	/// <summary>Title of a zone header.</summary>
	public static string Title(string zoneId) => zoneId == NoneId ? NoneTitle : zoneId;

	/// <summary>
	/// Comparer for <see cref="GroupKey"/> values: ordinal-ignore-case on the keys' text.
	/// </summary>
	public static IComparer<object> SortComparer { get; } = Comparer<object>.Create(
		(left, right) => StringComparer.OrdinalIgnoreCase.Compare(left?.ToString(), right?.ToString()));

	/// <summary>
	/// Grouping-key box behind <see cref="GroupKey"/>: Equals/GetHashCode use the same
	/// <c>ToUpperInvariant</c> fold as <see cref="ZoneKey"/>, while <see cref="ToString"/> keeps
	/// the display text.
	/// </summary>
	private sealed class CaseKey : IEquatable<CaseKey>
	{
		private readonly string _display;
		private readonly string _folded;

		public CaseKey(string display)
		{
			_display = display;
			// Folded once at construction so Equals and GetHashCode stay consistent and cheap, and
			// equal keys always hash alike.
			_folded = _display.ToUpperInvariant();
		}

		public override string ToString() => _display;

		public bool Equals(CaseKey other) =>
			other is not null && string.Equals(_folded, other._folded, StringComparison.Ordinal);

		public override bool Equals(object obj) => obj is CaseKey key && Equals(key);

		public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(_folded);
	}

	/// <summary>
	/// <see cref="NoneId"/> first, then the distinct non-empty buckets (case-insensitive), one zone each.
	/// Sorted OrdinalIgnoreCase with an ordinal tiebreak.
	/// </summary>
	public static IReadOnlyList<string> Zones(IEnumerable<string> buckets)
	{
		var list = new List<string>();
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var bucket in buckets)
		{
			if (string.IsNullOrWhiteSpace(bucket))
				continue;
			var name = bucket.Trim();
			if (seen.Add(name))
				list.Add(name);
		}
		// The ordinal tiebreak gives a stable order when names compare equal ignoring case; after
		// the dedupe above this only matters for names like "a" and "A" arriving in separate
		// calls.
		list.Sort((left, right) =>
		{
			var order = StringComparer.OrdinalIgnoreCase.Compare(left, right);
			return order != 0 ? order : StringComparer.Ordinal.Compare(left, right);
		});
		// Inserted after sorting so the None zone always stays first, whatever the sentinel's sort
		// position would be.
		list.Insert(0, NoneId);
		return list;
	}

	/// <summary>
	/// First <paramref name="limit"/> distinct non-empty buckets matching <paramref name="text"/>
	/// (case-insensitive Contains). Sorted OrdinalIgnoreCase as <see cref="Zones"/>, with an
	/// ordinal tiebreak.
	/// </summary>
	public static IReadOnlyList<string> Suggest(IEnumerable<string> buckets, string text, int limit = 25)
	{
		IEnumerable<string> sorted = buckets
			.Where(bucket => !string.IsNullOrWhiteSpace(bucket))
			.Select(bucket => bucket.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
			.ThenBy(name => name, StringComparer.Ordinal);
		if (!string.IsNullOrWhiteSpace(text))
		{
			var term = text.Trim();
			// Filtering after ordering keeps the sort; Take then returns the first matches in
			// order, e.g. limit 25 of 40 hits gives the 25 lowest.
			sorted = sorted.Where(name => name.Contains(term, StringComparison.OrdinalIgnoreCase));
		}
		return sorted.Take(limit).ToList();
	}

	/// <summary>No zone or same zone: no-op; otherwise set bucket (None zone → null) and return true.</summary>
	public static bool TryAssign(string current, string zoneId, out string bucket)
	{
		// The out value starts as the current bucket, so callers get it back unchanged when false
		// is returned.
		bucket = current;
		if (string.IsNullOrEmpty(zoneId) || InZone(current, zoneId))
			return false;
		// Assigning the None zone clears the bucket to null rather than storing the sentinel.
		bucket = zoneId == NoneId ? null : zoneId;
		return true;
	}
}
