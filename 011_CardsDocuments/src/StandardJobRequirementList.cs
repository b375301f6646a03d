/*
 * Maintains the ordered list of standard job requirements. It detects duplicates by a normalized
 * type-and-description key, copies job requirements into the list, adds blank entries, and removes
 * or moves entries while keeping sortNumber in step with list position. Removals and moves
 * renumber the list to 1..n, while additions take one past the highest sortNumber.
 */
#nullable enable
using System.Text.RegularExpressions;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public readonly record struct AddToStandardResult(bool Added, string Message);

public static class StandardJobRequirementList
	{
	public const string DuplicateSaveMessage =
		"This list has duplicate requirements. Remove the duplicate type and description before saving.";

	public static string DuplicateKey(JobRequirementType type, string description)
		{
		// Trims the description and collapses whitespace runs to one space, so "  Steel   beams "
		// and "steel beams" both give STEEL BEAMS after the uppercase below. A blank description
		// falls back to the type's display text, so it matches an entry whose description is that
		// text.
		var normalized = Regex.Replace((description ?? string.Empty).Trim(), @"\s+", " ");
		if (normalized.Length == 0)
			normalized = type.Display();

		return type + "\n" + normalized.ToUpperInvariant();
		}

	public static bool HasDuplicates(IEnumerable<StandardJobRequirement> items)
		{
		ArgumentNullException.ThrowIfNull(items);

		var keys = new HashSet<string>(StringComparer.Ordinal);
		foreach (var item in items)
			{
			if (!keys.Add(DuplicateKey(item.RequirementType, item.Description)))
				return true;
			}

		return false;
		}

	public static string Label(JobRequirementType type, string description)
		{
		var trimmed = (description ?? string.Empty).Trim();
		return trimmed.Length == 0 ? type.Display() : trimmed;
		}

	public static bool IsDuplicate(IEnumerable<StandardJobRequirement> items, JobRequirementType type, string description)
		{
		var key = DuplicateKey(type, description);
		return items.Any(item => DuplicateKey(item.RequirementType, item.Description) == key);
		}

	public static StandardJobRequirement CopyFrom(jobRequirement source)
		{
		ArgumentNullException.ThrowIfNull(source);

		// The copy keeps type, description, notes, amount and active flag, and turns null text
		// into empty. It clears the date and resets status to Open, then gets its own id.
		var copy = new StandardJobRequirement
			{
			RequirementType = source.RequirementType,
			Description = source.Description ?? string.Empty,
			Notes = source.Notes ?? string.Empty,
			Amount = source.Amount,
			IsActive = source.IsActive,
			Date = null,
			Status = JobRequirementStatus.Open
			};

		copy.SetNewId();
		return copy;
		}

	public static AddToStandardResult TryAdd(IList<StandardJobRequirement> items, jobRequirement source)
		{
		ArgumentNullException.ThrowIfNull(items);
		ArgumentNullException.ThrowIfNull(source);

		var label = Label(source.RequirementType, source.Description);
		if (IsDuplicate(items, source.RequirementType, source.Description))
			return new AddToStandardResult(false, $"\"{label}\" is already a standard requirement.");

		var copy = CopyFrom(source);
		// Numbered one past the current highest sortNumber, so the copy lands at the end of the
		// order.
		copy.sortNumber = NextSort(items);
		items.Add(copy);
		return new AddToStandardResult(true, $"Added \"{label}\" to Standard Job Requirements.");
		}

	public static StandardJobRequirement AddBlank(IList<StandardJobRequirement> items)
		{
		ArgumentNullException.ThrowIfNull(items);

		var item = new StandardJobRequirement
			{
			RequirementType = JobRequirementType.Material,
			Description = string.Empty,
			Notes = string.Empty,
			Status = JobRequirementStatus.Open,
			IsActive = true,
			sortNumber = NextSort(items)
			};

		item.SetNewId();
		items.Add(item);
		return item;
		}

	public static bool Remove(IList<StandardJobRequirement> items, StandardJobRequirement item)
		{
		ArgumentNullException.ThrowIfNull(items);

		if (!items.Remove(item))
			return false;

		Renumber(items);
		return true;
		}

	public static bool Move(IList<StandardJobRequirement> items, StandardJobRequirement item, int delta)
		{
		ArgumentNullException.ThrowIfNull(items);

		var index = items.IndexOf(item);
		// A negative delta moves toward the start: index 2 with delta -1 gives 1. An item not in
		// the list, or a target outside 0..Count-1, leaves the list unchanged.
		var next = index + delta;
		if (index < 0 || next < 0 || next >= items.Count)
			return false;

		items.RemoveAt(index);
		items.Insert(next, item);
		Renumber(items);
		return true;
		}

	public static void Renumber(IList<StandardJobRequirement> items)
		{
		ArgumentNullException.ThrowIfNull(items);

		for (var index = 0; index < items.Count; index++)
			items[index].sortNumber = index + 1;
		}

	private static double NextSort(IEnumerable<StandardJobRequirement> items)
		{
		// An empty list yields 0 + 1 = 1; after Renumber of three items it yields 4.
		return items.Select(item => item.sortNumber).DefaultIfEmpty(0).Max() + 1;
		}
	}
