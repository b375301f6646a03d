/*
 * Code-behind for the time ticket edit control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DorriRio.Payroll
{
    public partial class EditTimeTicketView : UserControl
    {
        public EditTimeTicketView()
        {
            InitializeComponent();
        }
    }
}
