using System;
using System.Collections.Generic;
using System.Linq;

namespace DorriRio.Blazor;

/// <summary>
/// Reconciles a BlazorWebView RootComponents collection without recreating or
/// tearing down a component graph that still describes the current shell state.
/// </summary>
/// <remarks>
/// A <c>Remove</c> followed by an <c>Add</c> rebuilds the view. So when exactly
/// one root already matches and is judged the same, it is kept. Anything else
/// (absent, duplicated, or differently configured) is rebuilt.
/// </remarks>
internal static class SingleSelectorRoot
{
	public static void Ensure<T>(
		IList<T> items,
		T created,
		Func<T, bool> isMatch,
		Func<T, bool> isSame)
	{
		ArgumentNullException.ThrowIfNull(items);
		ArgumentNullException.ThrowIfNull(isMatch);
		ArgumentNullException.ThrowIfNull(isSame);

		var matches = items.Where(isMatch).ToList();
		// Exactly one match that is judged the same is kept. Zero or several matches, or one
		// differing match, all lead to a remove-then-add.
		if (matches is [var current] && isSame(current))
			return;

		foreach (var stale in matches)
			items.Remove(stale);

		items.Add(created);
	}

	/// <summary>
	/// True when both sides carry the same keys and equal values.
	/// </summary>
	public static bool SameParameters(
		IDictionary<string, object>? current,
		IReadOnlyDictionary<string, object>? next)
	{
		var length = current?.Count ?? 0;
		var candidate = next?.Count ?? 0;
		// Null and empty count as equal, since both give a count of zero.
		if (length != candidate)
			return false;

		if (length == 0)
			return true;

		// With equal counts, checking every key of next against current is enough to show both
		// hold the same keys.
		foreach (var entry in next!)
		{
			if (!current!.TryGetValue(entry.Key, out var value)
				|| !SameValue(value, entry.Value))
			{
				return false;
			}
		}
		return true;
	}

	private static bool SameValue(object? left, object? right)
	{
		if (ReferenceEquals(left, right))
			return true;

		// Root parameters are references or scalars. Strings compare by value.
		if (left is string || right is string)
			return Equals(left, right);

		// Two distinct reference-type instances are never equal here, even when Equals would say
		// so; view models therefore match only by identity.
		return left is not null && right is not null
			&& left.GetType().IsValueType && Equals(left, right);
	}
}
