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
        /// field. The default is Image.
        /// </summary>
        public AttachmentType AttachmentType
        {
            get { return (AttachmentType)GetValue(MyPropertyProperty); }
            set { SetValue(MyPropertyProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AttachmentType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MyPropertyProperty =
            DependencyProperty.Register("AttachmentType", typeof(AttachmentType), typeof(SelectedAttachmentView),
            new PropertyMetadata(AttachmentType.Image));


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
        /// Only a ByteData change rebuilds the viewer. Changing AttachmentType alone does not, so
        /// set AttachmentType before ByteData.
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
                // Photo and Image share the image viewer. Every other type goes to the PDF viewer.
                // Each change builds a new viewer that replaces the previous content.
                case AttachmentType.Photo or AttachmentType.Image:
                    ImageViewer iv = new ImageViewer();
                    iv.ImageData = ByteData;
                    contentswitcher.Content = iv;
                    break;
                default:
                    PdfViewer pdf = new PdfViewer();
                    pdf.PdfData = ByteData;
                    contentswitcher.Content = pdf; ;
                    break;
            }

        }
    }
}
