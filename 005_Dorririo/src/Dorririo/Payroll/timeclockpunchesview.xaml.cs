/*
 * Code-behind that only loads the time clock punches view's XAML.
 */
using System.Windows.Controls;

namespace DorriRio.Payroll
{
	public partial class TimeClockPunchesView : UserControl
	{
		public TimeClockPunchesView()
		{
			this.InitializeComponent();
		}
	}
}
