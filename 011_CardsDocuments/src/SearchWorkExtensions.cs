/*
 * Extension that hands the given words to NotNull and copies the result into an array.
 */
using Calteto.Tools;

namespace Cards.Documents;

public static class SearchWorkExtensions {
	public static string[] GetSearchWords(this ISearchWords w, params string[] words)
		=> GetSearchWords(words);

	private static string[] GetSearchWords(string[] words)
		=> words.NotNull().ToArray();

}
