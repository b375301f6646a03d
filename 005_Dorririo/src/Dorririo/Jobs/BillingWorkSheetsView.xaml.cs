/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Interaction logic for BillingWorkSheetsView.xaml
	/// </summary>
	public partial class BillingWorkSheetsView : UserControl
	{
		public BillingWorkSheetsView()
		{
			this.InitializeComponent();
		}
	}
}
