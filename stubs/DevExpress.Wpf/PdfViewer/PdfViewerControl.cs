// Stand-in for DevExpress.Xpf.PdfViewer.PdfViewerControl (DevExpress WPF PDF viewer). No PDF renderer is at
// hand, so it holds the document's bytes, names the document and its page count, and saves the bytes back.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/pdf", "DevExpress.Xpf.PdfViewer")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/pdf", "dxpdf")]

namespace DevExpress.Xpf.PdfViewer
{
    public class PdfViewerControl : Control
    {
        /// <summary>
        /// The control shows only this text block naming the document, its page count and current
        /// page; unlike the DevExpress viewer it draws no pages.
        /// </summary>
        readonly TextBlock info = new() { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
        byte[] data;
        string name;
        int currentPage;

        public PdfViewerControl()
        {
            AddVisualChild(info);
            AddLogicalChild(info);
            Show();
        }

        protected override int VisualChildrenCount => 1;
        protected override System.Windows.Media.Visual GetVisualChild(int index) => info;

        protected override Size MeasureOverride(Size constraint)
        {
            info.Measure(constraint);
            return info.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            info.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(nameof(DocumentSource), typeof(object),
            typeof(PdfViewerControl), new PropertyMetadata(null, (d, e) => ((PdfViewerControl)d).Load(e.NewValue)));

        /// <summary>A file path, a stream or the bytes of a PDF; null closes the document.</summary>
        public object DocumentSource
        {
            get => GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }

        /// <summary>The open document's bytes, or null when none is open.</summary>
        public object Document => data;

        public int PageCount { get; private set; }

        /// <summary>1-based, kept within the pages.</summary>
        public int CurrentPageNumber
        {
            get => currentPage;
            set
            {
                currentPage = PageCount == 0 ? 0 : Math.Clamp(value, 1, PageCount);
                Show();
            }
        }

        public void OpenDocument(string path) => DocumentSource = path;

        public void OpenDocument(Stream stream) => DocumentSource = stream;

        public void SaveDocument(string path)
        {
            if (data != null)
                File.WriteAllBytes(path, data);
        }

        public void SaveDocument(Stream stream)
        {
            if (data != null)
                stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The page count is found by matching page objects in the raw bytes, not by parsing the
        /// PDF as DevExpress does, so pages held inside compressed object streams are not counted.
        /// </summary>
        void Load(object source)
        {
            switch (source)
            {
                case string path:
                    data = File.ReadAllBytes(path);
                    name = Path.GetFileName(path);
                    break;
                case Stream stream:
                    using (var copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        data = copy.ToArray();
                    }
                    name = "document";
                    break;
                case byte[] bytes:
                    data = bytes;
                    name = "document";
                    break;
                default:
                    data = null;
                    name = null;
                    break;
            }
            // Page objects are "/Type /Page" dictionaries (not "/Pages").
            PageCount = data == null ? 0 : Regex.Matches(Encoding.Latin1.GetString(data), @"/Type\s*/Page(?![a-zA-Z])").Count;
            currentPage = PageCount == 0 ? 0 : 1;
            Show();
        }

        void Show() => info.Text = data == null
            ? "No document"
            : $"PDF document {name}: {PageCount} page(s), page {currentPage}. (No PDF renderer in this build.)";
    }
}
