using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Interaction logic for StandardJobRequirementsView.xaml
	/// </summary>
	public partial class StandardJobRequirementsView : UserControl
	{
		/// <summary>
		/// All behaviour comes from the bound StandardJobRequirementsViewModel.
		/// </summary>
		public StandardJobRequirementsView()
		{
			InitializeComponent();
		}
	}
}
