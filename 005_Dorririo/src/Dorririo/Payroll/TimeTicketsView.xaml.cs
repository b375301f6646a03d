/*
 * Code-behind for the weekly tickets view that turns a double-click on a scheduler item into an
 * edit dialog.
 */
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.Documents;
using Calteto.Repository;

namespace DorriRio.Payroll
{
	/// <summary>
	/// Interaction logic for TimeTicketsView.xaml
	/// </summary>
	public partial class TimeTicketsView : UserControl
	{
		public TimeTicketsView()
		{
			this.InitializeComponent();
		}

		void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{

		}
		void Scheduler_ItemDoubleClicked(ISchedulerItem obj)
		{
			var vm = this.DataContext as TimeTicketsViewModel;
			if (vm != null)
			{
				// Only TimeTicket items are edited, and only under a TimeTicketsViewModel; the
				// dialog callback then passes the ticket to UpdateCard.
				if (obj is TimeTicket t)
				{
					vm.EditTicket(t, (evm) =>
					{
						vm.UpdateCard(t);
					});
				}
			}
		}
	}
}
