using System.Windows.Controls;

namespace DorriRio.Jobs
{
	/// <summary>
	/// The schedule of values of a job (SOVTakeoffViewModel): the children of the current SOV item
	/// in an edit list, with the view model's navigation and create commands.
	/// </summary>
	public partial class SOVTakeoffView : UserControl
	{
		public SOVTakeoffView()
		{
			InitializeComponent();
		}

		public void DeselectChildren()
		{
			sovList.SelectedItem = null;
			sovList.Selection.Clear();
		}
	}
}
