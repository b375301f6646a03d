// Stand-in for DevExpress.Xpf.RichEdit.RichEditControl and HtmlToContentConverter (DevExpress WPF rich text
// editor): a WPF RichTextBox whose Content is RTF text, or HTML kept as plain paragraphs.
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/richedit", "DevExpress.Xpf.RichEdit")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/richedit", "dxre")]

namespace DevExpress.Xpf.RichEdit
{
    /// <summary>
    /// Unlike the DevExpress editor, this control keeps RTF through the WPF RichTextBox but reads
    /// HTML as plain paragraphs, so HTML formatting, images and tables are lost and written back as
    /// bare p elements.
    /// </summary>
    public class RichEditControl : Control
    {
        readonly RichTextBox box = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        bool loading;
        bool contentIsRtf;

        public RichEditControl()
        {
            AddVisualChild(box);
            AddLogicalChild(box);
            Document = new RichEditDocument(box);
            box.TextChanged += (_, _) =>
            {
                if (loading)
                    return;
                ContentChanged?.Invoke(this, EventArgs.Empty);
                loading = true;
                SetCurrentValue(ContentProperty, contentIsRtf ? SimpleHtml.ToRtf(box.Document) : SimpleHtml.FromDocument(box.Document));
                loading = false;
            };
        }

        protected override int VisualChildrenCount => 1;
        protected override System.Windows.Media.Visual GetVisualChild(int index) => box;

        protected override Size MeasureOverride(Size constraint)
        {
            box.Measure(constraint);
            return box.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            box.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object),
            typeof(RichEditControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RichEditControl)d).Load(e.NewValue)));

        /// <summary>The document: RTF text (starting "{\rtf"), or HTML.</summary>
        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public event EventHandler DocumentLoaded;

        /// <summary>Raised on every edit of the text (not when Content loads it).</summary>
        public event EventHandler ContentChanged;

        public RichEditDocument Document { get; }

        /// <summary>The selected text.</summary>
        public string Selection => box.Selection.Text;

        void Load(object content)
        {
            if (loading)
                return;
            loading = true;
            var text = content as string ?? (content is byte[] bytes ? Encoding.UTF8.GetString(bytes) : content?.ToString() ?? "");
            contentIsRtf = text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal);
            box.Document = contentIsRtf ? SimpleHtml.FromRtf(text) : SimpleHtml.ToDocument(text);
            loading = false;
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The editor's content is the HTML itself, so both directions hand the text through.
    /// </summary>
    public class HtmlToContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value as string ?? "";

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            value as string ?? (value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : value?.ToString() ?? "");
    }

    /// <summary>
    /// HTML read as paragraphs of plain text (block tags and line breaks start a paragraph, other tags are
    /// dropped, entities decoded), and written back as one &lt;p&gt; per paragraph.
    /// </summary>
    internal static class SimpleHtml
    {
        public static FlowDocument ToDocument(string html)
        {
            var doc = new FlowDocument();
            var text = Regex.Replace(html ?? "", @"<\s*(br|/p|/div|/li|/h[1-6]|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            foreach (var line in WebUtility.HtmlDecode(text).Replace("\r", "").Split('\n'))
                doc.Blocks.Add(new Paragraph(new Run(line)));
            while (doc.Blocks.Count > 1 && doc.Blocks.LastBlock is Paragraph p && new TextRange(p.ContentStart, p.ContentEnd).Text.Length == 0)
                doc.Blocks.Remove(p);
            return doc;
        }

        public static string FromDocument(FlowDocument doc)
        {
            var sb = new StringBuilder();
            foreach (var p in doc.Blocks.OfType<Paragraph>())
                sb.Append("<p>").Append(WebUtility.HtmlEncode(new TextRange(p.ContentStart, p.ContentEnd).Text)).Append("</p>");
            return sb.ToString();
        }

        public static FlowDocument FromRtf(string rtf)
        {
            var doc = new FlowDocument();
            using var stream = new MemoryStream(Encoding.ASCII.GetBytes(rtf));
            new TextRange(doc.ContentStart, doc.ContentEnd).Load(stream, DataFormats.Rtf);
            return doc;
        }

        public static string ToRtf(FlowDocument doc)
        {
            using var stream = new MemoryStream();
            new TextRange(doc.ContentStart, doc.ContentEnd).Save(stream, DataFormats.Rtf);
            return Encoding.ASCII.GetString(stream.ToArray());
        }
    }
}
