// Stand-in for Telerik.Windows.Controls.RadRichTextBox, Telerik.Windows.Documents.Model.RadDocument and
// Telerik.Windows.Documents.FormatProviders.Html.HtmlDataProvider (Telerik UI for WPF RichTextBox): a WPF
// RichTextBox; the HTML provider reads HTML as plain paragraphs and writes one <p> per paragraph.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Model;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Documents.FormatProviders.Html")]

namespace Telerik.Windows.Controls
{
    public class RadRichTextBox : RichTextBox
    {
        RadDocument document;

        public RadRichTextBox()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            document = new RadDocument(base.Document);
        }

        /// <summary>The document shown; setting it replaces the content.</summary>
        public new RadDocument Document
        {
            get => document;
            set
            {
                document = value ?? new RadDocument(new FlowDocument());
                base.Document = document.FlowDocument;
            }
        }

        public void ToggleBold() => EditingCommands.ToggleBold.Execute(null, this);
        public void ToggleItalic() => EditingCommands.ToggleItalic.Execute(null, this);
        public void ToggleUnderline() => EditingCommands.ToggleUnderline.Execute(null, this);
    }
}

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument
    {
        public RadDocument() : this(new FlowDocument())
        {
        }

        internal RadDocument(FlowDocument flowDocument) => FlowDocument = flowDocument;

        internal FlowDocument FlowDocument { get; }
    }
}

namespace Telerik.Windows.Documents.Commands
{
    internal static class Namespace
    {
    }
}

namespace Telerik.Licensing
{
    internal static class Namespace
    {
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    /// <summary>
    /// Keeps Html and the RichTextBox's document in step both ways.
    /// </summary>
    public class HtmlDataProvider : FrameworkElement
    {
        bool syncing;

        public static readonly DependencyProperty RichTextBoxProperty = DependencyProperty.Register(nameof(RichTextBox),
            typeof(RadRichTextBox), typeof(HtmlDataProvider), new PropertyMetadata(null, (d, e) => ((HtmlDataProvider)d).Attach((RadRichTextBox)e.OldValue, (RadRichTextBox)e.NewValue)));

        public RadRichTextBox RichTextBox
        {
            get => (RadRichTextBox)GetValue(RichTextBoxProperty);
            set => SetValue(RichTextBoxProperty, value);
        }

        public static readonly DependencyProperty HtmlProperty = DependencyProperty.Register(nameof(Html), typeof(string),
            typeof(HtmlDataProvider), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((HtmlDataProvider)d).ShowHtml()));

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        void Attach(RadRichTextBox old, RadRichTextBox box)
        {
            if (old != null)
                old.TextChanged -= OnTextChanged;
            if (box != null)
            {
                box.TextChanged += OnTextChanged;
                ShowHtml();
            }
        }

        void ShowHtml()
        {
            if (syncing || RichTextBox == null)
                return;
            syncing = true;
            var doc = new RadDocument();
            var text = Regex.Replace(Html ?? "", @"<\s*(br|/p|/div|/li|/h[1-6]|/tr)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            foreach (var line in WebUtility.HtmlDecode(text).Replace("\r", "").TrimEnd('\n').Split('\n'))
                doc.FlowDocument.Blocks.Add(new Paragraph(new Run(line)));
            RichTextBox.Document = doc;
            syncing = false;
        }

        /// <summary>
        /// Only each paragraph's plain text goes back into Html, so bold, italic and underline set
        /// with the toggles never reach it, whereas Telerik's HtmlDataProvider exports formatting.
        /// </summary>
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (syncing)
                return;
            syncing = true;
            var sb = new StringBuilder();
            foreach (var p in RichTextBox.Document.FlowDocument.Blocks.OfType<Paragraph>())
                sb.Append("<p>").Append(WebUtility.HtmlEncode(new TextRange(p.ContentStart, p.ContentEnd).Text)).Append("</p>");
            SetCurrentValue(HtmlProperty, sb.ToString());
            syncing = false;
        }
    }
}
