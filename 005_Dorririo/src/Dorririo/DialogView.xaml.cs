/*
 * Code-behind for a WPF UserControl that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace DorriRio
{
    public partial class DialogView : UserControl
    {
        public DialogView()
        {
            InitializeComponent();
            
        }

    }
}
