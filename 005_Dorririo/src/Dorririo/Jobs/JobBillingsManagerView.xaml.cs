/*
 * Code-behind for a WPF user control; the constructor just builds the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Interaction logic for JobBillingsManagerView.xaml
	/// </summary>
	public partial class JobBillingsManagerView : UserControl
	{
		public JobBillingsManagerView()
		{
			this.InitializeComponent();
		}
	}
}
