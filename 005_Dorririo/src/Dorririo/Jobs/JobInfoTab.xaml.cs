/*
 * Code-behind for the job info tab. Its one handler removes a History<decimal> row from the bound
 * job's percent-complete history, and does nothing if the row, view model or job is missing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorriRio.Tools;
using Cards.Documents;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Interaction logic for JobInfoTab.xaml
	/// </summary>
	public partial class JobInfoTab : UserControl
	{
		public JobInfoTab()
		{
			InitializeComponent();
		}

		private void PercentHistoryButton_DeleteRequest(object obj)
		{
			if (obj is not History<decimal> checkRow)
				return;
			if (DataContext is not JobInfoViewModel vm)
				return;
			vm.Job?.PercentCompleteHistory.Remove(checkRow);
		}
	}
}
