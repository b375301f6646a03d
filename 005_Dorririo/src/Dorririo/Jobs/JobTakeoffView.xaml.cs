/*
 * Code-behind for a takeoff screen with a tree (treeList) and a list (takeoffList) whose
 * DataContext is a JobTakeoffViewModel. Each time the DataContext changes, the view drops its
 * subscriptions to the old view model and subscribes to the new model's ItemAdded and ItemSelected
 * streams. Added items are then activated in the list, and selected items are revealed in the tree
 * through a backslash-joined path built from their parents. Button, drop, edit and double-click
 * handlers cast DataContext to JobTakeoffViewModel, do nothing when the cast fails, and pass the
 * list selection or the chosen item to the view model. Report menu handlers work out which items
 * to print from the selection, the current item or the current item's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Calteto.Tools;
using Calteto.Repository;
using Calteto.UI.Tools;
using Cards.Documents;
using Cards.Reports;
using DorriRio.Shell;

namespace DorriRio.Jobs
{

	/// <summary>
	/// Interaction logic for JobTakeoffView.xaml
	/// </summary>
	public partial class JobTakeoffView : UserControl
	{
		/// <summary>
		/// Held so they can be disposed when the DataContext changes; otherwise a replaced view
		/// model would keep activating and scrolling this view.
		/// </summary>
		private IDisposable itemAddedSub;
		private IDisposable itemSelectedSub;

		public JobTakeoffView()
		{
			// Hooked before InitializeComponent so that a DataContext assigned while the XAML
			// loads also sets up the subscriptions.
			DataContextChanged += JobTakeoffView_DataContextChanged;
			InitializeComponent();
		}

		public void DeselectChildren()
		{
			takeoffList.SelectedItem = null;
			takeoffList.Selection.Clear();
		}

		private void JobTakeoffView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The null-conditional calls cover the first change, when nothing has been subscribed
			// yet.
			this.itemAddedSub?.Dispose();
			this.itemSelectedSub?.Dispose();

			if (e.NewValue is JobTakeoffViewModel viewModel)
			{
				this.itemAddedSub = viewModel.ItemAdded.Subscribe(item => ActivateItem(item));
				this.itemSelectedSub = viewModel.ItemSelected.Subscribe(item => SelectItemPath(item));
			}
		}

		void ActivateItem(IJobItem item)
		{
			takeoffList.ActivateItem(item);
		}

		void ActivateItem(IJobItem item, string property)
		{
			takeoffList.ActivateItem(item, property);
		}

		/// <summary>
		/// Null when the DataContext does not implement IHaveLocator, and that null is passed to
		/// the parent lookups in GetPath.
		/// </summary>
		ILocator Locator => (DataContext as IHaveLocator)?.Locator;

		private void MovePartPrevious_Click(object sender, RoutedEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewMode)
			{
				if (takeoffList.SelectedItem is IJobItem item)
				{
					viewMode.MovePartPrevious(item);
					// ReSort shows the part's new position, and the part is then selected again so
					// the moved part is still the selected item.
					takeoffList.ReSort();
					takeoffList.SelectedItem = item;
				}
			}
		}

		private void MovePartNext_Click(object sender, RoutedEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewMode)
			{
				if (takeoffList.SelectedItem is IJobItem item)
				{
					viewMode.MovePartNext(item);
					takeoffList.ReSort();
					takeoffList.SelectedItem = item;
				}
			}
		}

		private void Recalc_EditEnded(object sender, EventArgs e)
		{
			Recalc();
		}

		void Recalc()
		{
		}

		private void fob_checked(object sender, RoutedEventArgs e)
		{
			Recalc();
		}

		private void fob_unchecked(object sender, RoutedEventArgs e)
		{
			Recalc();
		}

		private void RadTreeView_Drop(object sender, DragEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				// Nothing is passed to the view model when the dropped data does not convert to a
				// sequence of attachments.
				if (e.Data.ConvertToAttachments(viewModel.Locator) is IEnumerable<Attachment> attachments)
				{
					viewModel.DropDrawings(attachments);
				}
			}
			// Set whether or not anything was imported, so the drop goes no further.
			e.Handled = true;
		}

		private void DeleteSelection(object sender, RoutedEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				IEnumerable<object> selection = this.takeoffList.Selection.GetSelectedItems();
				viewModel.DeleteSelection(selection);
			}
		}

		private void CopySelectionClick(object sender, RoutedEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				IEnumerable<object> selection = this.takeoffList.Selection.GetSelectedItems();
				viewModel.CopySelection(selection);
			}
		}

		private void takeoffDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Hit-tests the mouse position. When the hit is a Border, the data of its child is
			// used; otherwise the hit element's own data is used. Any other hit passes null, which
			// RaiseItemDoubleClick ignores.
			var relativePosition = e.GetPosition(this);
			var elementUnderMouse = (VisualTreeHelper.HitTest(this, relativePosition) as HitTestResult);
			if (elementUnderMouse.VisualHit is Border border)
			{
				if (border.Child is FrameworkElement f)
				{
					this.RaiseItemDoubleClick(f.DataContext);
					return;
				}
			}
			if (elementUnderMouse.VisualHit is FrameworkElement element)
			{
				this.RaiseItemDoubleClick(element.DataContext);
				return;
			}
			this.RaiseItemDoubleClick(null);
		}

		/// <summary>
		/// Prepends each ancestor's PathName while SOV_EX.Parent returns an IJobItem. For example,
		/// part "P1" in group "G" in job "J" gives "J\G\P1".
		/// </summary>
		public string GetPath(IJobItem item)
		{
			string path = item.PathName;
			for (var p = SOV_EX.Parent(item, Locator) as IJobItem; p != null; p = SOV_EX.Parent(p, Locator) as IJobItem)
			{
				path = p.PathName + "\\" + path;
			}
			return path;
		}

		/// <summary>
		/// Only objects that are both IJobItem and IDocumentVM open. A bidPart is excluded, so
		/// double-clicking a part neither changes the current item nor moves the tree.
		/// </summary>
		void RaiseItemDoubleClick(object data)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				if (data is IJobItem and IDocumentVM vm)
				{
					if (vm is bidPart)
					{
						return;
					}
					viewModel.CurrentItem = vm;
					SelectItemPath((IJobItem)vm);
				}
			}
		}

		void SelectItemPath(IJobItem item)
		{
			// Invoke runs the body on the UI thread and waits for it. ApplicationIdle priority
			// lets pending binding and layout work run before the tree is asked to bring the path
			// into view.
			this.Dispatcher.Invoke(() =>
			{
				var path = GetPath(item);
				this.treeList.BringPathIntoView(path);
			}, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		/// <summary>
		/// A node chosen in the tree becomes the current item, whose children the list shows.
		/// </summary>
		private void treeList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (DataContext is JobTakeoffViewModel vm && e.NewValue is IDocumentVM item)
			{
				vm.CurrentItem = item;
			}
		}

		private void ClearSelection_Click(object sender, RoutedEventArgs e)
		{
			DeselectChildren();
		}

		private void takeoffList_EditCommited(object sender, EditCommittedEventArgs args)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				// A status edit is pushed down to the children first and the parents' status is
				// then reset from it.
				if (args.Item is IJobItem jobItem && args.Property == nameof(IJobItem.takeoffStatus))
				{
					jobEX.UpdateChildrenStatus(jobItem, Locator);
					jobEX.ResetParentStatus(jobItem, Locator);
				}
				else if (args.Item is IDrawing drawing && args.Property == nameof(IDrawing.date))
				{
					// The last date and drawnBy entered are kept on the view model.
					viewModel.LastDate = drawing.date;
				}
				else if (args.Item is IDrawing drawing2 && args.Property == nameof(IDrawing.drawnBy))
				{
					viewModel.LastDrawnBy = drawing2.drawnBy;
				}
			}
		}

		private void takeoffList_RequestEditItem(object obj)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				if (obj is IJobItem and IDocumentVM item)
				{
					viewModel.CurrentItem = item;
				}
			}
		}

		private void takeoffList_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				if (ad.Item is IJobItem and IDocumentVM item)
				{
					viewModel.CurrentItem = item;
				}
			}
		}

		/// <summary>
		/// Returns the list selection when there is one, otherwise the current item as a
		/// one-element array, otherwise an empty sequence.
		/// </summary>
		private object ReportMenuItem_BeforeClick(PrintType arg)
		{
			var selectedItems = takeoffList.Selection.GetSelectedItems();
			if (selectedItems.Any()) return selectedItems;

			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				if (viewModel.CurrentItem is IJobItem item)
				{
					return new[] { item };
				}
			}

			return Enumerable.Empty<IJobItem>();
		}

		private object QCIndividual_BeforeClick(PrintType arg)
		{
			// Fallback order: selected drawings, then the current drawing, then a current extra's
			// drawings, then for a current job the drawings of the selected extras or, if none are
			// selected, of all the job's extras.
			var selectedDrawings = takeoffList.Selection.GetSelectedItems().OfType<drawing>();
			if (selectedDrawings.Any()) return selectedDrawings;

			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				if (viewModel.CurrentItem is drawing drawing)
				{
					return new[] { drawing };
				}
				if (viewModel.CurrentItem is IJobExtra extra)
				{
					return drawingEX.Drawings(extra, Locator);
				}
				if (viewModel.CurrentItem is IJob job)
				{
					var selectedExtra = takeoffList.Selection.GetSelectedItems().OfType<jobExtra>();
					if (selectedExtra.Any())
					{
						return selectedExtra.SelectMany(e => drawingEX.Drawings(e, Locator));
					}
					var extras = jobEX.Extras(job, Locator);
					return extras.SelectMany(e => drawingEX.Drawings(e, Locator));
				}
			}

			return Enumerable.Empty<drawing>();
		}

		private void ImportKiss_Click(object sender, RoutedEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				viewModel.ImportKiss();
			}
		}

		private void ImportTeklaExport_Click(object sender, RoutedEventArgs e)
		{
			if ((DataContext as JobTakeoffViewModel) is JobTakeoffViewModel viewModel)
			{
				viewModel.ImportTeklaExport();
			}
		}
	}
}
