using System.Text;
using System.Windows;
using System.Windows.Controls;

using Cards.Documents;

namespace DorriRio.Tasks
{
    /// <summary>
    /// Interaction logic for SelectedAttachmentView.xaml
    /// </summary>
    public partial class SelectedAttachmentView : UserControl
    {
        public SelectedAttachmentView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// This is registered under the name "AttachmentType" but stored in the MyPropertyProperty
        /// field. The default is Image. A change rebuilds the viewer, as a ByteData change does.
        /// </summary>
        public AttachmentType AttachmentType
        {
            get { return (AttachmentType)GetValue(MyPropertyProperty); }
            set { SetValue(MyPropertyProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AttachmentType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MyPropertyProperty =
            DependencyProperty.Register("AttachmentType", typeof(AttachmentType), typeof(SelectedAttachmentView),
            new PropertyMetadata(AttachmentType.Image, ByteDataChanged));


        public byte[] ByteData
        {
            get { return (byte[])GetValue(ByteDataProperty); }
            set { SetValue(ByteDataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ByteData.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ByteDataProperty =
            DependencyProperty.Register("ByteData", typeof(byte[]), typeof(SelectedAttachmentView),
            new PropertyMetadata(null, ByteDataChanged));

        /// <summary>
        /// A ByteData or AttachmentType change rebuilds the viewer, so the two may be set in either
        /// order.
        /// </summary>
        private static void ByteDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectedAttachmentView sav)
            {
                sav.UpdateContentViewer();
            }
        }

        private void UpdateContentViewer()
        {
            switch (AttachmentType)
            {
                // A PDF, or a file holding one (an imported contract), goes to the PDF viewer, any
                // other file shows as text, and every picture type shares the image viewer. Each
                // change builds a new viewer that replaces the previous content.
                case AttachmentType.PDF:
                case AttachmentType.File when ByteData is [(byte)'%', (byte)'P', (byte)'D', (byte)'F', ..]:
                    PdfViewer pdf = new PdfViewer();
                    pdf.PdfData = ByteData;
                    contentswitcher.Content = pdf;
                    break;
                case AttachmentType.File:
                    contentswitcher.Content = new TextBox
                    {
                        Text = Encoding.UTF8.GetString(ByteData ?? []),
                        IsReadOnly = true,
                        TextWrapping = TextWrapping.Wrap,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    };
                    break;
                default:
                    ImageViewer iv = new ImageViewer();
                    iv.ImageData = ByteData;
                    contentswitcher.Content = iv;
                    break;
            }

        }
    }
}
