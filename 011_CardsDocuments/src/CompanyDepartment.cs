using Calteto.Documents;

namespace Cards.Documents;

/// <summary>
/// A department track used for bid scope of work and staffing (label plus sort position).
/// <see cref="Number"/> sets list and group order — lower numbers first.
/// </summary>
public class CompanyDepartment : SubDocument
{
	/// <summary>
	/// Built-in tracks (name and sort number) when the company has no custom list yet.
	/// </summary>
	public static readonly (string Name, int Number)[] Defaults =
	[
		("SHOP", 1),
		("FIELD", 2),
		("OFFICE", 3)
	];

	/// <summary>
	/// Starts as an empty string, so a new row never has a null Name.
	/// </summary>
	private string _name = "";

	public CompanyDepartment()
	{ }

	/// <summary>
	/// Display name in dropdowns and group headers.
	/// </summary>
	public string Name
	{
		get => _name;
		set => Set(ref _name, value);
	}

	private int _number;

	/// <summary>
	/// Sort number for lists and group order (lower first, then name).
	/// </summary>
	public int Number
	{
		get => _number;
		set => Set(ref _number, value);
	}

	public static void EnsureDefaults(ObservableDocumentCollection<CompanyDepartment>? departments)
	{
		// Defaults seed only an empty collection. A single existing row, even a custom one,
		// suppresses all of them; null is ignored.
		if (departments is null || departments.Count > 0)
			return;

		foreach (var (name, number) in Defaults)
			departments.Add(new CompanyDepartment { Name = name, Number = number });
	}

	/// <summary>
	/// Each call builds new instances, so callers can add them to a collection without sharing
	/// rows.
	/// </summary>
	public static List<CompanyDepartment> CreateDefaults() =>
		[.. Defaults.Select(d => new CompanyDepartment { Name = d.Name, Number = d.Number })];

	/// <summary>
	/// Ties on Number are broken by name, case-insensitively; a null name sorts as "".
	/// </summary>
	public static IReadOnlyList<CompanyDepartment> Sorted(IEnumerable<CompanyDepartment> departments) =>
		[.. departments.OrderBy(d => d.Number).ThenBy(d => d.Name ?? "", StringComparer.OrdinalIgnoreCase)];

	/// <summary>
	/// Sort key for a department by name, from the company catalog or built-in defaults.
	/// Unknown names sort last.
	/// </summary>
	public static int SortNumber(IEnumerable<CompanyDepartment>? departments, string? name)
	{
		if (departments is not null)
		{
			// A non-empty catalog is authoritative. If no row matches, the name sorts last even
			// when a built-in default has it: with a catalog of only "SHOP", "FIELD" gets
			// int.MaxValue, not 2. Only a null or empty catalog falls back to Defaults.
			var anyRow = false;
			foreach (var d in departments)
			{
				anyRow = true;
				if (NamesMatch(d.Name, name))
					return d.Number;
			}

			if (anyRow)
				return int.MaxValue;
		}

		foreach (var (defaultName, defaultNumber) in Defaults)
		{
			if (NamesMatch(defaultName, name))
				return defaultNumber;
		}

		return int.MaxValue;
	}

	/// <summary>
	/// Strips the bid sheet <c> TEMPLATE</c> suffix for folder and department matching.
	/// </summary>
	public static string GroupKey(string? departmentDisplayName)
	{
		// Matching is ordinal and needs the leading space: "FIELD TEMPLATE" gives "FIELD", while
		// "FIELD template" is unchanged. Null gives "".
		const string suffix = " TEMPLATE";
		if (departmentDisplayName is { } display &&
			display.EndsWith(suffix, StringComparison.Ordinal))
			return display[..^suffix.Length];

		return departmentDisplayName ?? string.Empty;
	}

	/// <summary>
	/// Stable-sorts grouped items by department number (title <c> TEMPLATE</c> matches the plain name),
	/// then by department name ordinal, then original order.
	/// </summary>
	public static IReadOnlyList<T> OrderGroups<T>(
		IEnumerable<T> items,
		Func<T, string?> departmentName,
		IEnumerable<CompanyDepartment>? departments) =>
        [.. items
            .Select((item, index) => (item, index))
            .OrderBy(x => SortNumber(departments, GroupKey(departmentName(x.item))))
            .ThenBy(x => departmentName(x.item) ?? string.Empty, StringComparer.Ordinal)
            .ThenBy(x => x.index)
            .Select(x => x.item)];

    /// <summary>
    /// Returns the company catalog name for a stored value (case-insensitive), or the trimmed original.
    /// </summary>
    public static string? CanonicalName(IEnumerable<CompanyDepartment>? departments, string? name)
	{
		// A null or empty name is returned as is. Otherwise the catalog's spelling wins on a
		// case-insensitive match, and with no match the name comes back as given.
		if (string.IsNullOrEmpty(name))
			return name;

		foreach (var d in departments ?? [])
		{
			if (NamesMatch(d.Name, name))
				return d.Name;
		}

		return name;
	}

	/// <summary>
	/// Department rows for a dropdown: sorted catalog rows, plus a synthetic row for a custom <paramref name="currentName"/>.
	/// </summary>
	public static IEnumerable<CompanyDepartment> ForSelection(
		IEnumerable<CompanyDepartment>? departments,
		string? currentName)
	{
		var sorted = Sorted(departments ?? []);
		var canonical = CanonicalName(departments, currentName);

		// No extra row is added for an empty name or one already in the catalog. Otherwise the
		// custom name is appended after all sorted rows, whatever its Number, so a stored value
		// outside the catalog stays selectable.
		if (string.IsNullOrEmpty(canonical) || sorted.Any(d => NamesMatch(d.Name, canonical)))
			return sorted;

		return sorted.Append(new CompanyDepartment { Name = canonical! });
	}

	/// <summary>
	/// Comparison is ordinal and case-insensitive with no trimming, so " FIELD" does not match
	/// "FIELD".
	/// </summary>
	private static bool NamesMatch(string? left, string? right) =>
		string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
}
