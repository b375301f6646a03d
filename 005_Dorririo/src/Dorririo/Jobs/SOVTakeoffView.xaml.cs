using System;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;
using Cards.Documents;
using DorriRio.Shell;

namespace DorriRio.Jobs
{
	/// <summary>
	/// The schedule of values of a job (SOVTakeoffViewModel): the job's SOV tree, and the children
	/// of the current SOV item in an edit list, with the view model's navigation and create commands.
	/// </summary>
	public partial class SOVTakeoffView : UserControl
	{
		private IDisposable itemAddedSub;
		private IDisposable itemSelectedSub;

		public SOVTakeoffView()
		{
			DataContextChanged += SOVTakeoffView_DataContextChanged;
			InitializeComponent();
		}

		public void DeselectChildren()
		{
			sovList.SelectedItem = null;
			sovList.Selection.Clear();
		}

		/// <summary>
		/// As JobTakeoffView: new items are activated in the list and the current item is shown in the tree.
		/// </summary>
		private void SOVTakeoffView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			itemAddedSub?.Dispose();
			itemSelectedSub?.Dispose();
			if (e.NewValue is SOVTakeoffViewModel viewModel)
			{
				itemAddedSub = viewModel.ItemAdded.Subscribe(item => sovList.ActivateItem(item));
				itemSelectedSub = viewModel.ItemSelected.Subscribe(item => SelectItemPath(item));
			}
		}

		/// <summary>
		/// Deferred to ApplicationIdle so the tree has finished updating before the path is brought into view.
		/// </summary>
		void SelectItemPath(IHaveParent item)
		{
			ILocator loc = (DataContext as IHaveLocator)?.Locator;
			string path = item.PathName;
			for (var p = SOV_EX.Parent(item, loc) as IHaveParent; p != null; p = SOV_EX.Parent(p, loc) as IHaveParent)
				path = p.PathName + "\\" + path;
			Dispatcher.Invoke(() => sovTree.BringPathIntoView(path), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// A node chosen in the tree becomes the current item, whose children the list shows.
		/// </summary>
		private void sovTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (DataContext is SOVTakeoffViewModel vm && e.NewValue is IDocumentVM item)
				vm.CurrentItem = item;
		}
	}
}
