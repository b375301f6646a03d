// Stand-in for DevExpress.XtraRichEdit.RichEditDocumentServer and its Document API (DevExpress Office
// RichEdit): a document of blocks, each an HTML fragment, that takes and gives HTML and RTF. RTF is
// read as plain paragraphs (its formatting is not kept) and written as plain paragraphs.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Office.Services;
using DevExpress.XtraRichEdit.Export;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServer
    {
        public API.Native.Document Document { get; } = new();
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>A place between blocks: 0 is the start, the block count the end.</summary>
    public class DocumentPosition
    {
        internal DocumentPosition(int index) => Index = index;
        internal int Index { get; }
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int end)
        {
            Start = new DocumentPosition(start);
            End = new DocumentPosition(end);
        }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
    }

    public partial class Document
    {
        private readonly List<string> _blocks = [];

        public DocumentRange Range => new(0, _blocks.Count);

        public void Delete(DocumentRange range)
        {
            var (start, count) = Span(range);
            _blocks.RemoveRange(start, count);
        }

        public DocumentRange InsertHtmlText(DocumentPosition position, string html) => Insert(position, [Markup.Body(html)]);

        public DocumentRange InsertRtfText(DocumentPosition position, string rtf) =>
            Insert(position, Markup.RtfParagraphs(rtf).Select(p => "<p>" + WebUtility.HtmlEncode(p) + "</p>").ToList());

        public string GetText(DocumentRange range) => Markup.Text(Blocks(range));

        /// <summary>
        /// The uriProvider argument is ignored; DevExpress uses it to build the URIs of images and
        /// style sheets in the exported HTML.
        /// </summary>
        public string GetHtmlText(DocumentRange range, IUriProvider? uriProvider) => string.Concat(Blocks(range));

        /// <summary>
        /// Of the options only ExportFinalParagraphMark is read; ExportTheme and Compatibility
        /// change nothing here, unlike DevExpress.
        /// </summary>
        public string GetRtfText(DocumentRange range, RtfDocumentExporterOptions options) => Markup.Rtf(GetText(range), options.ExportFinalParagraphMark);

        public string Text => GetText(Range);

        public string HtmlText => "<html><body>" + GetHtmlText(Range, null) + "</body></html>";

        public string RtfText => GetRtfText(Range, new RtfDocumentExporterOptions());

        private DocumentRange Insert(DocumentPosition position, IList<string> blocks)
        {
            var at = Math.Clamp(position.Index, 0, _blocks.Count);
            _blocks.InsertRange(at, blocks);
            return new DocumentRange(at, at + blocks.Count);
        }

        private (int Start, int Count) Span(DocumentRange range)
        {
            var start = Math.Clamp(range.Start.Index, 0, _blocks.Count);
            var end = Math.Clamp(range.End.Index, start, _blocks.Count);
            return (start, end - start);
        }

        private IEnumerable<string> Blocks(DocumentRange range)
        {
            var (start, count) = Span(range);
            return _blocks.GetRange(start, count);
        }
    }

    internal static partial class Markup
    {
        /// <summary>The content of the body of a whole HTML page, else the fragment itself.</summary>
        public static string Body(string html)
        {
            var match = BodyRegex().Match(html);
            return match.Success ? match.Groups[1].Value : html;
        }

        /// <summary>Visible text: block ends and breaks become line breaks, tags go, entities are decoded.</summary>
        public static string Text(IEnumerable<string> blocks)
        {
            var texts = blocks.Select(b =>
            {
                var text = BreakRegex().Replace(b, "\n");
                text = WebUtility.HtmlDecode(TagRegex().Replace(text, string.Empty));
                // Blank lines are dropped, so an empty paragraph leaves no empty line in the text,
                // while DevExpress keeps empty paragraphs as empty lines.
                return string.Join("\r\n", text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0));
            });
            return string.Join("\r\n", texts.Where(t => t.Length > 0));
        }

        /// <summary>The paragraphs of an RTF text: groups of destinations are skipped, \par ends a paragraph.</summary>
        public static IEnumerable<string> RtfParagraphs(string rtf)
        {
            var paragraphs = new List<string>();
            var current = new StringBuilder();
            var skipDepth = new Stack<bool>();
            var skipping = false;
            for (var i = 0; i < rtf.Length; i++)
            {
                var c = rtf[i];
                if (c == '{')
                {
                    skipDepth.Push(skipping);
                    // A destination group ({\fonttbl, {\colortbl, {\*\...) holds no text.
                    var rest = rtf.AsSpan(i + 1);
                    if (rest.StartsWith("\\*") || rest.StartsWith("\\fonttbl") || rest.StartsWith("\\colortbl") || rest.StartsWith("\\stylesheet") || rest.StartsWith("\\info"))
                        skipping = true;
                }
                else if (c == '}')
                {
                    skipping = skipDepth.Count > 0 && skipDepth.Pop();
                }
                else if (c == '\\' && i + 1 < rtf.Length)
                {
                    var next = rtf[i + 1];
                    if (next is '\\' or '{' or '}')
                    {
                        if (!skipping) current.Append(next);
                        i++;
                    }
                    else if (next == '\'' && i + 3 < rtf.Length)
                    {
                        // The hex byte becomes the character code directly, with no code page
                        // applied, while DevExpress reads it through the document's \ansicpg code
                        // page.
                        if (!skipping) current.Append((char)Convert.ToByte(rtf.Substring(i + 2, 2), 16));
                        i += 3;
                    }
                    else
                    {
                        var word = ControlRegex().Match(rtf, i);
                        var name = word.Groups[1].Value;
                        i += word.Length - 1;
                        if (skipping) continue;
                        // \line also ends a paragraph here, while in RTF and DevExpress it is a
                        // line break inside the same paragraph.
                        if (name is "par" or "line")
                        {
                            paragraphs.Add(current.ToString());
                            current.Clear();
                        }
                        else if (name == "tab") current.Append('\t');
                        else if (name == "u" && int.TryParse(word.Groups[2].Value, out var code))
                        {
                            current.Append((char)(code < 0 ? code + 65536 : code));
                            // The ANSI stand-in character that follows \uN is skipped.
                            if (i + 1 < rtf.Length && rtf[i + 1] != '\\' && rtf[i + 1] != '{' && rtf[i + 1] != '}') i++;
                        }
                    }
                }
                else if (c is not ('\r' or '\n') && !skipping)
                {
                    current.Append(c);
                }
            }
            if (current.ToString().Trim().Length > 0) paragraphs.Add(current.ToString());
            return paragraphs;
        }

        public static string Rtf(string text, Export.Rtf.ExportFinalParagraphMark finalMark)
        {
            var body = new StringBuilder();
            var lines = text.Length == 0 ? [] : text.Split("\r\n");
            for (var i = 0; i < lines.Length; i++)
            {
                foreach (var c in lines[i])
                {
                    body.Append(c switch
                    {
                        '\\' or '{' or '}' => "\\" + c,
                        '\t' => "\\tab ",
                        > '\u007f' => $"\\u{(short)c}?",
                        _ => c.ToString(),
                    });
                }
                if (i < lines.Length - 1 || finalMark != Export.Rtf.ExportFinalParagraphMark.Never) body.Append("\\par ");
            }
            return "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Calibri;}}" + body + "}";
        }

        [GeneratedRegex(@"<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
        private static partial Regex BodyRegex();

        [GeneratedRegex(@"<br\s*/?>|</(p|div|li|h[1-6]|tr)>", RegexOptions.IgnoreCase)]
        private static partial Regex BreakRegex();

        [GeneratedRegex(@"<[^>]*>|<!--.*?-->", RegexOptions.Singleline)]
        private static partial Regex TagRegex();

        [GeneratedRegex(@"\\([a-zA-Z]+)(-?\d+)? ?")]
        private static partial Regex ControlRegex();
    }
}

namespace DevExpress.XtraRichEdit.Export
{
    public class RtfDocumentExporterOptions
    {
        public RtfCompatibilityOptions Compatibility { get; } = new();
        public Rtf.ExportFinalParagraphMark ExportFinalParagraphMark { get; set; } = Rtf.ExportFinalParagraphMark.Always;
        public bool ExportTheme { get; set; }
    }

    public class RtfCompatibilityOptions
    {
        public RtfRunBackColorExportMode BackColorExportMode { get; set; }
    }

    /// <summary>Colours are not kept by this stand-in; the mode is taken and has no effect.</summary>
    public enum RtfRunBackColorExportMode
    {
        Both,
    }

    public class HtmlDocumentExporterOptions
    {
    }
}

namespace DevExpress.XtraRichEdit.Export.Rtf
{
    public enum ExportFinalParagraphMark
    {
        Always,
        Never,
    }
}

namespace DevExpress.Office.Services
{
    public interface IUriProvider
    {
        string CreateCssUri(string rootUri, string styleText, string relativeUri);
        string CreateImageUri(string rootUri, Utils.OfficeImage image, string relativeUri);
    }
}

namespace DevExpress.Office.Utils
{
    public class OfficeImage
    {
        public string Uri { get; set; } = string.Empty;
    }
}
