
/*
 * Helpers for the glue search box: Enter keys trigger a search, only the first line of a text is
 * kept, and result rows are grouped by document type.
 */
namespace Cards.Documents;

public static class TaskGlueSearch
{
	public static bool ShouldSearch(string key) => key is "Enter" or "NumpadEnter";

	public static string NumberLine(string? text)
	{
		if (string.IsNullOrEmpty(text))
			return string.Empty;
		var cut = text.IndexOf('\n');
		return cut < 0 ? text : text[..cut];
	}

	/// <summary>
	/// Null rows are dropped. Rows in each group sort by descending ordinal SortField, so Rows[0]
	/// holds the group's highest value, and groups are ordered by that value. A group always has a
	/// row, so Rows[0] exists.
	/// </summary>
	public static IReadOnlyList<ResultGroup> Group(IEnumerable<SearchWrapper> rows)
	{
		var list = rows?.Where(row => row is not null).ToList() ?? [];
		return list
			.GroupBy(row => row.DocType ?? string.Empty)
			.Select(group => new ResultGroup(
				group.Key,
				group.OrderByDescending(row => row.SortField ?? string.Empty, StringComparer.Ordinal).ToList()))
			.OrderByDescending(group => group.Rows[0].SortField ?? string.Empty, StringComparer.Ordinal)
			.ToList();
	}

	public sealed class ResultGroup
	{
		public ResultGroup(string header, IReadOnlyList<SearchWrapper> rows)
		{
			Header = header;
			Rows = rows;
		}

		public string Header { get; }
		public IReadOnlyList<SearchWrapper> Rows { get; }
	}
}
