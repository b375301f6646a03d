/*
 * A WPF user control lists items under a header row and a footer row of columns, with sorting,
 * optional grouping and filter popups. Setting ItemsSource wraps the items in a typed
 * EditItemsSource, binds the inner list to that source's item set and passes the source to an
 * EditListPresentation, which handles grouping and filter display. Sort buttons raise routed
 * events that bubble up to the control. It records the sorted buttons in SortedButtons and
 * forwards each request to the current source. Changes to Columns and SelectorItem, and the Loaded
 * event, all run through SetColumns, which chooses the header and footer columns. A small ICommand
 * wrapper around an Action follows the control.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using System.Collections;
using Calteto.Tools;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using DynamicData;

namespace Calteto.UI.Tools
{
	[ContentProperty("Columns")]
	public partial class ReadView : UserControl, IEditView
	{
		/// <summary>
		/// True only while InitializeColumns assigns the default collection. The ColumnsChanged
		/// callback fires during that assignment, and this flag makes SetColumns return at once,
		/// because InitializeComponent has not yet created header, footer or list.
		/// </summary>
		private bool _initializingColumns;

		/// <summary>
		/// Buttons that currently sort, keyed by SortProperty. A plain click reduces this to the
		/// clicked button; a Shift-click adds the button, so several columns sort together.
		/// </summary>
		public IDictionary<string, SortButton> SortedButtons { get; } = new Dictionary<string, SortButton>();

		/// <summary>
		/// Default constructor
		/// </summary>
		public ReadView()
		{
			// Loaded runs SetColumns again once the template exists, so it picks up Columns or
			// selector values assigned before loading.
			Loaded += EditListView_Loaded;
			// Gives Columns a collection before any markup content arrives; ContentProperty routes
			// child elements written inside the control into this collection.
			InitializeColumns();
			InitializeComponent();
			// The header and footer rows get a reference back to this control.
			header.EditListView = this;
			footer.EditListView = this;
			RegisterEvents();
			// The presentation receives getters rather than values, so it reads the current
			// ItemsSource and GroupBy whenever it needs them, not the values at construction.
			_presentation.Attach(list, () => ItemsSource, () => GroupBy);
			_presentation.AttachPanel(groupByRow);
		}

		public bool ShowHover
		{
			get { return (bool)GetValue(ShowHoverProperty); }
			set { SetValue(ShowHoverProperty, value); }
		}
		public static readonly DependencyProperty ShowHoverProperty =
		DependencyProperty.Register("ShowHover", typeof(bool), typeof(ReadView),
		new PropertyMetadata(false));

		public DataTemplate ContextMenuTemplate
		{
			get { return (DataTemplate)GetValue(ContextMenuTemplateProperty); }
			set { SetValue(ContextMenuTemplateProperty, value); }
		}
		public static readonly DependencyProperty ContextMenuTemplateProperty =
			DependencyProperty.Register("ContextMenuTemplate", typeof(DataTemplate), typeof(ReadView),
										new PropertyMetadata(null));

		public string GroupBySort
		{
			get { return (string)GetValue(GroupBySortProperty); }
			set { SetValue(GroupBySortProperty, value); }
		}
		public static readonly DependencyProperty GroupBySortProperty =
			DependencyProperty.Register("GroupBySort", typeof(string), typeof(ReadView),
										new PropertyMetadata(null));

		public string GroupBy
		{
			get { return (string)GetValue(GroupByProperty); }
			set { SetValue(GroupByProperty, value); }
		}
		public static readonly DependencyProperty GroupByProperty =
			DependencyProperty.Register("GroupBy", typeof(string), typeof(ReadView),
										new PropertyMetadata(null, GroupByChanged));

		private static void GroupByChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v)
			{
				// Any GroupBy change, including one to null, makes the presentation rebuild its
				// groups.
				v._presentation.RefreshGroups();
			}
		}


		public bool AllowGrouping
		{
			get { return (bool)GetValue(AllowGroupingProperty); }
			set { SetValue(AllowGroupingProperty, value); }
		}
		public static readonly DependencyProperty AllowGroupingProperty =
			DependencyProperty.Register("AllowGrouping", typeof(bool), typeof(ReadView),
										new PropertyMetadata(false, AllowGroupingChanged));

		private static void AllowGroupingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v && e.NewValue is bool val)
			{
				v._presentation.SetAllowGrouping(val);
			}
		}

		/// <summary>
		/// Only requests that come from a SortButton open a filter and are marked handled; any
		/// other request keeps bubbling.
		/// </summary>
		private void FilterPopupRequested(object? sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is SortButton sb)
			{
				_presentation.ShowFilter(sb);
				e.Handled = true;
			}
		}

		public void ResetWidths()
		{
			elvWidthPanel.ResetWidths();
		}

		/// <summary>
		/// These handlers catch routed events that bubble up from sort buttons and edit controls
		/// anywhere inside the control.
		/// </summary>
		private void RegisterEvents()
		{
			AddHandler(SortButton.SortEvent, new SortEventHandler(SortRequested));
			AddHandler(SortButton.FilterPopupEvent, new RoutedEventHandler(FilterPopupRequested));
			AddHandler(EditControl.EditCommitedEvent, new EditComittedEventHandler(HandleEditCommitted));
		}

		public Brush ItemBorderBrush
		{
			get { return (Brush)GetValue(ItemBorderBrushProperty); }
			set { SetValue(ItemBorderBrushProperty, value); }
		}
		public static readonly DependencyProperty ItemBorderBrushProperty =
			DependencyProperty.Register("ItemBorderBrush", typeof(Brush), typeof(ReadView),
										new PropertyMetadata(Brushes.LightGray));

		public Func<object?, bool>? IsItemPinned { get; set; }

		public Thickness ItemBorderThickness
		{
			get { return (Thickness)GetValue(ItemBorderThicknessProperty); }
			set { SetValue(ItemBorderThicknessProperty, value); }
		}
		public static readonly DependencyProperty ItemBorderThicknessProperty =
			DependencyProperty.Register("ItemBorderThickness", typeof(Thickness), typeof(ReadView),
										new PropertyMetadata(new Thickness(0)));

		/// <summary>
		/// Overridable variant of SortRequested. Unlike SortRequested, it records the button
		/// whatever its SortProperty, calls _source without a null check and marks the event
		/// handled even when the source is not a SortButton.
		/// </summary>
		protected virtual void SortButtonRequest(object sender, SortEventArgs e)
		{
			if (e.OriginalSource is SortButton _sb)
			{
				// A click without Shift starts a new sort. Every other recorded button loses its
				// direction and the record is cleared, so only the clicked button is left.
				if (!e.Shift)
				{
					foreach(var sbutton in SortedButtons.Values)
					{
						if (sbutton != _sb)
							sbutton.SortDirection = null;
					}

					SortedButtons.Clear();
				}

				SortedButtons.SafeAdd(_sb.SortProperty, _sb);

				_source.Sort(_sb.SortProperty, _sb.SortDirection, e.Shift, e.SortType);
			}

			e.Handled = true;
		}

		public event RowDoubleClickHandler? ItemDoubleClick;

		private void RaiseItemDoubleClick(object? item)
		{
			// The item is the row's data, or null when the double-click hit no usable element.
			RowDoubleClickEventArgs ee = new(item);
			ItemDoubleClick?.Invoke(this, ee);
		}


		public DataTemplate? ChildrenTemplate
		{
			get;
			set;
		}

		public object? PrimarySort
		{
			get { return GetValue(PrimarySortProperty); }
			set { SetValue(PrimarySortProperty, value); }
		}
		public static readonly DependencyProperty PrimarySortProperty =
			DependencyProperty.Register("PrimarySort", typeof(object), typeof(ReadView),
										new PropertyMetadata(null, PrimarySortChanged));
		public void ReSort()
		{
			_source.Resort();
		}
		/// <summary>
		/// Before any items source exists, _source is null and the value is only stored.
		/// InternalItemsSourceChanged passes PrimarySort to each new source it builds.
		/// </summary>
		private static void PrimarySortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v)
			{
				v._source?.SetPrimarySort(e.NewValue);

			}
		}

		public string DefaultSortProperty
		{
			get { return (string)GetValue(DefaultSortPropertyProperty); }
			set { SetValue(DefaultSortPropertyProperty, value); }
		}
		public static readonly DependencyProperty DefaultSortPropertyProperty =
			DependencyProperty.Register("DefaultSortProperty", typeof(string), typeof(ReadView),
										new PropertyMetadata(null, DefaultSortChanged));

		public ListSortDirection DefaultSortDirection
		{
			get { return (ListSortDirection)GetValue(DefaultSortDirectionProperty); }
			set { SetValue(DefaultSortDirectionProperty, value); }
		}
		public static readonly DependencyProperty DefaultSortDirectionProperty =
			DependencyProperty.Register("DefaultSortDirection", typeof(ListSortDirection), typeof(ReadView),
										new PropertyMetadata(ListSortDirection.Ascending, DirectionChanged));

		private static void DirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v && e.NewValue is ListSortDirection val)
			{
				v._source?.SetDefaultSortDirection(val);
			}
		}
		/// <summary>
		/// Only non-null strings are passed on, so setting DefaultSortProperty to null leaves the
		/// current source's default sort as it was.
		/// </summary>
		private static void DefaultSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v && e.NewValue is string val)
			{
				v._source?.SetDefaultSort(val);
			}
		}

		public Object? ClearItem
		{
			get { return GetValue(ClearItemProperty); }
			set { SetValue(ClearItemProperty, value); }
		}
		public static readonly DependencyProperty ClearItemProperty =
			DependencyProperty.Register("ClearItem", typeof(object), typeof(ReadView),
										new PropertyMetadata(null));

		/// <summary>
		/// The cast to dynamic lets the runtime pick the generic overload with T taken from the
		/// collection's actual type; for example, a List&lt;Order&gt; produces an
		/// EditItemsSource&lt;Order&gt;. If no T can be inferred, the binder throws and the error
		/// goes to ErrorCatcher. A null ItemsSource builds nothing, so the list keeps its current
		/// binding.
		/// </summary>
		protected virtual void InternalItemsSourceChanged()
		{
			try
			{
				if (ItemsSource != null)
					InternalItemsSourceChanged((dynamic)ItemsSource, PrimarySort);
			}
			catch (Exception e)
			{
				ErrorCatcher.RaiseError(e);
			}
		}
		/// <summary>
		/// The steps run in order: the old binding is cleared, and the new source gets its primary
		/// sort, default sort and selector before the list binds to its item set. Only after that
		/// are _source and the presentation switched over.
		/// </summary>
		protected virtual void InternalItemsSourceChanged<T>(IEnumerable<T> items, object? primarysort = null)
		{
			BindingOperations.ClearBinding(list, ItemsControl.ItemsSourceProperty);

			var source = new EditItemsSource<T>(items);

			source.SetPrimarySort(primarysort);


			source.SetDefaultSort(DefaultSortProperty, DefaultSortDirection);
			var selector = SortSelector;
			// A null SortSelector leaves the source's own selector unchanged.
			if (selector != null)
				source.SortSelector = selector;

			var set = source.ItemSet();
			Binding b = new Binding
			{
				Source = set,
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.Default
			};
			list.SetBinding(ItemsControl.ItemsSourceProperty, b);
			_source = source;
			_presentation.UseSource(source);
		}

		/// <summary>
		/// A hit test at the mouse position finds the row item. For a Border, the data context of
		/// its child is used; any other FrameworkElement gives its own DataContext. A hit on
		/// something else, such as a plain visual, raises the event with null.
		/// </summary>
		private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Point p = e.GetPosition(this);
				var col = VisualTreeHelper.HitTest(this, p);

				if (col.VisualHit is Border b && b.Child is FrameworkElement fe)
				{
					RaiseItemDoubleClick(fe.DataContext);
				}
				else if (col.VisualHit is FrameworkElement fe2)
				{
					RaiseItemDoubleClick(fe2.DataContext);
				}
				else
					RaiseItemDoubleClick(null);

			}
			catch (Exception ee)
			{
				ErrorCatcher.RaiseError(ee);
			}
		}

		public FontWeight HeaderFontWeight
		{
			get { return (FontWeight)GetValue(HeaderFontWeightProperty); }
			set { SetValue(HeaderFontWeightProperty, value); }
		}
		public static readonly DependencyProperty HeaderFontWeightProperty =
			DependencyProperty.Register("HeaderFontWeight", typeof(FontWeight), typeof(ReadView),
										new PropertyMetadata(FontWeights.Bold));

		private void HandleEditCommitted(object sender, EditCommittedEventArgs e)
		{
			// Re-raises a commit from an inner EditControl as this control's own EditCommited
			// event. The inner event is not marked handled, so ancestors receive both.
			RaiseEditCommittedEvent(e.Item, e.Property, e.IsMultiEdit);
		}
		/// <summary>
		/// Columns for one row, chosen in this order: ItemsColumnSelector for that item, then
		/// Columns, then the shared empty collection.
		/// </summary>
		public EditColumnCollection GetItemColumns(object item)
		{
			var col = ItemsColumnSelector;

			if (col != null)
				return col.SelectColumns(item);

			var itemcol = Columns;

			if (itemcol != null)
				return itemcol;

			return EmptyColumnCollection.Empty;
		}

		/// <summary>
		/// Uses the same fallback as GetItemColumns, but keyed on SelectorItem. The chosen columns
		/// also set the width panel's minimum widths before they are returned.
		/// </summary>
		public EditColumnCollection GetHeaderFooterColumns()
		{
			var col = InternalGetHeaderFooterColumns();
			SetMinWidth(col);
			return col;
		}

		private EditColumnCollection InternalGetHeaderFooterColumns()
		{
			var col = HeaderColumnsSelector;

			if (col != null)
				return col.SelectColumns(SelectorItem);

			var itemcol = Columns;

			if (itemcol != null)
				return itemcol;

			return EmptyColumnCollection.Empty;
		}

		private void SetMinWidth(EditColumnCollection col)
		{
			elvWidthPanel.SetMinWidth(col);
		}

		public static readonly RoutedEvent EditCommitedEvent =
		EventManager.RegisterRoutedEvent("EditCommited", RoutingStrategy.Bubble,
		typeof(EditComittedEventHandler), typeof(ReadView));
		public event EditComittedEventHandler EditCommited
		{
			add { AddHandler(EditCommitedEvent, value); }
			remove { RemoveHandler(EditCommitedEvent, value); }
		}

		protected virtual void RaiseEditCommittedEvent(object item, string property, bool isMultiEdit)
		{
			EditCommittedEventArgs args = new EditCommittedEventArgs(EditCommitedEvent, item)
			{
				Property = property,
				IsMultiEdit = isMultiEdit
			};
			RaiseEvent(args);
		}

		/// <summary>
		/// Initialize the columns to an EditColumnCollection
		/// </summary>
		private void InitializeColumns()
		{
			_initializingColumns = true;
			Columns = new EditColumnCollection();
			_initializingColumns = false;
		}

		private void EditListView_Loaded(object sender, RoutedEventArgs e)
		{
			SetColumns();
		}

		public void ActivateItem(object item)
		{
			// Queued at ContextIdle, so it runs after pending layout and rendering, when the item
			// is more likely to have a generated ListBoxItem. If the item is not in Items or has
			// no container, nothing happens. Errors go to ErrorCatcher because they occur on the
			// dispatcher, not in the caller.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, () =>
			{
				try
				{
					if (item != null && Items?.Contains(item) == true)
					{
						if (list.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem lbi)
						{
							var ed = lbi.GetChild<EditRow>();
							ed?.Activate();
						}
					}
				}
				catch (Exception e)
				{
					ErrorCatcher.RaiseError(e);
				}
			});
		}

		public void ActivateItem(object item, string property)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, () =>
			{
				try
				{
					if (item != null && Items?.Contains(item) == true)
					{
						if (list.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem lbi)
						{
							var ed = lbi.GetChild<EditRow>();
							// Same as the single-argument overload, except that the row activates
							// the given property.
							ed?.Activate(property);
						}
					}
				}
				catch (Exception e)
				{
					ErrorCatcher.RaiseError(e);
				}
			});
		}

		public ColumnCollectionSelector? HeaderColumnsSelector
		{
			get;
			set;
		}

		public ColumnCollectionSelector? ItemsColumnSelector
		{
			get;
			set;
		}

		public object? SelectorItem
		{
			get { return GetValue(SelectorItemProperty); }
			set { SetValue(SelectorItemProperty, value); }
		}
		public static readonly DependencyProperty SelectorItemProperty =
			DependencyProperty.Register("SelectorItem", typeof(object), typeof(ReadView),
										new PropertyMetadata(null, SelectorItemChanged));


		private static void SelectorItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v)
			{
				// A new SelectorItem reruns SetColumns, so the header and footer follow the
				// selector.
				v.SetColumns();
			}
		}

		public bool ShowHeader
		{
			get { return (bool)GetValue(ShowHeaderProperty); }
			set { SetValue(ShowHeaderProperty, value); }
		}
		public static readonly DependencyProperty ShowHeaderProperty =
			DependencyProperty.Register("ShowHeader", typeof(bool), typeof(ReadView),
										new PropertyMetadata(true, ShowHeaderChanged));

		private static void ShowHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v && e.NewValue is bool val)
			{
				// Collapsed rather than Hidden, so a hidden header takes no layout space.
				v.header.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public bool ShowFooter
		{
			get { return (bool)GetValue(ShowFooterProperty); }
			set { SetValue(ShowFooterProperty, value); }
		}
		public static readonly DependencyProperty ShowFooterProperty =
			DependencyProperty.Register("ShowFooter", typeof(bool), typeof(ReadView),
										new PropertyMetadata(true, ShowFooterChanged));

		private static void ShowFooterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v && e.NewValue is bool val)
			{
				v.footer.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Set the actual columns for the items and for the header and footer
		/// </summary>
		protected void SetColumns()
		{
			// Also covers SelectorItemChanged, which can fire during construction before the parts
			// exist.
			if (_initializingColumns)
				return;

			var item = SelectorItem;

			// The selector is used only when both SelectorItem and HeaderColumnsSelector are
			// non-null. It is called once for the header and once for the footer. This path
			// returns before the list refresh below.
			if (item is not null)
			{
				var ret = HeaderColumnsSelector;

				if (ret is not null)
				{
					header.Columns = ret.SelectColumns(item);
					footer.Columns = ret.SelectColumns(item);
					return;
				}
			}

			header.Columns = Columns;
			footer.Columns = Columns;

			// Rebuilds the item views so the rows read the new Columns.
			list.Items.Refresh();
		}

		public EditColumnCollection Columns
		{
			get { return (EditColumnCollection)GetValue(ColumnsProperty); }
			set { SetValue(ColumnsProperty, value); }
		}
		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register("Columns",
										typeof(EditColumnCollection), typeof(ReadView),
										new PropertyMetadata(null, ColumnsChanged));

		/// <summary>
		/// Fires only when a different collection is assigned. Adding columns to the existing
		/// collection does not reach this callback.
		/// </summary>
		private static void ColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView v)
			{
				v.SetColumns();
			}
		}
		public IEnumerable? ItemsSource
		{
			get { return (IEnumerable?)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ReadView),
										new PropertyMetadata(null, ItemsSourceChanged));
		/// <summary>
		/// Assigning the same collection instance again raises no change, so the source is not
		/// rebuilt.
		/// </summary>
		private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ReadView view)
			{
				view.InternalItemsSourceChanged();
			}
		}

		/// <summary>
		/// The inner list's view over the bound item set, not ItemsSource itself. ActivateItem
		/// checks membership against this.
		/// </summary>
		public ItemCollection Items
		{
			get { return list.Items; }
		}
		private static readonly DependencyPropertyKey SelectionPropertyKey =
			DependencyProperty.RegisterReadOnly("Selection", typeof(ItemsSelection), typeof(ReadView),
												new PropertyMetadata(null));
		public ItemsSelection Selection
		{
			get { return (ItemsSelection)GetValue(SelectionProperty); }
			// Writable only through the private key; callers outside the control can only read it.
			private set { SetValue(SelectionPropertyKey, value); }
		}
		public static readonly DependencyProperty SelectionProperty = SelectionPropertyKey.DependencyProperty;
	
		private ComparableSelector? _comparableSelector;

		public ComparableSelector? SortSelector
		{
			get { return _comparableSelector; }
			set { _comparableSelector = value; }
		}
		private readonly EditListPresentation _presentation = new EditListPresentation();
		ComparableSelector? _originalOrderSelector;
		private IEditItemsSource _source;

		public void EditItem(object item)
		{
			// The control does no editing itself; it only raises RequestEditItem, and with no
			// subscriber the call does nothing.
			RequestEditItem?.Invoke(item);
		}
		public event Action<object> RequestEditItem;

		/// <summary>
		/// Example: clicking Name and then Shift-clicking Date leaves both buttons recorded and
		/// sorts Date with the Shift flag set. A later plain click on Price clears the directions
		/// on Name and Date and keeps only Price.
		/// </summary>
		private void SortRequested(object sender, SortEventArgs args)
		{
			if (args.OriginalSource is SortButton sb)
			{

				if (!args.Shift)
				{
					foreach (var sbutton in SortedButtons.Values)
					{
						if (sbutton != sb)
							sbutton.SortDirection = null;
					}

					SortedButtons.Clear();
				}

				// A button whose SortProperty is not a string is neither recorded nor sorted, and
				// the event keeps bubbling. A plain click on it has already cleared the other
				// buttons.
				if (sb.SortProperty is string sprop)
				{
					SortedButtons.SafeAdd(sb.SortProperty, sb);

					// _source stays null until the first non-null ItemsSource, so a sort before
					// then only changes button state.
					_source?.Sort(sb.SortProperty, sb.SortDirection, args.Shift, args.SortType);
					args.Handled = true;
				}
			}
		}

		private void RowChildrenExpanded(object obj)
		{
			// Passes a row's children-expansion notice on to ChildrenExpanded subscribers.
			ChildrenExpanded?.Invoke(obj);
		}

		public event Action<object> ChildrenExpanded;
	}

	/// <summary>
	/// An ICommand that can always execute and runs the wrapped action, ignoring the parameter.
	/// With a null action, Execute does nothing.
	/// </summary>
	public class ActionCommand : ICommand
	{
		Action _action;
		public event EventHandler CanExecuteChanged;

		public ActionCommand(Action action)
		{
			_action = action;
		}
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			_action?.Invoke();
		}
	}
	
}
