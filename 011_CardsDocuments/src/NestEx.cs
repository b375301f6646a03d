/*
 * Builds a plain-text report of a nest's results and turns that kind of text into Markdown.
 * Summarize groups the stock used by key and grade, then by length and purchase flag, and writes
 * one quantity line per length. It then lists unnested parts grouped by msizeId and grade, then by
 * length and mark, and stores the whole report in nest.SummaryText. ToSummaryMarkdown accepts any
 * such text: lines containing " @ " become bullets, other lines become bold headings, and
 * EscapeSummary backslash-escapes markup characters in both.
 */
using System.Text;
using Calteto.Repository;
using static Calteto.Tools.ExtensionFunctions;
namespace Cards.Documents
{
    public static class NestEX
    {
        public static void Summarize(this Nest nest, bool showPurchase=false)
        {
            if (nest == null || nest.Results == null)
                return;

            StringBuilder sb = new StringBuilder();

            // Result groups are ordered by key; each heading is taken from the group's first item,
            // so every item in the group shares that item's type, size and grade text.
            var sizekeyGroup = nest.Results.GroupBy(t => new { id = t.key, t.grade }).Select(p => p).OrderBy(v => v.Key.id);

            foreach (var item in sizekeyGroup.ToList())
            {
                var itm = item.FirstOrDefault(); 
                if (itm != null)
                {
                    String title = $"{itm.type} {itm.size} {itm.grade}";
                    sb.AppendLine(title);
                }

                // False sorts before true, so non-purchased lengths print first, and the longest
                // lengths come first within each flag.
                foreach (var lengths in item.GroupBy(t => new { t.length, buy=t.Purchase }).OrderBy(s => s.Key.buy).ThenByDescending(s => s.Key.length))
                {
                    // Quantities with the same length and flag are summed, so items of quan 2 and
                    // 3 at one length print as a single "5 @ ..." line.
                    int qsum = lengths.Sum(g => g.quan);
                    sb.Append($"    {qsum} @ {Calteto.Tools.Length.New(lengths.Key.length)}");
                    // When showPurchase is false, purchased and non-purchased lines of the same
                    // length still print separately, just without the marker.
                    if (lengths.Key.buy && showPurchase)
                        sb.Append(" (Purchase)");
                    sb.AppendLine();
                }
            }

            if (nest.UnNestedParts.Count > 0)
            {
                // Unnested parts group on msizeId rather than key, and the groups keep their
                // encounter order.
                var unNestG = nest.UnNestedParts.GroupBy(t => new { id = t.msizeId, t.grade }).Select(g => g);
                sb.AppendLine("Un-Nested Parts:");
                foreach (var item in unNestG)
                {
                    var itm = item.FirstOrDefault();
                    if(itm != null)
                    {
                        String title = $"    {itm.type} {itm.size} {itm.grade}";
                        sb.AppendLine(title);
                    }
                    
                    foreach (var parts in item.GroupBy(p => new {p.length,p.mark}))
                    {
                        int qsum = parts.Sum(g => g.quan);
                        sb.Append($"        {qsum} @ {Calteto.Tools.Length.New(parts.Key.length)}");
                        if (parts.Key.mark.NotEmpty())
                            sb.Append($" - {parts.Key.mark}");
                        sb.AppendLine();
                    }
                }
            }

            nest.SummaryText = sb.ToString();

        }

        public static string ToSummaryMarkdown(string? summary)
        {
            if (string.IsNullOrWhiteSpace(summary))
                return string.Empty;

            // Turns CRLF and lone CR into LF so the split on '\n' sees every line.
            var normalized = summary.Replace("\r\n", "\n").Replace('\r', '\n');
            var lines = normalized.Split('\n');
            var sb = new StringBuilder();
            bool inList = false;

            foreach (var rawLine in lines)
            {
                // Blank input lines are dropped, so every blank line in the output is added by
                // this method.
                if (string.IsNullOrWhiteSpace(rawLine))
                    continue;

                // Trimming removes Summarize's indentation, so nested part lines become flat
                // bullets.
                var line = rawLine.Trim();
                if (line.Contains(" @ ", StringComparison.Ordinal))
                {
                    if (!inList)
                    {
                        // Ensures a blank line before a run of bullets so the list begins a
                        // separate Markdown block.
                        if (sb.Length > 0 && !EndsWithBlankLine(sb))
                            sb.AppendLine();
                        inList = true;
                    }

                    sb.Append("- ").Append(EscapeSummary(line)).AppendLine();
                    continue;
                }

                if (inList)
                {
                    sb.AppendLine();
                    inList = false;
                }

                // Given "Beam 10 G" then "5 @ L", the output is "**Beam 10 G**", a blank line,
                // then "- 5 @ L".
                sb.Append("**").Append(EscapeSummary(line)).AppendLine("**");
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// True only when the last two characters are both '\n'.
        /// </summary>
        private static bool EndsWithBlankLine(StringBuilder sb)
        {
            return sb.Length >= 2 && sb[sb.Length - 1] == '\n' && sb[sb.Length - 2] == '\n';
        }

        /// <summary>
        /// Puts a backslash before each listed character, so a mark such as "A_1" renders as "A\_1"
        /// instead of starting emphasis.
        /// </summary>
        private static string EscapeSummary(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '&':
                    case '*':
                    case '<':
                    case '>':
                    case '[':
                    case '\\':
                    case ']':
                    case '_':
                    case '`':
                    case '~':
                        sb.Append('\\');
                        sb.Append(ch);
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
