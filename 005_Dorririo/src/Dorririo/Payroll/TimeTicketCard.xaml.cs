using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorriRio.Payroll
{
	/// <summary>
	/// Interaction logic for TimeTicketCard.xaml
	/// </summary>
	public partial class TimeTicketCard : UserControl
	{
		/// <summary>
		/// Card for one ticket. Its list binds to the ticket's EmployeeTickets through the
		/// inherited DataContext.
		/// </summary>
		public TimeTicketCard()
		{
			this.InitializeComponent();
		}
	}
}
