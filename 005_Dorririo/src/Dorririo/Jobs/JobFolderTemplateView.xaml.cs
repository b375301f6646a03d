/*
 * Code-behind for a tree of job folder nodes that passes user gestures on to the view model. It
 * follows the view model through DataContextChanged, Loaded and Unloaded. It listens only for
 * Folders changes, so it can reset the tree's ItemsSource while selection callbacks are muted. The
 * start of an inline name edit saves the old name, which the commit handler hands to RenameFolder.
 * A mouse press marks a candidate folder, movement past the system drag threshold starts a move
 * drag, and a drop works out the target row and zone before calling ApplyDrop.
 */
using Cards.Documents;
using Calteto.UI.Tools;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DorriRio.Jobs
{
	/// <summary>
	/// The company-level job folder template: an indented tree of folders with
	/// explicit add/subfolder/rename/move/remove commands and drag-and-drop
	/// restructuring.
	/// </summary>
	public partial class JobFolderTemplateView : UserControl
	{
		private Point _dragStart;
		private JobFolderNode _dragNode;
		private JobFolderNode _editingFolder;
		private string _nameBeforeEdit = string.Empty;
		private JobFolderTemplateViewModel _viewModel;
		private bool _refreshing;

		public JobFolderTemplateView()
		{
			InitializeComponent();
			// AddHandler on the control lets routed edit events raised by edit controls nested
			// inside the tree reach these three handlers.
			AddHandler(EditControl.EditBeginEvent, new EditComittedEventHandler(OnNameEditBegin));
			AddHandler(EditControl.EditCommitedEvent, new EditComittedEventHandler(OnNameEditCommitted));
			AddHandler(EditControl.EditCancelledEvent, new EditComittedEventHandler(OnNameEditCancelled));
			DataContextChanged += OnDataContextChanged;
			// Loaded attaches to the current view model and Unloaded detaches, so the view keeps
			// no handler on the view model while it is out of the visual tree.
			Loaded += (_, _) => Subscribe(DataContext as JobFolderTemplateViewModel);
			Unloaded += (_, _) => Subscribe(null);
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Subscribe(e.NewValue as JobFolderTemplateViewModel);
		}

		private void Subscribe(JobFolderTemplateViewModel viewModel)
		{
			// DataContextChanged and Loaded can both report the same view model, and this guard
			// keeps PropertyChanged from being subscribed twice.
			if (_viewModel == viewModel)
				return;
			if (_viewModel != null)
				_viewModel.PropertyChanged -= OnViewModelPropertyChanged;
			_viewModel = viewModel;
			if (_viewModel != null)
				_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(JobFolderTemplateViewModel.Folders) || sender is not JobFolderTemplateViewModel viewModel)
				return;
			_refreshing = true;
			try
			{
				// Clearing ItemsSource first forces a rebuild even when Folders returns the same
				// collection instance; assigning the same reference again would not refresh the
				// tree.
				FolderTree.ItemsSource = null;
				FolderTree.ItemsSource = viewModel.Folders;
			}
			finally
			{
				// The flag stays set for the whole reset, so selection changes fired while items
				// are torn down never clear SelectedFolder in the view model.
				_refreshing = false;
			}
		}

		private void OnNameEditBegin(object sender, EditCommittedEventArgs e)
		{
			if (e.Item is not JobFolderNode folder)
				return;
			_editingFolder = folder;
			_nameBeforeEdit = folder.Name;
		}

		private void OnNameEditCommitted(object sender, EditCommittedEventArgs e)
		{
			if (DataContext is not JobFolderTemplateViewModel viewModel || e.Item is not JobFolderNode folder)
				return;
			// If the commit is for the folder captured at edit begin, the saved name is the
			// previous one; otherwise the current name is passed, and RenameFolder then sees no
			// change to undo.
			var previousName = ReferenceEquals(_editingFolder, folder) ? _nameBeforeEdit : folder.Name;
			_editingFolder = null;
			viewModel.RenameFolder(folder, previousName);
		}

		private void OnNameEditCancelled(object sender, EditCommittedEventArgs e)
		{
			_editingFolder = null;
		}

		private void OnFolderSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (_refreshing)
				return;
			if (DataContext is JobFolderTemplateViewModel viewModel)
				viewModel.SelectedFolder = e.NewValue as JobFolderNode;
		}

		private void OnDragPress(object sender, MouseButtonEventArgs e)
		{
			// The press point and the later move points both use GetPosition(null), so they share
			// one frame of reference and can be compared.
			_dragStart = e.GetPosition(null);
			_dragNode = null;
			if (e.OriginalSource is not DependencyObject source)
				return;
			// A press inside a TextBox, such as a name being edited, never arms a drag, so mouse
			// text selection still works.
			if (FindAncestor<TextBox>(source) != null)
				return;
			if (FindAncestor<TreeViewItem>(source)?.DataContext is JobFolderNode folder)
				_dragNode = folder;
		}

		private void OnDragMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed || _dragNode == null)
				return;
			var position = e.GetPosition(null);
			if (Math.Abs(position.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance
				&& Math.Abs(position.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			var dragged = _dragNode;
			// The node is cleared before the blocking DoDragDrop call, so later mouse moves during
			// or after the drag cannot start a second drag.
			_dragNode = null;
			DragDrop.DoDragDrop((DependencyObject)sender, dragged, DragDropEffects.Move);
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			e.Effects = e.Data.GetDataPresent(typeof(JobFolderNode)) ? DragDropEffects.Move : DragDropEffects.None;
			e.Handled = true;
		}

		private void OnDrop(object sender, DragEventArgs e)
		{
			if (DataContext is not JobFolderTemplateViewModel viewModel)
				return;
			if (e.Data.GetData(typeof(JobFolderNode)) is not JobFolderNode source)
				return;
			// The target stays null when the drop lands outside any folder row.
			JobFolderNode target = null;
			var zone = FolderDropZone.Inside;
			if (e.OriginalSource is DependencyObject originalSource)
			{
				var item = FindAncestor<TreeViewItem>(originalSource);
				if (item?.DataContext is JobFolderNode folder)
				{
					target = folder;
					// ApplyTemplate makes sure the template parts exist before PART_Header is
					// looked up.
					item.ApplyTemplate();
					// The header height comes from the template's PART_Header, with 24 used when
					// that part is missing or not yet measured.
					double rowHeight = (item.Template as ControlTemplate)?.FindName("PART_Header", item) is FrameworkElement header && header.ActualHeight > 0
						? header.ActualHeight : 24.0;
					var position = e.GetPosition(item);
					// Only points within the header row are split into zones by
					// JobFolderTree.DropZone, and anything lower in the item counts as Inside.
					// With a 24-unit header, Y = 30 gives Inside.
					zone = position.Y <= rowHeight
						? JobFolderTree.DropZone(position.Y, rowHeight) : FolderDropZone.Inside;
				}
			}
			viewModel.ApplyDrop(source, target, zone);
			e.Handled = true;
		}

		private static T FindAncestor<T>(DependencyObject node)
			where T : DependencyObject
		{
			while (node != null)
			{
				if (node is T match)
					return match;
				// VisualTreeHelper.GetParent throws for non-visual content elements, so those are
				// walked through their logical parent instead.
				node = node is Visual or Visual3D
					? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node);
			}
			return null;
		}
	}
}
