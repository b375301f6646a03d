/*
 * Shows a tree node by loading a DataTemplate resource chosen by the type of the node's
 * DataContext, and shows an empty TextBlock for any other type. The context-menu handlers find the
 * SOVTakeoffViewModel higher in the logical tree and ask it, or a JobViewModel it creates, to
 * refresh and recalculate the schedule of values.
 */
using DorriRio.Shell;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Interaction logic for SOVTreeItem.xaml
	/// </summary>
	public partial class SOVTreeItem : UserControl
	{
		public SOVTreeItem()
		{
			InitializeComponent();
			DataContextChanged += SOVTreeItem_DataContextChanged;
		}

		private void SOVTreeItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement content;
			// The first matching interface wins, so an object that implements more than one of
			// these gets the earliest template listed.
			switch (e.NewValue)
			{
				case IJob job:
					content = GetContent("JobTreeItem"); break;
				case IJobSOV jobSov:
					content = GetContent("JobSOVTreeItem"); break;
				case ISOVPrice price:
					content = GetContent("SOVPriceTreeItem"); break;
				case ISOVGroup group:
					content = GetContent("SOVGroupTreeItem"); break;
				case ISOVPart part:
					content = GetContent("SOVPartTreeItem"); break;
				default:
					content = GetContent(""); break;
			}
			Content = content;
		}

		FrameworkElement GetContent(string resource)
		{
			// An empty name skips the lookup. FindResource throws when the key is missing, and the
			// result is null when the template's root is not a FrameworkElement.
			if (resource.NotEmpty())
			{
				if (FindResource(resource) is DataTemplate dataTemplate)
					return dataTemplate.LoadContent() as FrameworkElement;
			}
			return new TextBlock();
		}

		/// <summary>
		/// The menu item's data context is the tree node, and the takeoff view model is the data context
		/// of the view that holds the tree; either missing does nothing.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem menuItem)
			{
				if (menuItem.DataContext is IJobSOV jobSov)
				{
					if (this.FindLogicalDataContext<SOVTakeoffViewModel>() is SOVTakeoffViewModel viewModel)
					{
						viewModel.RefreshSOVRecalculate(jobSov);
					}
				}
			}
		}

		private void RefreshJobSOV_Click(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem menuItem)
			{
				if (menuItem.DataContext is IJob job)
				{
					if (this.FindLogicalDataContext<SOVTakeoffViewModel>() is SOVTakeoffViewModel viewModel)
					{
						JobViewModel jobViewModel = viewModel.NewJobViewModel(job);
						
						// When the menu item can reach the view model, the refresh task runs under
						// Busy; otherwise it is started without being awaited.
						if (VisualTreeEX.FindLogicalDataContext<SOVTakeoffViewModel>(menuItem) is SOVTakeoffViewModel model)
						{
							model.Busy(jobViewModel.RefreshSOVRecalculate());
						}
						else
						{
							jobViewModel.RefreshSOVRecalculate();
						}
					}
				}
			}
		}
	}
}
