/*
 * Loads an attachment's data when the view is given an AttachmentVM that hasn't loaded yet. The
 * constructor hooks DataContextChanged, and the handler awaits ILoadAttachmentsEX.LoadAttachment.
 */
namespace DorriRio.Attachments
{
    using System.Windows;
    using System.Windows.Controls;
    using Cards.Documents;
    using DorriRio.Tasks;

    public partial class PopoutAttachmentView : UserControl
    {
        public PopoutAttachmentView()
        {
            InitializeComponent();

            DataContextChanged += PopoutAttachmentView_DataContextChanged;
        }

        private async void PopoutAttachmentView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataLoaded check skips the load when the same loaded attachment becomes the
            // context again.
            if (DataContext is AttachmentVM av && !av.DataLoaded)
            {
                await ILoadAttachmentsEX.LoadAttachment(av);
            }
        }
    }
}
