/*
 * Code-behind that passes user actions in a search view to the HomeViewModel held in a
 * DataContext. Menu toggles set which document types the search covers. Edit, takeoff and folder
 * actions unwrap a SearchWrapper and call the matching Open method for the item's interface type.
 * Remove and copy actions find the enclosing ReadView with FindVisualParentFromPopup and check
 * that ReadView's DataContext, not this control's.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.UI.Tools;
using DorriRio.Tools;

namespace DorriRio.Shell;

public partial class HomeSearch : UserControl
{
	public HomeSearch()
	{
		InitializeComponent();
	}

	private void SearchTypeClick(object sender, RoutedEventArgs e)
	{
		// Nothing changes when the view model has no Settings object.
		if (sender is not MenuItem item || DataContext is not HomeViewModel vm || vm.Settings == null)
			return;

		bool isChecked = item.IsChecked;
		// The menu item's Tag picks the flag to set; a null Tag or one that matches no case
		// changes nothing.
		switch (item.Tag as string)
		{
			case "Jobs": vm.Settings.SearchJobs = isChecked; break;
			case "Bids": vm.Settings.SearchBids = isChecked; break;
			case "Scopes": vm.Settings.SearchScopes = isChecked; break;
			case "POs": vm.Settings.SearchPOs = isChecked; break;
			case "Shippers": vm.Settings.SearchShippers = isChecked; break;
			case "WOs": vm.Settings.SearchWOs = isChecked; break;
		}
	}

	private void ReadView_RequestEditItem(object obj)
	{
		// Unwraps search results so the type switch below sees the document itself.
		if (obj is SearchWrapper wrapper)
		{
			obj = wrapper.Item;
		}

		if (DataContext is not HomeViewModel vm)
			return;

		// The first matching case wins, so an object that is both IJob and IBid opens as a job.
		switch (obj)
		{
			case IJob job: vm.OpenJob(job); break;
			case IBid bid: vm.OpenBid(bid); break;
			case IPurchaseOrder po: vm.OpenPO(po); break;
			case IWorkOrder wo: vm.OpenWO(wo); break;
			case IShipper shipper: vm.OpenShipper(shipper); break;
			case IWorkScope scope: vm.OpenScope(scope); break;
		}
	}

	private void takeoff_click(object sender, RoutedEventArgs e)
	{
		if (sender is not Button button)
			return;

		if (button.DataContext is not SearchWrapper wrapper)
			return;

		// Takeoff applies only to jobs; other items are ignored.
		if (wrapper.Item is not IJob job)
			return;

		if (DataContext is not HomeViewModel vm)
			return;

		vm.OpenJobTakeoff(job);
	}

	private void folder_click(object sender, RoutedEventArgs e)
	{
		if (sender is not Button button)
			return;

		if (button.DataContext is not SearchWrapper wrapper)
			return;

		if (DataContext is not HomeViewModel vm)
			return;

		// The two checks run independently, so an item that implements both interfaces opens both
		// folders.
		if (wrapper.Item is IJob job)
			vm.OpenJobFolder(job);

		if (wrapper.Item is IBid bid)
			vm.OpenBidFolder(bid);
	}

	private void RemoveItem(object sender, RoutedEventArgs e)
	{
		if (sender is not FrameworkElement element)
			return;

		var popup = element.FindVisualParentFromPopup<ReadView>();
		if (popup is null)
			return;

		// The view model is taken from the ReadView, not from this control.
		if (popup.DataContext is not HomeViewModel vm)
			return;

		if (element.DataContext is not SearchWrapper wrapper)
			return;
		vm.RemoveSelection(wrapper);
	}

	private void CopyJobInfoClick(object sender, RoutedEventArgs e)
	{
		if (sender is not FrameworkElement element)
			return;

		var popup = element.FindVisualParentFromPopup<ReadView>();
		if (popup is null)
			return;

		if (popup.DataContext is not HomeViewModel)
			return;

		if (element.DataContext is not SearchWrapper wrapper)
			return;

		if (wrapper.Item is IJob job)
			ClipboardEX.CopyJobInfoToClipboard(job);

		if (wrapper.Item is IBid bid)
			ClipboardEX.CopyJobInfoToClipboard(bid);
	}
}
