// Stand-in for the document model of the DevExpress WPF rich text editor (RichEditControl.Document): the
// editor's text with caret, selection, ranges and HTML insertion over the WPF RichTextBox, the default
// font, and the first section's page and margins (left and right margins pad the page).
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DevExpress.Drawing.Printing
{
    public enum DXPaperKind { Custom, Letter, Legal, A4 }
}

namespace DevExpress.Office
{
    public enum DocumentUnit { Document, Inch, Millimeter, Centimeter, Point }
}

namespace DevExpress.Xpf.RichEdit
{
    /// <summary>A character offset into the document's text.</summary>
    public sealed class DocumentPosition(int offset)
    {
        public int ToInt() => offset;
    }

    public sealed class DocumentRange(int start, int length)
    {
        public DocumentPosition Start { get; } = new(start);
        public DocumentPosition End { get; } = new(start + length);
        public int Length => length;
    }

    public sealed class CharacterProperties(RichTextBox box)
    {
        public string FontName
        {
            get => box.FontFamily.Source;
            set => box.FontFamily = new FontFamily(value);
        }

        /// <summary>In points.</summary>
        public float FontSize
        {
            get => (float)(box.FontSize * 72 / 96);
            set => box.FontSize = value * 96 / 72.0;
        }
    }

    public sealed class SectionPage
    {
        /// <summary>
        /// PaperKind and Landscape are only stored here and do not change the editor's layout,
        /// unlike DevExpress where they set the section's page.
        /// </summary>
        public DevExpress.Drawing.Printing.DXPaperKind PaperKind { get; set; } = DevExpress.Drawing.Printing.DXPaperKind.Letter;
        public bool Landscape { get; set; }
    }

    public sealed class SectionMargins(RichEditDocument document)
    {
        float left, right;

        public float Left { get => left; set { left = value; document.ApplyMargins(); } }
        public float Right { get => right; set { right = value; document.ApplyMargins(); } }
    }

    public sealed class Section
    {
        internal Section(RichEditDocument document) => Margins = new SectionMargins(document);

        public SectionPage Page { get; } = new();
        public SectionMargins Margins { get; }
    }

    public sealed class RichEditDocument
    {
        readonly RichTextBox box;

        internal RichEditDocument(RichTextBox box)
        {
            this.box = box;
            DefaultCharacterProperties = new CharacterProperties(box);
            Sections = [new Section(this)];
        }

        public CharacterProperties DefaultCharacterProperties { get; }
        public IReadOnlyList<Section> Sections { get; }
        public DevExpress.Office.DocumentUnit Unit { get; set; } = DevExpress.Office.DocumentUnit.Document;

        string Text => new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Text;

        public DocumentPosition CaretPosition =>
            new(new TextRange(box.Document.ContentStart, box.CaretPosition).Text.Length);

        public DocumentRange Selection
        {
            get
            {
                var start = new TextRange(box.Document.ContentStart, box.Selection.Start).Text.Length;
                return new DocumentRange(start, box.Selection.Text.Length);
            }
            set => box.Selection.Select(Pointer(value.Start.ToInt()), Pointer(value.End.ToInt()));
        }

        public DocumentRange CreateRange(int start, int length) => new(start, length);

        public string GetText(DocumentRange range)
        {
            var text = Text;
            var start = Math.Min(range.Start.ToInt(), text.Length);
            return text.Substring(start, Math.Min(range.Length, text.Length - start));
        }

        /// <summary>Inserts the HTML's text (tags dropped, entities decoded) and returns its range.</summary>
        public DocumentRange InsertHtmlText(DocumentPosition position, string html)
        {
            var text = WebUtility.HtmlDecode(Regex.Replace(
                Regex.Replace(html ?? "", @"<\s*(br|/p|/div|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase), @"<[^>]*>", ""));
            // Only the decoded text is inserted, with the HTML formatting dropped, unlike
            // DevExpress, which inserts formatted content.
            Pointer(position.ToInt()).InsertTextInRun(text);
            return new DocumentRange(position.ToInt(), text.Length);
        }

        /// <summary>The insertion point the given number of characters in.</summary>
        TextPointer Pointer(int offset)
        {
            var pointer = box.Document.ContentStart;
            while (new TextRange(box.Document.ContentStart, pointer).Text.Length < offset &&
                   pointer.GetNextInsertionPosition(LogicalDirection.Forward) is { } next)
                pointer = next;
            return pointer;
        }

        internal void ApplyMargins()
        {
            // Only Inch is converted, at 96 pixels each; every other unit, Document included, is
            // taken as pixels, whereas a DevExpress document unit is 1/300 inch.
            var perUnit = Unit == DevExpress.Office.DocumentUnit.Inch ? 96.0 : 1.0;
            var pad = box.Document.PagePadding;
            box.Document.PagePadding = new System.Windows.Thickness(Sections[0].Margins.Left * perUnit, pad.Top, Sections[0].Margins.Right * perUnit, pad.Bottom);
        }
    }
}
