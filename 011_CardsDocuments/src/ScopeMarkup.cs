/*
 * Converts scope and exclusion snippets between stored Markdown and legacy RTF or HTML. Detect
 * recognises RTF and HTML by their opening signature, or by a known tag in text that shows no
 * Markdown syntax. ToMarkdown, Store and JoinMarkdown send RTF through a group-aware control-word
 * reader and HTML through a tag scanner; both write emphasis through MarkWriter, after which
 * layout padding is trimmed and, for HTML, the blank rows counted by HtmlEdgeLines are put back.
 * ToHtml and Present go the other way through MarkdownToHtml, which builds margin-free paragraphs,
 * lists and headings and encodes inline text. An async-local depth counter, raised by
 * BeginReportHtml and cleared while NormalizeStoredScope runs, decides whether Present returns
 * HTML or the stored Markdown unchanged.
 */
using System.Globalization;
using System.Text;

namespace Cards.Documents;

/// <summary>
/// Scope/exclusions content snippets are stored as Markdown in lease.yaml.
/// Legacy documents may still hold RTF or HTML; those are converted to Markdown on read.
/// </summary>
public static class ScopeMarkup
{
    /// <summary>
    /// Underline has no native Markdown syntax, so this literal tag pair serves as MarkWriter's
    /// underline mark and is the only tag Inline turns back into HTML; IsHtmlMarker excludes it so
    /// stored underlines are not re-detected as HTML.
    /// </summary>
    private const string UnderlineOpen = "<u>";
    private const string UnderlineClose = "</u>";

    /// <summary>
    /// Longest named entity worth scanning: "&CounterClockwiseContourIntegral;" is 33
    /// characters, but every entity a word processor emits (&nbsp; &amp; &mdash; &#160;)
    /// is short, and an unbounded scan for the ';' would mean a stray ampersand in a
    /// multi-megabyte rendering swallows the rest of the document.
    /// </summary>
    private const int MaxEntityLength = 12;

    /// <summary>
    /// Every paragraph MarkdownToHtml writes uses this zero-margin opener, so vertical spacing
    /// comes only from the explicit &lt;br&gt; tags and empty paragraphs the converter emits.
    /// </summary>
    private const string ParagraphOpen = "<p style=\"margin:0\">";
    /// <summary>
    /// One blank layout row, emitted once for each leading or trailing newline that
    /// MarkdownEdgeLines counts around the body.
    /// </summary>
    private const string EmptyParagraph = "<p style=\"margin:0\">&nbsp;</p>";

    /// <summary>
    /// Report/preview generators run wherever the document is being produced. They may render
    /// lease content and re-wrap it as report/preview HTML, but stored content owns the
    /// conversion back to Markdown. This scope makes accidental report conversion explicit.
    /// </summary>
    private static readonly AsyncLocal<int> ReportHtmlDepth = new();

    /// <summary>
    /// True while at least one report-HTML scope is open on the current async flow; Present reads
    /// it to choose between HTML and the stored Markdown.
    /// </summary>
    public static bool RenderingReportHtml => ReportHtmlDepth.Value > 0;

    /// <summary>
    /// Raises the depth and returns a scope whose Dispose lowers it exactly once, so nested scopes
    /// stack and a using block restores the outer state even when its body throws. Because the
    /// counter is AsyncLocal, a depth raised inside an awaited async method is no longer seen by
    /// its caller after that method returns.
    /// </summary>
    public static IDisposable BeginReportHtml()
    {
        EnterReportHtml();
        return new ReportHtmlScope();
    }

    /// <summary>
    /// Manual form of BeginReportHtml; each call needs one matching LeaveReportHtml on the same
    /// async flow, or later Present calls keep returning HTML.
    /// </summary>
    public static void EnterReportHtml() => ReportHtmlDepth.Value++;

    /// <summary>
    /// Lowers the depth but clamps at zero, so an unmatched Leave cannot push the counter negative
    /// and make a later single Enter leave RenderingReportHtml false.
    /// </summary>
    public static void LeaveReportHtml()
    {
        var value = ReportHtmlDepth.Value - 1;
        ReportHtmlDepth.Value = value < 0 ? 0 : value;
    }

    /// <summary>
    /// Detects legacy authored markup. Only genuine document signatures count: RTF must carry
    /// its magic, and HTML must either open a document or use at least one known tag beside
    /// other markup. A plain "difference < 1" inside a sentence is not HTML.
    /// </summary>
    public static ScopeMarkupKind Detect(string? text)
    {
        // Null and empty count as Markdown, so callers never try to convert them; leading
        // whitespace is ignored for the signature checks.
        if (string.IsNullOrEmpty(text))
            return ScopeMarkupKind.Markdown;
        var trimmed = text.TrimStart();
        if (IsRtf(trimmed)) return ScopeMarkupKind.Rtf;
        // RTF has already been ruled out here. For "difference < 1" the '<' is followed by a
        // space, so TryReadTagName finds no name and the text stays Markdown.
        if (IsHtml(trimmed)) return ScopeMarkupKind.Html;
        return ScopeMarkupKind.Markdown;
    }

    /// <summary>
    /// Converts any supported representation to storable Markdown. Converted RTF/HTML output
    /// has trailing whitespace trimmed from every line and its blank edges removed, so
    /// page-layout geometry (carriage returns, <c>&nbsp;</c> runs) does not become padding;
    /// HTML then gets its authored edge margin back.
    /// Stored Markdown is returned untouched, because a Markdown line that is legitimately
    /// blank or space-padded is content the author meant.
    /// </summary>
    public static string? ToMarkdown(string? value)
    {
        // Null and empty pass straight through, so a missing slot stays distinct from an empty
        // one.
        if (string.IsNullOrEmpty(value))
            return value;
        // Both the HTML body and its edge rows are computed from the original value: the body is
        // stripped of all padding first, and HtmlEdgeLines then adds back only the blank rows the
        // source placed outside its first and last text. Example: "<p>&nbsp;</p><p>Hi</p>"
        // converts to "\nHi".
        return Detect(value) switch
        {
            ScopeMarkupKind.Rtf => CleanConverted(RtfToMarkdown(value)),
            ScopeMarkupKind.Html => WithEdgeLines(CleanConverted(HtmlToMarkdown(value)),
                HtmlEdgeLines(value)),
            _ => value
        };
    }

    /// <summary>Renders any supported representation as HTML; HTML is returned as it is.</summary>
    public static string? ToHtml(string? value)
    {
        // HTML is returned without re-encoding or cleanup; RTF is first reduced to Markdown, so
        // legacy RTF and stored Markdown render through the same MarkdownToHtml path.
        if (string.IsNullOrEmpty(value))
            return value;
        return Detect(value) switch
        {
            ScopeMarkupKind.Rtf => MarkdownToHtml(RtfToMarkdown(value)),
            ScopeMarkupKind.Html => value,
            _ => MarkdownToHtml(value)
        };
    }

    /// <summary>
    /// Trims trailing whitespace from every line of converted output and drops the blank
    /// lines at its start and end.
    /// </summary>
    private static string CleanConverted(string converted)
    {
        // Whitespace-only output collapses to an empty string, which WithEdgeLines then returns
        // without any edge rows.
        if (string.IsNullOrWhiteSpace(converted))
            return "";
        // Newlines are normalized before splitting, so "\r\n" and lone "\r" from RTF or HTML
        // sources leave no stray carriage returns in stored text.
        var lines = NormalizeNewlines(converted).Split('\n');
        var sb = new StringBuilder();
        foreach (var rawLine in lines)
        {
            var line = rawLine.TrimEnd();
            // A blank line is kept only after content has started, so leading blank lines vanish
            // while inner runs survive one for one: "a\n \n\nb" becomes "a\n\n\nb".
            if (line.Length == 0)
            {
                if (sb.Length > 0)
                    sb.Append('\n');
            }
            else
            {
                sb.Append(line);
                sb.Append('\n');
            }
        }
        // The final Trim removes the trailing newlines, and it also removes any indentation at the
        // start of the first line, because the per-line pass trimmed only line ends.
        return sb.ToString().Trim();
    }

    /// <summary>
    /// CRLF is replaced before lone CR, so "\r\n" becomes one newline rather than two.
    /// </summary>
    private static string NormalizeNewlines(string text) =>
        text.Replace("\r\n", "\n").Replace('\r', '\n');

    /// <summary>Line breaks in the blank space before and after a Markdown body.</summary>
    private static (int Leading, int Trailing) MarkdownEdgeLines(string markdown)
    {
        // Only newline characters inside the edge whitespace runs are counted, so spaces and tabs
        // add no rows: "\n\n  Text \n" gives (2, 1).
        var leading = 0;
        var index = 0;
        for (; index < markdown.Length && char.IsWhiteSpace(markdown[index]); index++)
        {
            if (markdown[index] == '\n')
                leading++;
        }
        // All-whitespace input has no body to frame, so it reports no edges instead of counting
        // the same newlines on both sides.
        if (index == markdown.Length)
            return (0, 0);

        var trailing = 0;
        for (var k = markdown.Length - 1; k >= 0 && char.IsWhiteSpace(markdown[k]); k--)
        {
            if (markdown[k] == '\n')
                trailing++;
        }
        return (leading, trailing);
    }

    /// <summary>
    /// Leading/trailing empty layout rows the source carried beyond the body's own
    /// paragraph break, so the lease keeps its authored margin. Inner empty lines are never
    /// counted here: they are real content and belong in the body.
    /// </summary>
    private static (int Leading, int Trailing) HtmlEdgeLines(string html)
    {
        // A segment is the run between two block tags. For each segment the scan tracks whether
        // visible text appeared, whether only whitespace entities such as &nbsp; appeared, how
        // many <br> tags it held, and how many of those came before its first text and after its
        // last text.
        var leading = 0;
        var trailing = 0;
        var seenText = false;
        var skipped = 0;
        var segmentText = false;
        var segmentFiller = false;
        var segmentBreaks = 0;
        var breaksBeforeText = 0;
        var breaksAfterText = 0;

        var i = 0;
        while (i < html.Length)
        {
            // Comments are skipped whole, and an unterminated comment swallows the rest of the
            // input, as it does in HtmlToMarkdown, so both passes agree on what is visible.
            if (html[i] == '<' && i + 3 < html.Length && html[i + 1] == '!' && html[i + 2] == '-' && html[i + 3] == '-')
            {
                var close = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                i = close < 0 ? html.Length : close + 3;
                continue;
            }
            if (html[i] == '<' && LooksLikeTag(html, i))
            {
                var closing = i + 1 < html.Length && html[i + 1] == '/';
                TryReadTagName(html, i, out var name);
                var end = SkipTag(html, i);
                var lower = name.ToLowerInvariant();
                // Elements whose content is never shown raise a nesting count, and nothing inside
                // them counts as text or as a break; unmatched closers cannot drive the count
                // below zero.
                if (lower is "head" or "style" or "script" or "title")
                {
                    if (!closing)
                        skipped++;
                    else if (skipped > 0)
                        skipped--;
                    i = end;
                    continue;
                }
                if (skipped == 0)
                {
                    // Only an opening <br> adds a row. A break before the segment's first text
                    // belongs to the leading side; a break after text stays provisional until more
                    // text resets it in MarkText.
                    if (lower == "br" && !closing)
                    {
                        segmentBreaks++;
                        if (segmentText)
                            breaksAfterText++;
                        else
                            breaksBeforeText++;
                    }
                    else if (IsBlockTag(lower))
                        EndSegment();
                }
                i = end;
                continue;
            }

            // Text runs up to the next '<', which is then examined again; a '<' that does not look
            // like a tag is scanned as part of the text.
            var tagAt = html.IndexOf('<', i + 1);
            if (tagAt < 0) tagAt = html.Length;
            if (skipped == 0)
                ScanText(html, i, tagAt);
            i = tagAt;
        }
        // Closes the last segment, because content after the final block tag, or a fragment with
        // no block tags at all, never reaches a closing boundary.
        EndSegment();
        // Without any visible text there is no body for the rows to frame.
        if (!seenText)
            return (0, 0);

        void ScanText(string text, int start, int end)
        {
            for (var k = start; k < end; k++)
            {
                var c = text[k];
                if (c == '&')
                {
                    // Entities are decoded the same way AppendHtmlText decodes them, so a
                    // character counts as text here exactly when the conversion writes it as
                    // visible output.
                    var entityEnd = EntityEnd(text, k, end);
                    if (entityEnd > k &&
                        TryDecodeEntity(text.Substring(k, entityEnd - k + 1), out var decoded))
                    {
                        k = entityEnd;
                        if (string.IsNullOrWhiteSpace(decoded))
                            segmentFiller = true; // &nbsp; and other layout filler, not content
                        else
                            MarkText();
                        continue;
                    }
                }
                if (!char.IsWhiteSpace(c))
                    MarkText();
            }
        }

        // Any text discards the breaks seen after earlier text in the segment, so only breaks that
        // follow the segment's last text can become trailing margin.
        void MarkText()
        {
            segmentText = true;
            breaksAfterText = 0;
        }

        // Example: "<p>&nbsp;</p><p>Hi</p><p>&nbsp;</p><p>&nbsp;</p>" gives one leading row and
        // two trailing rows. Blank segments closed before any text add to leading, and those
        // closed after text add to trailing.
        void EndSegment()
        {
            if (segmentText)
            {
                if (!seenText)
                    leading += breaksBeforeText;
                // Leading breaks inside a text segment count only for the first such segment.
                // Trailing is reassigned, not added to, on every text segment, so blank rows
                // counted between two texts are discarded once later text appears and only rows
                // after the last text remain.
                seenText = true;
                // The paragraph break the first layout row becomes is not counted;
                // every additional row is deliberate authored margin on that side.
                trailing = Math.Max(0, breaksAfterText - 1);
            }
            else if (segmentFiller || segmentBreaks > 0)
            {
                // A blank segment holding filler but no <br>, such as a paragraph with only
                // &nbsp;, still counts as one row; a segment with breaks counts one row per break.
                var rows = Math.Max(1, segmentBreaks);
                if (seenText)
                    trailing += rows;
                else
                    leading += rows;
            }

            // Every boundary resets the per-segment state, whether or not the segment produced a
            // row.
            segmentText = false;
            segmentFiller = false;
            segmentBreaks = 0;
            breaksBeforeText = 0;
            breaksAfterText = 0;
        }
        return (leading, trailing);
    }

    /// <summary>Puts the preserved blank layout rows back around a Markdown body.</summary>
    private static string WithEdgeLines(string body, (int Leading, int Trailing) edges)
    {
        // An empty body takes no edges, so a snippet that was only layout filler is stored as
        // empty rather than as bare newlines.
        if (body.Length == 0)
            return body;
        // Each edge row becomes one newline, which MarkdownEdgeLines later counts back as one
        // EmptyParagraph when the text is rendered.
        return new string('\n', edges.Leading) + body + new string('\n', edges.Trailing);
    }

    /// <summary>
    /// Only these tags end a segment in HtmlEdgeLines. Inline tags, table cells and &lt;br&gt; do
    /// not, so all cells of one table row form a single segment.
    /// </summary>
    private static bool IsBlockTag(string name) => name is
        "p" or "div" or "pre" or "blockquote" or "tr" or "li" or "ul" or "ol" or
        "h1" or "h2" or "h3" or "h4" or "h5" or "h6" or "body" or "html" or "table";

    /// <summary>
    /// The second form matches RTF whose backslashes were escaped a second time; RtfToMarkdown
    /// unescapes it before parsing.
    /// </summary>
    static bool IsRtf(string text) =>
        text.StartsWith(@"{\rtf", StringComparison.OrdinalIgnoreCase) ||
        text.StartsWith(@"{\\rtf", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A leading document tag or known tag decides the result outright. Otherwise Markdown syntax
    /// anywhere rules out HTML, and only then does a known tag elsewhere mark it: "Use
    /// &lt;b&gt;x&lt;/b&gt;" is HTML, while "- item &lt;b&gt;x&lt;/b&gt;" stays Markdown.
    /// </summary>
    static bool IsHtml(string text)
    {
        if (StartsWithHtmlDocument(text) || StartsWithKnownTag(text))
            return true;
        if (HasMarkdownSyntax(text))
            return false;
        return ContainsKnownTag(text);
    }

    /// <summary>
    /// These are plain case-insensitive prefix checks on text that Detect has already trimmed;
    /// unlike TryReadTagName, they need no delimiter after the name.
    /// </summary>
    static bool StartsWithHtmlDocument(string text) =>
        text.StartsWith("<!doctype", StringComparison.OrdinalIgnoreCase) ||
        text.StartsWith("<html", StringComparison.OrdinalIgnoreCase) ||
        text.StartsWith("<head", StringComparison.OrdinalIgnoreCase) ||
        text.StartsWith("<body", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether a tag of this name marks a body as HTML. <c>&lt;u&gt;</c> deliberately does not
    /// count: it is Markdown's own underline wrapper (produced whenever underlined text is
    /// stored), and treating it as a document signature would re-detect every stored
    /// underline body as HTML on the next read instead of leaving it alone.
    /// </summary>
    static bool IsHtmlMarker(string name) =>
        KnownTags.Contains(name) &&
        !name.Equals("u", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only position zero is examined, which is the first non-whitespace character because Detect
    /// trimmed the text.
    /// </summary>
    static bool StartsWithKnownTag(string text) =>
        TryReadTagName(text, 0, out var name) && IsHtmlMarker(name);

    /// <summary>
    /// Scans every '&lt;' and stops at the first known tag, reading a tag name at each candidate
    /// position.
    /// </summary>
    static bool ContainsKnownTag(string text)
    {
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '<' && TryReadTagName(text, i, out var name) && IsHtmlMarker(name))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts '&lt;', an optional '/', then letters that end at whitespace, '/' or '&gt;'. It
    /// fails on declarations and comments, on a '&lt;' not followed by a letter, on a name that
    /// contains a non-letter, and on a name that runs to the end of the text. Callers that ignore
    /// the result get an empty name.
    /// </summary>
    static bool TryReadTagName(string text, int index, out string name)
    {
        name = "";
        if (index < 0 || index >= text.Length || text[index] != '<') return false;
        var i = index + 1;
        if (i < text.Length && text[i] == '/') i++;        // closing tag
        if (i < text.Length && text[i] == '!') return false; // declaration or comment
        var start = i;
        while (i < text.Length && char.IsLetter(text[i])) i++;
        if (i == start || i >= text.Length) return false;
        if (text[i] is not (' ' or '\t' or '\r' or '\n' or '/' or '>')) return false;
        name = text[start..i];
        return true;
    }

    /// <summary>
    /// Markdown outline/list syntax that content well tends to produce ("# " headings,
    /// "- " bullets, "1. " lists). An HTML tag name that appears inside this content is a
    /// sentence or type reference ("&lt;style type='text'&gt;"), not a document signature —
    /// converting anyway would join the following lines with the tag's leftover brackets.
    /// </summary>
    static bool HasMarkdownSyntax(string text)
    {
        // Any of these pairs anywhere counts as Markdown, even in the middle of a word as in
        // "a__b".
        if (text.Contains("**", StringComparison.Ordinal) ||
            text.Contains("__", StringComparison.Ordinal) ||
            text.Contains("](", StringComparison.Ordinal) ||
            text.Contains("```", StringComparison.Ordinal))
            return true;

        // Walks the text line by line, treating i == text.Length as a final virtual newline so the
        // last line is checked too.
        var lineStart = 0;
        for (var i = 0; i <= text.Length; i++)
        {
            if (i != text.Length && text[i] != '\n')
                continue;

            var start = lineStart;
            var end = i;
            // Leading spaces, tabs and carriage returns are skipped, so indented markers still
            // count, and a trailing CR from CRLF input is ignored.
            while (start < end && text[start] is '\t' or '\r' or ' ')
                start++;
            while (end > start && text[end - 1] == '\r')
                end--;
            // A line shorter than two characters cannot hold a marker followed by its space.
            if (end - start >= 2)
            {
                if (text[start] == '#')
                {
                    // ATX headings are "#"..."######", a space, then heading text.
                    var level = 1;
                    // Counts the run of '#'. Neither "####### x" (seven marks) nor "#tag" (no
                    // space) is a heading.
                    while (start + level < end && text[start + level] == '#')
                        level++;
                    if (level <= 6 &&
                        start + level < end &&
                        text[start + level] == ' ')
                        return true;
                }
                // A lone "-" line or "-x" does not count. The length check above guarantees that
                // start + 1 is in range.
                if (text[start] is '*' or '+' or '-')
                {
                    // Unordered list item: "- ", "* ", or "+ ".
                    if (text[start + 1] == ' ')
                        return true;
                }
                // Example: "12. Item" matches, while "3.5 m" and a line ending in "2." do not.
                if (char.IsDigit(text[start]) && HasOrderedMarker(text, start, end))
                {
                    return true;
                }
            }

            lineStart = i + 1;
        }
        return false;
    }

    /// <summary>
    /// Needs one or more digits, a '.', and a space, all inside [start, end). Text after the space
    /// is not required here, but TryListMarker does require it.
    /// </summary>
    static bool HasOrderedMarker(string text, int start, int end)
    {
        var index = start;
        while (index < end && char.IsDigit(text[index]))
            index++;
        return index > start && index + 1 < end && text[index] == '.' && text[index + 1] == ' ';
    }

    /// <summary>
    /// HTML → Markdown conversion tolerant of space-padded inline markup.
    /// Preserves explicit line breaks (&lt;br&gt;, &lt;p&gt;, &lt;div&gt;, &lt;li&gt;, headings)
    /// instead of flattening everything into one buffer.
    /// Inline formatting is emitted as Markdown so the scope editor renders bold/italic/lists.
    /// </summary>
    static string HtmlToMarkdown(string html)
    {
        // Text is written only through marks, so emphasis markers open lazily at the next visible
        // character. Structural tags write newlines and list or heading prefixes straight into sb,
        // after marks.CloseAll has closed any open emphasis.
        var sb = new StringBuilder();
        var marks = new MarkWriter(sb);
        // Class rules are collected from every <style> block before the scan starts, so a class
        // used before its style block still resolves.
        var classes = ReadStyleClasses(html);
        // Formatting frames for the open tags, innermost last; the effective style is recomputed
        // from all of them after every tag.
        var formats = new List<HtmlFormatFrame>();
        // Nesting depth of head, style and script elements; text and tags are ignored while it is
        // above zero.
        var skipped = 0;
        var lists = new Stack<ListState>();
        int? linkStart = null;
        string? href = null;
        int? headingStart = null;
        var headingLevel = 0;
        // Starts of the open blocks containing no text; a block that stays blank is an empty
        // layout row, which adds nothing except as a paragraph break of its own.
        var blockStarts = new Stack<int>();
        // Whether an enclosing block already counted this one as a blank line. A blank block
        // inside such a block is nested layout (the padded <p> wrapping padded tables and
        // rows) and must not count too, or one structural blank doubles per nesting level.
        var innerEmptyCounted = new Stack<bool>();
        // Number of consecutive blank blocks since the last visible text, heading or list tag; it
        // sets how many newlines the next blank block must leave.
        var emptyBlocks = 0;

        void TrackFormat(string name, bool closing, string source, int tagStart, int tagEnd)
        {
            // Void tags never have a closer, so a frame pushed for one would stay open for the
            // rest of the document.
            if (IsVoidTag(name))
                return;

            if (closing)
            {
                // A closer removes the innermost frame with its name and every frame opened after
                // it, so misnested markup such as "<b><i>x</b>" ends italic together with bold. A
                // closer with no matching frame changes nothing.
                for (var i = formats.Count - 1; i >= 0; i--)
                {
                    if (formats[i].Tag != name)
                        continue;
                    formats.RemoveRange(i, formats.Count - i);
                    break;
                }
            }
            else if (tagEnd < 2 || source[tagEnd - 2] != '/')
            {
                formats.Add(ReadFormatFrame(name, source, tagStart, tagEnd, classes));
            }

            bool? bold = null;
            bool? italic = null;
            bool? underline = null;
            // Later frames override earlier ones only where they state a value, so a span styled
            // font-weight:normal inside <b> turns bold off and leaves italic as inherited.
            foreach (var frame in formats)
            {
                bold = frame.Bold ?? bold;
                italic = frame.Italic ?? italic;
                underline = frame.Underline ?? underline;
            }
            // This only records what the next visible text should carry; MarkWriter opens or
            // closes the marks later.
            marks.Want(bold ?? false, italic ?? false, underline ?? false);
        }

        void ApplyTag(string name, bool closing, string source, int tagStart, int tagEnd)
        {
            switch (name)
            {
                case "br":
                case "hr":
                    // An opening <br> or <hr> gives a single newline, not a paragraph break;
                    // closers of these void tags are ignored.
                    if (!closing)
                        sb.Append('\n');
                    break;
                case "p":
                case "div":
                case "tr":
                case "pre":
                case "blockquote":
                    if (!closing)
                    {
                        // Opening a block starts a new paragraph and records where its content
                        // begins, so the closer can tell whether the block stayed blank.
                        EnsureParagraphBreak(sb);
                        blockStarts.Push(sb.Length);
                        innerEmptyCounted.Push(false);
                        break;
                    }
                    // A stray closer with no opener is treated as a block that starts at the
                    // current end, which always looks blank.
                    var blockStart = blockStarts.Count > 0 ? blockStarts.Pop() : sb.Length;
                    var innerCounted = innerEmptyCounted.Count > 0 && innerEmptyCounted.Pop();
                    // A block with content resets the blank-run count and ends its paragraph.
                    if (!IsBlankSince(sb, blockStart))
                    {
                        emptyBlocks = 0;
                        EnsureParagraphBreak(sb);
                        break;
                    }
                    if (!innerCounted)
                    {
                        // Each structural blank block adds one row beyond its own paragraph
                        // break, so a word processor's anchoring paragraphs cost nothing and
                        // two consecutive blank paragraphs still produce a visible gap.
                        emptyBlocks++;
                        // Example: after "A\n\n", one blank paragraph needs two trailing newlines
                        // and adds none; a second needs three and adds one. So "A", two blank
                        // paragraphs and "B" give "A\n\n\nB".
                        for (var emit = emptyBlocks + 1; CountTrailingNewlines(sb) < emit; )
                            sb.Append('\n');
                    }
                    // The entry now on top belongs to the enclosing block, because this block's
                    // own entry was popped above. Marking it means that, if the enclosing block
                    // also stays blank, it counts no second row.
                    if (innerEmptyCounted.Count > 0)
                    {
                        innerEmptyCounted.Pop();
                        innerEmptyCounted.Push(true);
                    }
                    break;
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "h5":
                case "h6":
                    emptyBlocks = 0;
                    if (!closing)
                    {
                        EnsureParagraphBreak(sb);
                        // The level is taken from the digit in the tag name. The run of '#' is
                        // inserted at the heading's start when it closes, once its text is in
                        // place; for example, level 2 puts "## " before the text.
                        headingLevel = name[1] - '0';
                        headingStart = sb.Length;
                    }
                    else if (headingStart is int startIndex)
                    {
                        // A heading closer without a recorded opener inserts nothing; with one,
                        // the inserted prefix is followed by a paragraph break.
                        sb.Insert(startIndex, new string('#', headingLevel) + " ");
                        headingStart = null;
                        EnsureParagraphBreak(sb);
                    }
                    break;
                case "ul":
                    emptyBlocks = 0;
                    if (!closing)
                    {
                        // Each list level gets its own state, so nested ordered lists number
                        // independently; the Markdown carries no indentation for depth.
                        lists.Push(new ListState());
                    }
                    else if (lists.Count > 0)
                    {
                        lists.Pop();
                        EnsureParagraphBreak(sb);
                    }
                    break;
                case "ol":
                    emptyBlocks = 0;
                    if (!closing)
                    {
                        lists.Push(new ListState { Ordered = true });
                    }
                    else if (lists.Count > 0)
                    {
                        lists.Pop();
                        EnsureParagraphBreak(sb);
                    }
                    break;
                case "li":
                    emptyBlocks = 0;
                    if (!closing)
                    {
                        // Items start on their own line with no blank line between them, so
                        // consecutive items form one Markdown list.
                        if (sb.Length > 0 && sb[^1] != '\n')
                            sb.Append('\n');
                        if (lists.Count > 0 && lists.Peek().Ordered)
                        {
                            // ListState is a class, so incrementing through the Peek result
                            // updates the state held on the stack, and numbering starts at 1 for
                            // each list. An <li> outside any list is written as a bullet.
                            var current = lists.Peek();
                            current.Index++;
                            sb.Append(current.Index.ToString(CultureInfo.InvariantCulture));
                            sb.Append(". ");
                        }
                        else
                        {
                            sb.Append("- ");
                        }
                    }
                    break;
                case "a":
                    if (!closing)
                    {
                        // The link text is captured by position: everything appended up to </a> is
                        // cut out and wrapped again. Emphasis marks are already closed at both
                        // ends, because "a" is not an inline format tag.
                        linkStart = sb.Length;
                        href = ReadAttribute(source, tagStart, tagEnd, "href");
                    }
                    else if (linkStart is int open)
                    {
                        var text = sb.ToString(open, sb.Length - open);
                        sb.Length = open;
                        // A link with no href, or with an href that ReadAttribute cannot read,
                        // keeps only its text.
                        if (!string.IsNullOrEmpty(href))
                        {
                            sb.Append('[');
                            sb.Append(text);
                            sb.Append("](");
                            sb.Append(href);
                            sb.Append(')');
                        }
                        else
                        {
                            sb.Append(text);
                        }
                        linkStart = null;
                        href = null;
                    }
                    break;
            }
        }

        var i = 0;
        while (i < html.Length)
        {
            if (html[i] == '<')
            {
                // A comment is consumed up to its "-->"; an unterminated comment ends the scan.
                if (i + 3 < html.Length && html[i + 1] == '!' && html[i + 2] == '-' && html[i + 3] == '-')
                {
                    var close = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    i = close < 0 ? html.Length : close + 3;
                    continue;
                }
                // A '<' not followed by a letter (after an optional '/' or '!') falls through and
                // is emitted as literal text.
                if (LooksLikeTag(html, i))
                {
                    var closing = i + 1 < html.Length && html[i + 1] == '/';
                    // Declarations such as <!DOCTYPE> pass LooksLikeTag but yield an empty name,
                    // so they are skipped without effect.
                    TryReadTagName(html, i, out var name);
                    var end = SkipTag(html, i);
                    var lower = name.ToLowerInvariant();
                    if (lower is "head" or "style" or "script")
                    {
                        if (!closing)
                            skipped++;
                        else if (skipped > 0)
                            skipped--;
                    }
                    else if (skipped == 0)
                    {
                        // A structural tag first closes all open emphasis, so no mark spans a
                        // newline or a list or heading prefix.
                        if (!IsInlineFormatTag(lower))
                            marks.CloseAll();
                        // Formatting is tracked before the tag is applied, so a block tag's own
                        // style attribute is already wanted for the first text inside it.
                        TrackFormat(lower, closing, html, i, end);
                        ApplyTag(lower, closing, html, i, end);
                    }
                    i = end;
                    continue;
                }
            }

            var next = html.IndexOf('<', i + 1);
            if (next < 0)
                next = html.Length;
            if (skipped == 0)
            {
                var before = sb.Length;
                // Whitespace-only runs between tags, such as source indentation, leave the
                // blank-block count unchanged.
                AppendHtmlText(marks, html, i, next);
                if (!IsBlankSince(sb, before))
                    emptyBlocks = 0;
            }
            i = next;
        }
        // Closes any emphasis still open from inline tags left unclosed at the end of the input.
        marks.CloseAll();
        return sb.ToString();
    }

    static bool IsVoidTag(string name) => name is "br" or "hr" or "img" or
        "col" or "wbr" or "meta" or "link" or "input";

    /// <summary>
    /// Tags outside this list, including &lt;a&gt;, force all open emphasis closed before they are
    /// handled.
    /// </summary>
    static bool IsInlineFormatTag(string name) => name is
        "b" or "strong" or "i" or "em" or "u" or "ins" or "s" or "strike" or
        "sub" or "sup" or "big" or "small" or "font" or "span" or "code";

    static HtmlFormatFrame ReadFormatFrame(
        string name,
        string text,
        int start,
        int end,
        Dictionary<string, string> classes
    )
    {
        // The tag's own meaning is the base; class rules and then the inline style are applied
        // over it in that order, so the style attribute wins. Example: <u class="x"> with
        // ".x{text-decoration:none}" yields Underline false.
        bool? bold = name is "b" or "strong" ? true : null;
        bool? italic = name is "i" or "em" ? true : null;
        bool? underline = name is "u" or "ins" ? true : null;

        // Word's inline style/class declarations are how it stores formatting overrides
        // ("text-decoration:none" on an inherited <u>), so they are applied over the tag's own.
        var classAttribute = ReadAttribute(text, start, end, "class");
        if (!string.IsNullOrWhiteSpace(classAttribute))
        {
            foreach (var css in classAttribute.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (classes.TryGetValue(css, out var declaration))
                    ApplyCss(declaration, ref bold, ref italic, ref underline);
            }
        }
        var styleAttribute = ReadAttribute(text, start, end, "style");
        if (!string.IsNullOrWhiteSpace(styleAttribute))
            ApplyCss(styleAttribute, ref bold, ref italic, ref underline);

        // A null flag means the frame states nothing for that property, so TrackFormat lets the
        // outer frames' values through.
        return new HtmlFormatFrame(name, bold, italic, underline);
    }

    /// <summary>Applies the font-weight, font-style and text-decoration declarations of a CSS block.</summary>
    static void ApplyCss(string css, ref bool? bold, ref bool? italic, ref bool? underline)
    {
        // Declarations are split on ';' with no handling of quotes or comments, and both names and
        // values are compared in lower case; properties other than the three below are ignored.
        foreach (var declaration in css.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var colon = declaration.IndexOf(':');
            if (colon <= 0)
                continue;
            var property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
            var value = declaration.Substring(colon + 1).Trim().ToLowerInvariant();
            switch (property)
            {
                // Numeric weights count as bold from 600 up, so "700" gives true and "400" false;
                // other keywords leave the value unchanged.
                case "font-weight":
                    if (value is "bold" or "bolder")
                        bold = true;
                    else if (value is "normal" or "lighter")
                        bold = false;
                    else if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var weight))
                        bold = weight >= 600;
                    break;
                case "font-style":
                    // Any font-style value other than italic or oblique, including an unrecognized
                    // one, turns italic off.
                    italic = value is "italic" or "oblique";
                    break;
                case "text-decoration":
                case "text-decoration-line":
                    // Substring tests let a combined value such as "underline line-through" count;
                    // a value that mentions neither underline nor none, such as "line-through",
                    // leaves underline as it was.
                    if (value.Contains("underline", StringComparison.Ordinal))
                        underline = true;
                    else if (value.Contains("none", StringComparison.Ordinal))
                        underline = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads &lt;style&gt; blocks into class name → declaration text, so &lt;span class="xxx"&gt;
    /// in Word's exported fragments can be resolved. Each selector is keyed by the class
    /// name after its last '.'.
    /// </summary>
    static Dictionary<string, string> ReadStyleClasses(string html)
    {
        var classes = new Dictionary<string, string>(StringComparer.Ordinal);
        var search = 0;
        while (true)
        {
            // Each <style> block's body runs from its first '>' to the next "</style"; an
            // unterminated block runs to the end of the input.
            var open = html.IndexOf("<style", search, StringComparison.OrdinalIgnoreCase);
            if (open < 0) break;
            var bodyStart = html.IndexOf('>', open);
            if (bodyStart < 0) break;
            var bodyEnd = html.IndexOf("</style", bodyStart, StringComparison.OrdinalIgnoreCase);
            if (bodyEnd < 0) bodyEnd = html.Length;
            var body = html.Substring(bodyStart + 1, bodyEnd - bodyStart - 1);

            var position = 0;
            while (position < body.Length)
            {
                var brace = body.IndexOf('{', position);
                if (brace < 0) break;
                var close = body.IndexOf('}', brace);
                if (close < 0) break;
                var declaration = body.Substring(brace + 1, close - brace - 1);
                // The selector list is the text between the previous rule's '}' and this '{',
                // split on commas, so "p.Normal, span.x" registers both Normal and x.
                foreach (var rawSelector in body.Substring(position, brace - position).Split(','))
                {
                    var selector = rawSelector.Trim();
                    var dot = selector.LastIndexOf('.');
                    // Selectors with no dot, or ending in one, such as element-only rules, are not
                    // class rules and are skipped.
                    if (dot < 0 || dot == selector.Length - 1) continue;
                    var name = selector.Substring(dot + 1);
                    // Repeated class rules are joined in source order, so ApplyCss applies the
                    // later declarations last and they win.
                    var combined = classes.TryGetValue(name, out var existing)
                        ? existing + ";" + declaration
                        : declaration;
                    classes[name] = combined;
                }
                position = close + 1;
            }
            search = bodyEnd;
        }
        return classes;
    }

    /// <summary>
    /// True for an empty range, so a block whose start equals the current length counts as blank.
    /// </summary>
    static bool IsBlankSince(StringBuilder sb, int start)
    {
        for (var i = start; i < sb.Length; i++)
        {
            if (!char.IsWhiteSpace(sb[i]))
                return false;
        }
        return true;
    }

    static int CountTrailingNewlines(StringBuilder sb)
    {
        var count = 0;
        for (var i = sb.Length - 1; i >= 0 && sb[i] == '\n'; i--)
            count++;
        return count;
    }

    /// <summary>
    /// Makes the buffer end in at least two newlines, adding only what is missing, and never adds a
    /// break at the very start: "A" gets "\n\n", "A\n" gets one more, and "A\n\n" stays as it is.
    /// </summary>
    static void EnsureParagraphBreak(StringBuilder sb)
    {
        // Trailing spaces and tabs are removed first so they neither hide an existing newline nor
        // linger at the end of a line.
        TrimEndSpaces(sb);
        if (sb.Length == 0)
            return;
        if (sb[^1] != '\n')
            sb.Append("\n\n");
        else if (sb.Length == 1 || sb[^2] != '\n')
            sb.Append('\n');
    }

    static void TrimEndSpaces(StringBuilder sb)
    {
        while (sb.Length > 0 && sb[^1] is '\t' or ' ')
            sb.Length--;
    }

    /// <summary>
    /// Text between tags, with entities decoded. Decoded whitespace (&amp;nbsp;,
    /// &amp;#9; from a Word export's <c>TAB</c> fields) is emitted as a plain
    /// space or tab, so run attributes keep flowing past it and a styled span
    /// split around the entity keeps its formatting.
    /// </summary>
    static void AppendHtmlText(MarkWriter marks, string text, int start, int end)
    {
        var i = start;
        while (i < end)
        {
            if (text[i] == '&')
            {
                var entityEnd = EntityEnd(text, i, end);
                // An '&' that does not start a decodable entity is written literally, so "&lt;",
                // which TryDecodeEntity refuses, stays as its five characters.
                if (entityEnd > i &&
                    TryDecodeEntity(text.Substring(i, entityEnd - i + 1), out var decoded))
                {
                    // Decoded characters are kept as they are, so &#9; stays a tab; only raw
                    // source whitespace is folded to spaces, which MarkWriter then collapses.
                    marks.Text(decoded);
                    i = entityEnd + 1;
                    continue;
                }
            }
            var c = text[i];
            // Raw tabs and line breaks in HTML source are formatting, not content, so they become
            // spaces.
            if (c is '\t' or '\n' or '\r')
                c = ' ';
            marks.Text(c);
            i++;
        }
    }

    /// <summary>
    /// Decodes one entity token including its delimiters. HTML-browser-equivalent payloads
    /// are accepted, but entities that only decode to markup/control text are left literal;
    /// <paramref name="markup"/> lets markup through for output that is encoded again.
    /// </summary>
    static bool TryDecodeEntity(string entity, out string value, bool markup = false)
    {
        value = "";
        // Rejects anything not shaped like '&', at least one character, then ';'.
        if (entity.Length < 3 || entity[0] != '&' || entity[^1] != ';')
            return false;
        var decoded = System.Net.WebUtility.HtmlDecode(entity);
        // An unchanged result means the decoder did not recognise the entity. Results holding NUL,
        // or holding '<' or '>' when markup is not set, are refused so that "&lt;" stays literal
        // in Markdown; Inline later decodes it with markup set and encodes it again as "&lt;".
        if (decoded.Length == 0 || decoded == entity || decoded.Contains('\0') ||
            (!markup && decoded.IndexOfAny(['<', '>']) >= 0))
            return false;
        // Non-breaking spaces become ordinary spaces, so word-processor padding collapses like any
        // other whitespace.
        value = decoded.Replace('\u00A0', ' ');
        return true;
    }

    /// <summary>Index of the ';' closing the entity that opens at <paramref name="ampersand"/>.</summary>
    static int EntityEnd(string text, int ampersand, int end)
    {
        // Searches at most MaxEntityLength characters after the '&' and never past end, returning
        // -1 when there is no room or no ';' in range. Example: for "&nbsp;" the ';' is found five
        // characters on, while an '&' followed by a long word and a distant ';' is left undecoded.
        var bound = Math.Min(MaxEntityLength, end - (ampersand + 1));
        return bound <= 0 ? -1 : text.IndexOf(';', ampersand + 1, bound);
    }

    /// <summary>
    /// A cheaper test than TryReadTagName: only the first name character must be a letter, so
    /// "&lt;!DOCTYPE html&gt;" qualifies and is skipped as a tag even though no name is read from
    /// it.
    /// </summary>
    static bool LooksLikeTag(string text, int index)
    {
        var i = index + 1;
        if (i < text.Length && (text[i] == '/' || text[i] == '!'))
            i++;
        return i < text.Length && char.IsLetter(text[i]);
    }

    /// <summary>
    /// Returns the index just past the closing '&gt;', ignoring any '&gt;' inside single- or
    /// double-quoted attribute values; with no '&gt;' it returns the text length and so consumes
    /// the rest.
    /// </summary>
    static int SkipTag(string text, int start)
    {
        char quote = '\0';
        for (var i = start; i < text.Length; i++)
        {
            var c = text[i];
            if (quote != '\0')
            {
                if (c == quote) quote = '\0';
                continue;
            }
            if (c == '"' || c == '\'') { quote = c; continue; }
            if (c == '>') return i + 1;
        }
        return text.Length;
    }

    static string? ReadAttribute(string text, int start, int end, string attribute)
    {
        // Finds the first case-insensitive "name=" between start and end, so only the form without
        // spaces around '=' is matched.
        var needle = attribute + "=";
        var at = text.IndexOf(needle, start, Math.Max(0, end - start), StringComparison.OrdinalIgnoreCase);
        if (at < 0 || at >= end) return null;
        at += needle.Length;
        if (at >= end) return null;
        if (text[at] == '"' || text[at] == '\'')
        {
            var quote = text[at];
            var closing = text.IndexOf(quote, at + 1);
            // A quoted value whose closing quote lies beyond the tag yields null rather than text
            // from outside the tag.
            if (closing < 0 || closing > end) return null;
            return text.Substring(at + 1, closing - at - 1);
        }
        var stop = at;
        // An unquoted value stops at whitespace, '/', '>' or the end of the tag.
        while (stop < end && text[stop] is not ('\t' or ' ' or '/' or '>'))
            stop++;
        return text.Substring(at, stop - at);
    }

    /// <summary>
    /// Minimal RTF → Markdown for Word-style snippets. RTF whose backslashes were escaped a
    /// second time ("{\\rtf") is unescaped first.
    /// </summary>
    static string RtfToMarkdown(string rtf)
    {
        // Unescaping is a global replace of "\\" with "\", done only when the header itself is
        // doubled.
        if (rtf.TrimStart().StartsWith(@"{\\rtf", StringComparison.OrdinalIgnoreCase))
            rtf = rtf.Replace(@"\\", @"\");

        var out_ = new StringBuilder();
        // Spaces are not collapsed for RTF, because spaces in RTF text are significant; source
        // newlines are dropped separately below.
        var marks = new MarkWriter(out_, collapseSpaces: false);
        // Group nesting depth. ignorableDepth holds the depth of the group being skipped, or -1
        // while text is visible.
        var depth = 0;
        var ignorableDepth = -1;
        var state = new RtfCharState(Bold: false, Italic: false, Underline: false, UnicodeSkip: 1);
        var stack = new Stack<RtfCharState>();
        // Code page used for \'hh bytes until an \ansicpg word sets another one.
        var ansiCodePage = 1252;
        var i = 0;

        while (i < rtf.Length)
        {
            var c = rtf[i];
            if (c == '{')
            {
                depth++;
                // Every group saves the character state, so formatting set inside "{\b x}" ends at
                // the group's closing brace.
                stack.Push(state);
                // A group that opens with \* or a known non-text destination is skipped whole.
                if (ignorableDepth < 0 && IsIgnorableRtfGroup(rtf, i + 1))
                    ignorableDepth = depth;
                i++;
                continue;
            }
            if (c == '}')
            {
                // Leaving the group that started the skip makes text visible again, and nested
                // groups inside it do not end it early. Example: in "{\*\x{a}b}c" only "c" is
                // emitted.
                if (ignorableDepth >= 0 && depth <= ignorableDepth)
                    ignorableDepth = -1;
                if (depth > 0)
                    depth--;
                // Restoring the state also passes the restored formatting on to MarkWriter.
                if (stack.Count > 0) SetState(stack.Pop());
                i++;
                continue;
            }
            if (c == '\\')
            {
                i++;
                if (i >= rtf.Length) break;
                var ch = rtf[i];
                switch (ch)
                {
                    case '\\':
                    case '{':
                    case '}':
                        // An escaped backslash or brace is literal text.
                        if (ignorableDepth < 0) marks.Text(ch);
                        i++;
                        continue;
                    case '\'':
                        // \'hh is one byte in the current ANSI code page. An invalid hex pair
                        // skips only the quote, and its digits are then read as text.
                        if (i + 2 < rtf.Length &&
                            byte.TryParse(rtf.AsSpan(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hexValue))
                        {
                            if (ignorableDepth < 0)
                                marks.Text(DecodeAnsiByte(hexValue, ansiCodePage));
                            i += 3;
                            continue;
                        }
                        i++;
                        continue;
                    case '*':
                        // A \* met inside a group that was not recognized on entry makes that
                        // group ignorable from here to its closing brace.
                        if (ignorableDepth < 0)
                            ignorableDepth = depth;
                        i++;
                        continue;
                    default:
                        if (!char.IsLetter(ch))
                        {
                            if (ignorableDepth < 0)
                            {
                                // Of the other control symbols, only \~ and \- produce output, as
                                // a space and a hyphen.
                                if (ch == '~') marks.Text(' ');
                                else if (ch == '-') marks.Text('-');
                            }
                            i++;
                            continue;
                        }
                        var start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                        var word = rtf[start..i];
                        int? param = null;
                        // A numeric parameter may be negative; a bare '-' fails to parse and
                        // leaves the parameter null.
                        if (i < rtf.Length && (char.IsDigit(rtf[i]) || rtf[i] == '-'))
                        {
                            var p = i;
                            if (rtf[i] == '-') i++;
                            while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                            if (int.TryParse(rtf[p..i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
                                param = v;
                        }
                        // One space after a control word is its delimiter and is consumed, so "\b
                        // bold" yields "bold".
                        if (i < rtf.Length && rtf[i] == ' ') i++;
                        if (word.Equals("uc", StringComparison.OrdinalIgnoreCase) && param is { } uc)
                        {
                            if (uc >= 0)
                                state = state with { UnicodeSkip = uc };
                        }
                        if (word.Equals("ansicpg", StringComparison.OrdinalIgnoreCase) && param is { } cp)
                        {
                            if (cp > 0)
                                ansiCodePage = cp;
                        }

                        if (ignorableDepth >= 0)
                            continue;

                        if (word.Equals("u", StringComparison.OrdinalIgnoreCase) && param is { } code)
                        {
                            var unicode = code < 0 ? (char)(code + 65536) : (char)code;
                            marks.Text(unicode);
                            i = SkipRtfFallback(rtf, i, state.UnicodeSkip);
                            continue;
                        }

                        // RTF formatting words carry an optional boolean parameter:
                        // "\b0" turns a toggle off instead of on. Other control words
                        // (\fNNN, \cfN, \AfN, \dbchN etc.) are dropped, never mistaken
                        // for visible text.
                        var onOff = param is not { } explicitOff || explicitOff != 0;
                        switch (word.ToLowerInvariant())
                        {
                            case "par":
                            case "line":
                                // Paragraph and line breaks both become one newline, with emphasis
                                // closed first so that no mark spans lines.
                                marks.CloseAll();
                                out_.Append('\n');
                                break;
                            case "tab":
                                marks.Text('\t');
                                break;
                            case "b":
                                SetState(state with { Bold = onOff });
                                break;
                            case "i":
                                SetState(state with { Italic = onOff });
                                break;
                            case "ul":
                            case "ulw":
                            case "uld":
                            case "uldb":
                            case "ulth":
                            case "uldash":
                            case "ulwave":
                                SetState(state with { Underline = onOff });
                                break;
                            case "ulnone":
                                SetState(state with { Underline = false });
                                break;
                            case "plain":
                                SetState(state with { Bold = false, Italic = false, Underline = false });
                                break;
                        }
                        continue;
                }
            }
            // Bare newlines are soft wraps in RTF text, not paragraphs.
            if (c == '\n' || c == '\r') { i++; continue; }
            if (ignorableDepth < 0)
                marks.Text(c);
            i++;
        }
        marks.CloseAll();
        return out_.ToString();

        void SetState(RtfCharState next)
        {
            state = next;
            marks.Want(state.Bold, state.Italic, state.Underline);
        }

        static int SkipRtfFallback(string text, int start, int count)
        {
            var i = start;
            for (var skipped = 0; skipped < count && i < text.Length; skipped++)
            {
                var current = text[i];
                if (current == '{' || current == '}')
                    break;
                if (current != '\\')
                {
                    i++;
                    continue;
                }
                // A lone backslash at the end of the input ends the skip at the text length.
                if (i + 1 >= text.Length)
                    return text.Length;

                var next = text[i + 1];
                if (next == '\'')
                {
                    i = Math.Min(text.Length, i + 4);
                    continue;
                }
                if (!char.IsLetter(next))
                {
                    i += 2;
                    continue;
                }
                i++;
                while (i < text.Length && char.IsLetter(text[i])) i++;
                if (i < text.Length && text[i] == '-') i++;
                while (i < text.Length && char.IsDigit(text[i])) i++;
                if (i < text.Length && text[i] == ' ') i++;
            }
            return i;
        }
    }

    static char DecodeAnsiByte(byte value, int codePage)
    {
        // Bytes below 128 map to themselves without any encoding lookup.
        if (value < 128)
            return (char)value;
        try
        {
            // The code-pages provider supplies legacy single-byte encodings and returns null for a
            // code page it does not provide, in which case the built-in lookup is tried.
            var encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(codePage)
                ?? Encoding.GetEncoding(codePage);
            var decoded = encoding.GetString([value]);
            // A byte that does not decode to exactly one UTF-16 unit falls through to the raw
            // value.
            if (decoded.Length == 1)
                return decoded[0];
        }
        catch (ArgumentException)
        {
            // Unknown RTF ANSI code pages are malformed input; retain the scalar value.
        }
        catch (NotSupportedException)
        {
        }
        // The fallback maps the byte to the character with the same number, in the range U+0080 to
        // U+00FF.
        return (char)value;
    }

    /// <summary>
    /// Whether an RTF group opens with an ignorable destination: <c>{\*\fonttbl …}</c>, or
    /// one of Word's font/color/style tables and header/footer groups, which it emits
    /// without that mark — the reader has to know the names.
    /// </summary>
    static bool IsIgnorableRtfGroup(string rtf, int index)
    {
        // Whitespace after the brace is allowed; the group must then start with \* or a control
        // word.
        while (index < rtf.Length && rtf[index] is '\t' or '\n' or '\r' or ' ')
            index++;
        if (index >= rtf.Length || rtf[index] != '\\')
            return false;
        index++;
        if (index < rtf.Length && rtf[index] == '*')
            return true;
        var wordStart = index;
        while (index < rtf.Length && char.IsLetter(rtf[index])) index++;
        if (index == wordStart)
            return false;
        // Only the letters of the word are compared, so "\fonttbl" matches with or without a
        // parameter.
        return IgnorableRtfDestinations.Contains(rtf[wordStart..index]);
    }

    /// <summary>
    /// Destinations whose content is metadata or embedded data; each is skipped together with
    /// everything nested in it.
    /// </summary>
    private static readonly HashSet<string> IgnorableRtfDestinations = new(StringComparer.OrdinalIgnoreCase)
    {
        "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer",
        "headerl", "headerr", "headerf", "footerl", "footerr", "footerf", "pntext",
        "listtext", "generator", "xmlnstbl", "themedata", "colorschememapping", "datastore",
        "latentstyles", "rsidtbl", "stylesheet"
    };

    /// <summary>
    /// Tag names that mark text as HTML in Detect. "u" is listed but excluded by IsHtmlMarker, and
    /// names outside this set, such as style or script, never mark text as HTML on their own.
    /// </summary>
    private static readonly HashSet<string> KnownTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "a", "b", "blockquote", "body", "br", "code", "div", "em", "font", "h1", "h2", "h3", "h4",
        "h5", "h6", "head", "hr", "html", "i", "img", "li", "ol", "p", "pre", "span", "strong",
        "sub", "sup", "table", "tbody", "td", "th", "thead", "tr", "u", "ul"
    };

    static string MarkdownToHtml(string markdown)
    {
        // Edges are measured on the untrimmed text and rendered as empty paragraphs, while the
        // body is trimmed so it never starts or ends with a blank line.
        var raw = NormalizeNewlines(markdown);
        var body = raw.Trim();
        if (body.Length == 0)
            return "";
        var edges = MarkdownEdgeLines(raw);
        var lines = body.Split('\n');
        var sb = new StringBuilder();
        for (var e = 0; e < edges.Leading; e++)
            sb.Append(EmptyParagraph);
        var para = new StringBuilder();
        var pendingBreaks = 0;
        var i = 0;
        // Lines that are not list items or headings accumulate into one paragraph. Blank lines do
        // not start a new <p>; they add line breaks instead, so "A\n\nB" becomes one paragraph
        // holding "A<br><br>B".
        while (i < lines.Length)
        {
            var line = lines[i];
            if (string.IsNullOrWhiteSpace(line))
            {
                // Empty lines inside a paragraph become extra line breaks before its next line.
                pendingBreaks++;
                i++;
                continue;
            }
            var trimmed = line.Trim();
            // A list or heading line ends the current paragraph and drops any pending blank lines,
            // so blanks around it produce no extra breaks.
            if (TryListMarker(trimmed, out var ordered, out var item))
            {
                FlushParagraph(sb, para);
                pendingBreaks = 0;
                i = AppendList(sb, lines, i, ordered);
                continue;
            }
            if (TryHeadingLine(trimmed, out var level, out var heading))
            {
                FlushParagraph(sb, para);
                pendingBreaks = 0;
                sb.Append("<h").Append(level).Append('>');
                sb.Append(Inline(heading));
                sb.Append("</h").Append(level).Append('>');
                i++;
                continue;
            }
            // Blank lines before the first line of a paragraph are discarded, because
            // pendingBreaks is reset without being used.
            if (para.Length > 0)
            {
                para.Append("<br>");
                for (var k = 0; k < pendingBreaks; k++)
                    para.Append("<br>");
            }
            pendingBreaks = 0;
            para.Append(Inline(trimmed));
            i++;
        }
        FlushParagraph(sb, para);
        // Trailing blank rows become empty paragraphs, matching the leading ones.
        for (var t = 0; t < edges.Trailing; t++)
            sb.Append(EmptyParagraph);
        return sb.ToString();
    }

    static void FlushParagraph(StringBuilder sb, StringBuilder para)
    {
        // An empty buffer produces nothing, so consecutive lists and headings leave no empty
        // paragraphs between them.
        if (para.Length == 0)
            return;
        sb.Append(ParagraphOpen);
        sb.Append(para);
        sb.Append("</p>");
        para.Clear();
    }

    static int AppendList(StringBuilder sb, string[] lines, int start, bool ordered)
    {
        // Consumes consecutive items of one kind and returns the index of the first line it did
        // not consume. A single blank line between items of the same kind is bridged; two blank
        // lines, or an item of the other kind, close the list, and the main loop then opens a new
        // one.
        sb.Append(ordered ? "<ol>" : "<ul>");
        var i = start;
        while (i < lines.Length)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
            {
                var blankEnd = i + 1;
                if (blankEnd < lines.Length &&
                    !string.IsNullOrWhiteSpace(lines[blankEnd]) &&
                    TryListMarker(lines[blankEnd].Trim(), out var nextOrdered, out _) &&
                    nextOrdered == ordered)
                {
                    i = blankEnd;
                    continue;
                }
                break;
            }
            if (!TryListMarker(lines[i].Trim(), out var lineOrdered, out var item) || lineOrdered != ordered)
                break;
            sb.Append("<li>");
            // Items are flattened: indentation was trimmed away, so a nested Markdown list renders
            // as one level.
            sb.Append(Inline(item));
            sb.Append("</li>");
            i++;
        }
        sb.Append(ordered ? "</ol>" : "</ul>");
        return i;
    }

    static bool TryListMarker(string line, out bool ordered, out string content)
    {
        ordered = false;
        content = "";
        if (line.StartsWith("- ", StringComparison.Ordinal) ||
            line.StartsWith("* ", StringComparison.Ordinal) ||
            line.StartsWith("+ ", StringComparison.Ordinal))
        {
            content = line[2..];
            return true;
        }
        // For an ordered marker, the first space is the one after "N.", because the digits and the
        // period contain none; the content is what follows it, so "3. Deliver" gives "Deliver".
        var period = HasOrderedMarker(line, 0, line.Length)
            ? line.IndexOf(' ')
            : -1;
        // A marker with nothing after its space is not an item.
        if (period < 0 || period >= line.Length - 1)
            return false;
        ordered = true;
        content = line[(period + 1)..];
        return true;
    }

    static bool TryHeadingLine(string line, out int level, out string text)
    {
        level = 0;
        text = "";
        if (line.Length < 2 || line[0] != '#')
            return false;
        while (level < line.Length && line[level] == '#')
            level++;
        // Accepts one to six '#', a space and non-blank text: "## Terms" gives level 2, while
        // "#Terms" and "## " do not qualify.
        if (level < 1 || level > 6 || level >= line.Length || line[level] != ' ')
            return false;
        text = line[(level + 1)..].Trim();
        return text.Length > 0;
    }

    static string Inline(string text)
    {
        // At each position the matches are tried in a fixed order: code span, "**", "__", "*",
        // underline tags, entity, link, and finally a single encoded character. Wrapped content is
        // converted recursively, so emphasis and links can nest.
        var sb = new StringBuilder();
        var i = 0;
        while (i < text.Length)
        {
            if (text[i] == '`')
            {
                var code = text.IndexOf('`', i + 1);
                // An unmatched backtick fails this test and is emitted as a literal character.
                if (code > i)
                {
                    sb.Append("<code>");
                    sb.Append(Encode(text.Substring(i + 1, code - i - 1)));
                    sb.Append("</code>");
                    i = code + 1;
                    continue;
                }
            }
            // Bold is tried before italic, so "**" is not read as two empty italic marks.
            if (MatchWrap(text, i, "**", out var end))
            {
                sb.Append("<b>");
                sb.Append(Inline(text.Substring(i + 2, end - (i + 2))));
                sb.Append("</b>");
                i = end + 2;
                continue;
            }
            if (MatchWrap(text, i, "__", out end))
            {
                sb.Append("<b>");
                sb.Append(Inline(text.Substring(i + 2, end - (i + 2))));
                sb.Append("</b>");
                i = end + 2;
                continue;
            }
            // MatchWrap refuses a mark that is followed or preceded by whitespace, so "2 * 3 * 4"
            // stays literal.
            if (MatchWrap(text, i, "*", out end))
            {
                sb.Append("<i>");
                sb.Append(Inline(text.Substring(i + 1, end - (i + 1))));
                sb.Append("</i>");
                i = end + 1;
                continue;
            }
            if (TryMatchUnderline(text, i, out end))
            {
                sb.Append(UnderlineOpen);
                sb.Append(Inline(text.Substring(i + UnderlineOpen.Length, end - (i + UnderlineOpen.Length))));
                sb.Append(UnderlineClose);
                i = end + UnderlineClose.Length;
                continue;
            }
            if (text[i] == '&')
            {
                // Decode only tokens that the entity decoder resolves as one complete
                // entity, markup included, as the result is encoded again below.
                var entityEnd = EntityEnd(text, i, text.Length);
                // Example: "&amp;" decodes to '&' and is written back as "&amp;", "&eacute;"
                // becomes 'é', and for an unknown "&foo;" the '&' is encoded as "&amp;" and the
                // rest is copied.
                if (entityEnd > i &&
                    TryDecodeEntity(text.Substring(i, entityEnd - i + 1), out var entity, markup: true))
                {
                    sb.Append(Encode(entity));
                    i = entityEnd + 1;
                    continue;
                }
            }
            if (text[i] == '[')
            {
                var close = text.IndexOf(']', i + 1);
                // Only the immediate "](" form counts, and the URL runs to the first ')' after it,
                // so a URL containing ')' is cut there.
                if (close > i && close + 1 < text.Length && text[close + 1] == '(')
                {
                    var paren = text.IndexOf(')', close + 2);
                    if (paren > close)
                    {
                        var label = text.Substring(i + 1, close - (i + 1));
                        var url = text.Substring(close + 2, paren - (close + 2));
                        // A target with any other scheme keeps its formatted label but loses the
                        // link.
                        if (!IsLinkableUrl(url))
                        {
                            sb.Append(Inline(label));
                            i = paren + 1;
                            continue;
                        }
                        sb.Append("<a href=\"");
                        // The URL is attribute-encoded, so a '"' inside it is written as &quot;.
                        sb.Append(Encode(url));
                        sb.Append("\">");
                        sb.Append(Inline(label));
                        sb.Append("</a>");
                        i = paren + 1;
                        continue;
                    }
                }
            }
            // All other characters are HTML-encoded, so literal markup in stored Markdown, other
            // than <u>, renders as text.
            sb.Append(Encode(text[i]));
            i++;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Whether a link target is relative or uses a web or mail scheme. Whitespace and
    /// control characters are ignored inside the scheme, as browsers do.
    /// </summary>
    private static bool IsLinkableUrl(string url)
    {
        // No colon means a relative reference.
        var colon = url.IndexOf(':');
        if (colon < 0)
            return true;
        // A '/', '?' or '#' before the first colon means the colon belongs to a path or query, as
        // in "docs/a:b", so the target counts as relative.
        var delimiter = url.IndexOfAny(['/', '?', '#']);
        if (delimiter >= 0 && delimiter < colon)
            return true;
        var scheme = new StringBuilder();
        foreach (var c in url.AsSpan(0, colon))
        {
            if (!char.IsWhiteSpace(c) && !char.IsControl(c))
                scheme.Append(c);
        }
        var name = scheme.ToString();
        return name.Equals("http", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("https", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("mailto", StringComparison.OrdinalIgnoreCase);
    }

    static bool TryMatchUnderline(string text, int index, out int contentEnd)
    {
        contentEnd = -1;
        // The match is case-insensitive and does not nest: the first "</u>" after the opener
        // closes it, and an empty "<u></u>" is not matched.
        if (!text.AsSpan(index).StartsWith(UnderlineOpen, StringComparison.OrdinalIgnoreCase))
            return false;
        var close = text.IndexOf(UnderlineClose, index + UnderlineOpen.Length,
            StringComparison.OrdinalIgnoreCase);
        if (close <= index + UnderlineOpen.Length)
            return false;
        contentEnd = close;
        return true;
    }

    static bool MatchWrap(string text, int index, string mark, out int contentEnd)
    {
        contentEnd = -1;
        if (!text.AsSpan(index).StartsWith(mark))
            return false;
        var start = index + mark.Length;
        // The content must be non-empty and must neither start nor end with whitespace; the closer
        // is the next occurrence of the mark after the content start.
        if (start >= text.Length || char.IsWhiteSpace(text[start]))
            return false;
        var close = text.IndexOf(mark, start, StringComparison.Ordinal);
        if (close <= start || char.IsWhiteSpace(text[close - 1]))
            return false;
        contentEnd = close;
        return true;
    }

    static string Encode(string text)
    {
        var sb = new StringBuilder(text.Length);
        foreach (var c in text)
            sb.Append(Encode(c));
        return sb.ToString();
    }

    /// <summary>
    /// Single quotes are not encoded; the only attribute written in this file uses double quotes.
    /// </summary>
    static string Encode(char c) => c switch
    {
        '&' => "&amp;",
        '<' => "&lt;",
        '>' => "&gt;",
        '"' => "&quot;",
        _ => c.ToString()
    };

    /// <summary>
    /// Tag holds the lowercase tag name used to match the closer; each null flag defers to the
    /// outer frames.
    /// </summary>
    private readonly record struct HtmlFormatFrame(
        string Tag,
        bool? Bold,
        bool? Italic,
        bool? Underline
    );

    /// <summary>
    /// Immutable, so a copy can be pushed for each RTF group and restored whole at the group's
    /// closing brace.
    /// </summary>
    private readonly record struct RtfCharState(
        bool Bold,
        bool Italic,
        bool Underline,
        int UnicodeSkip
    );

    /// <summary>
    /// A class rather than a struct, so the Index increment made through Stack.Peek is kept.
    /// </summary>
    private sealed class ListState
    {
        public bool Ordered;
        public int Index;
    }

    /// <summary>
    /// Writes text with Markdown emphasis marks. The wanted marks are opened before the next
    /// visible character; the open marks that stay wanted are kept as a common prefix and the
    /// rest are closed. Whitespace never opens a mark, and a closing mark is placed before
    /// trailing spaces and tabs, so Markdown never sees "**text **".
    /// </summary>
    private sealed class MarkWriter
    {
        /// <summary>
        /// _open lists the marks as written, outermost first. _wanted is always built in bold,
        /// italic, underline order, which keeps the common-prefix comparison consistent.
        /// </summary>
        private readonly StringBuilder _sb;
        private readonly bool _collapseSpaces;
        private readonly List<string> _open = new();
        private readonly List<string> _wanted = new();

        public MarkWriter(StringBuilder sb, bool collapseSpaces = true)
        {
            _sb = sb;
            _collapseSpaces = collapseSpaces;
        }

        /// <summary>
        /// Replaces the wanted set without writing anything; only the next Text call acts on it.
        /// </summary>
        public void Want(bool bold, bool italic, bool underline)
        {
            _wanted.Clear();
            if (bold)
                _wanted.Add("**");
            if (italic)
                _wanted.Add("*");
            if (underline)
                _wanted.Add(UnderlineOpen);
        }

        public void Text(char c)
        {
            if (char.IsWhiteSpace(c))
            {
                // Whitespace closes marks that are no longer wanted but never opens new ones, so a
                // mark always starts at a visible character.
                Sync(openWanted: false);
                // With collapsing on, a space at the start of the output, after a newline, or
                // after another space is dropped; tabs and other whitespace are kept.
                if (_collapseSpaces && c == ' ' && (_sb.Length == 0 || _sb[^1] is '\n' or ' '))
                    return;
            }
            else
            {
                Sync(openWanted: true);
            }
            _sb.Append(c);
        }

        public void Text(string text)
        {
            foreach (var c in text)
                Text(c);
        }

        /// <summary>
        /// Closes the innermost mark first. The wanted set is kept, so text written after a
        /// CloseAll reopens the same marks.
        /// </summary>
        public void CloseAll()
        {
            for (var i = _open.Count - 1; i >= 0; i--)
                Close(_open[i]);
            _open.Clear();
        }

        private void Sync(bool openWanted)
        {
            // Example: open ["**"] and wanted ["**", "*"] share the first mark, so only "*" is
            // opened. Open ["**", "*"] and wanted ["*"] share nothing, so both close and "*"
            // reopens.
            var common = 0;
            while (common < _open.Count && common < _wanted.Count && _open[common] == _wanted[common])
                common++;
            for (var i = _open.Count - 1; i >= common; i--)
                Close(_open[i]);
            _open.RemoveRange(common, _open.Count - common);
            if (!openWanted)
                return;
            for (var i = common; i < _wanted.Count; i++)
            {
                _sb.Append(_wanted[i]);
                _open.Add(_wanted[i]);
            }
        }

        private void Close(string mark)
        {
            // Trailing spaces and tabs are moved after the closing mark, so "**bold " becomes
            // "**bold** ".
            var end = _sb.Length;
            while (end > 0 && _sb[end - 1] is '\t' or ' ')
                end--;
            var tail = _sb.ToString(end, _sb.Length - end);
            _sb.Length = end;
            // The underline mark closes with its own end tag; emphasis marks close with the same
            // string that opened them.
            _sb.Append(mark == UnderlineOpen ? UnderlineClose : mark);
            _sb.Append(tail);
        }
    }

    private sealed class ReportHtmlScope : IDisposable
    {
        /// <summary>
        /// Dispose is idempotent, so disposing twice lowers the depth only once.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            LeaveReportHtml();
        }
    }

    /// <summary>
    /// Clears the report-HTML depth for a stored-markup conversion, restoring the caller's
    /// depth on dispose.
    /// </summary>
    private sealed class SuppressReportHtmlScope : IDisposable
    {
        private readonly int _savedDepth;
        private bool _disposed;

        public SuppressReportHtmlScope()
        {
            // Saves the caller's depth and sets it to zero. Dispose puts the saved value back
            // instead of counting down, so scopes left unbalanced inside do not leak out.
            _savedDepth = ReportHtmlDepth.Value;
            ReportHtmlDepth.Value = 0;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            ReportHtmlDepth.Value = _savedDepth;
        }
    }

    private static IDisposable SuppressReportHtml() => new SuppressReportHtmlScope();

    /// <summary>
    /// Normalizes every scope/exclusions slot on a lease working document to stored
    /// Markdown, so snippets loaded as HTML/RTF are converted on save.
    /// </summary>
    public static void NormalizeStoredScope(this IJobScope? item)
    {
        // A null document is ignored.
        if (item is null)
            return;
        // While the six slots convert, RenderingReportHtml reads false on this flow, and the using
        // restores the caller's depth even if a conversion throws. Each slot is replaced with its
        // own Store result, so Markdown slots keep their exact text.
        using var _ = SuppressReportHtml();
        item.PreScope = Store(item.PreScope);
        item.Scope = Store(item.Scope);
        item.PostScope = Store(item.PostScope);
        item.PreExclusions = Store(item.PreExclusions);
        item.Exclusions = Store(item.Exclusions);
        item.PostExclusions = Store(item.PostExclusions);
    }

    /// <summary>
    /// Converts a snippet to its stored Markdown form. Markdown passes through untouched;
    /// legacy RTF/HTML snippets are converted.
    /// </summary>
    public static string? Store(string? value) => ToMarkdown(value);

    /// <summary>Presents stored Markdown as report/preview HTML.</summary>
    public static string? Present(string? stored) => RenderingReportHtml ? ToHtml(stored) : stored;

    /// <summary>Joins converted report pieces as Markdown, without exposing report HTML as storage.</summary>
    public static string JoinMarkdown(IEnumerable<string> pieces)
    {
        var sb = new StringBuilder();
        foreach (var piece in pieces)
        {
            // Each piece is converted on its own, so HTML, RTF and Markdown pieces can be mixed;
            // blank results are dropped.
            var markdown = ToMarkdown(piece);
            if (string.IsNullOrWhiteSpace(markdown))
                continue;
            // Pieces are separated by a single newline, added only when the previous piece does
            // not already end with one: "<p>A</p>" and "B" join as "A\nB".
            if (sb.Length > 0 && sb[^1] != '\n')
                sb.Append('\n');
            // Normalizing after conversion stops Markdown pieces, which ToMarkdown returns
            // untouched, from bringing CR characters into the joined text.
            sb.Append(NormalizeNewlines(markdown));
        }

        return sb.ToString();
    }
}
