/*
 * Maps a bid scope item's three scope fields and three exclusion fields onto a section value and
 * an exclusions flag. Callers can then read, write, label and enable a section without naming
 * properties. Read and Write pick the same property for the same inputs. The remaining helpers
 * filter snippets, decide quick-scope visibility and count a selected search text.
 */
using Calteto.Repository;

namespace Cards.Documents
{
	public readonly record struct ScopeMarkdownSearch(string Text, int Count, bool ForExclusions);

	public static class BidScopeMarkdown
	{
		/// <summary>
		/// Main is always enabled, while Header and Footer are enabled only when auto-combine is
		/// on.
		/// </summary>
		public static bool IsSectionEnabled(bool autoCombine, BidScopeSection section)
		{
			return section == BidScopeSection.Main || autoCombine;
		}

		/// <summary>
		/// Only Main under auto-combine is read-only. With auto-combine, Header and Footer are
		/// editable and Main is not; without it, Main alone is enabled and editable.
		/// </summary>
		public static bool IsSectionReadOnly(bool autoCombine, BidScopeSection section)
		{
			return section == BidScopeSection.Main && autoCombine;
		}

		public static string SectionTitle(bool exclusions, BidScopeSection section)
		{
			if (exclusions)
			{
				return section switch
				{
					BidScopeSection.Main => "Main Exclusions",
					BidScopeSection.Header => "Header",
					_ => "Footer"
				};
			}
			return section switch
			{
				BidScopeSection.Main => "Main Scope",
				BidScopeSection.Header => "Header",
				BidScopeSection.Footer => "Footer",
				_ => "Footer"
			};
		}

		public static string SectionHeader(bool exclusions, BidScopeSection section)
		{
			if (exclusions)
			{
				return section switch
				{
					BidScopeSection.Main => "Exclusions",
					BidScopeSection.Header => "Before Exclusions",
					_ => "After Exclusions"
				};
			}
			return section switch
			{
				BidScopeSection.Main => "Scope",
				BidScopeSection.Header => "Before Scope",
				BidScopeSection.Footer => "After Scope",
				_ => "After Exclusions"
			};
		}

		public static string Read(IJobScope item, bool exclusions, BidScopeSection section)
		{
			if (exclusions)
			{
				return section switch
				{
					BidScopeSection.Main => item.Exclusions,
					BidScopeSection.Header => item.PreExclusions,
					_ => item.PostExclusions
				};
			}
			return section switch
			{
				BidScopeSection.Main => item.Scope,
				BidScopeSection.Header => item.PreScope,
				BidScopeSection.Footer => item.PostScope,
				_ => item.PostExclusions
			};
		}

		public static void Write(IJobScope item, bool exclusions, BidScopeSection section, string value)
		{
			// A null value is stored as an empty string.
			value ??= string.Empty;

			if (exclusions)
			{
				switch (section)
				{
					case BidScopeSection.Main:
						item.Exclusions = value;
						break;
					case BidScopeSection.Header:
						item.PreExclusions = value;
						break;
					default:
						item.PostExclusions = value;
						break;
				}
				return;
			}

			switch (section)
			{
				case BidScopeSection.Main:
					item.Scope = value;
					break;
				case BidScopeSection.Header:
					item.PreScope = value;
					break;
				case BidScopeSection.Footer:
					item.PostScope = value;
					break;
				default:
					item.PostExclusions = value;
					break;
			}
		}

		/// <summary>
		/// A snippet marked for both always matches. A scope-only snippet matches unless the caller
		/// asks only for exclusions, so forScope false with forExclusions true gives false;
		/// exclusions-only mirrors this. A snippet marked for neither matches only when the two
		/// flags are equal.
		/// </summary>
		public static bool MatchesSnippet(scopeSnippet snippet, bool forScope, bool forExclusions)
		{
			return (snippet.ForScope, snippet.ForExclusions) switch
			{
				(true, true) => true,
				(true, false) => forScope || !forExclusions,
				(false, true) => forExclusions || !forScope,
				_ => forScope == forExclusions
			};
		}

		public static bool ShowQuickScope(object? currentItem)
		{
			return currentItem is IBaseGroupVM bgvm && bidGroupEX.IsInAutoScope(bgvm);
		}

		/// <summary>
		/// This returns false for empty markdown or for an empty, reversed, out-of-range or
		/// whitespace-only selection. Otherwise it counts the selected text only within the
		/// markdown up to the selection end, so text after the selection is not counted, and it
		/// returns whether that count is positive.
		/// </summary>
		public static bool TryGetSearch(string markdown, int selectionStart, int selectionEnd, out string selected, out int count)
		{
			selected = string.Empty;
			count = 0;
			if (string.IsNullOrEmpty(markdown) || selectionEnd <= selectionStart)
			{
				return false;
			}

			if (selectionStart < 0 || selectionEnd > markdown.Length)
			{
				return false;
			}

			selected = markdown.Substring(selectionStart, selectionEnd - selectionStart);
			if (string.IsNullOrWhiteSpace(selected))
			{
				return false;
			}

			count = RepositoryExtension.GetCount(markdown[..selectionEnd], selected);
			return count > 0;
		}
	}
}
