using System.Windows.Controls;

namespace DorriRio
{
    /// <summary>
    /// Interaction logic for NewItemDialogView.xaml
    /// </summary>
    public partial class NewItemDialogView : UserControl
    {
        public NewItemDialogView()
        {
            // Loads the dialog's XAML markup; the dialog has no code-behind logic of its own.
            InitializeComponent();
        }
    }
}
