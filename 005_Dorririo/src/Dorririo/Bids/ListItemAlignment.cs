using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorriRio.Bids;

/// <summary>
/// Makes a list item's content alignment follow its parent list's, while leaving an
/// alignment the item sets itself in control.
/// </summary>
public static class ListItemAlignment
{
	public static readonly DependencyProperty TrackParentProperty =
		DependencyProperty.RegisterAttached("TrackParent", typeof(bool), typeof(ListItemAlignment),
			new PropertyMetadata(false, OnTrackParentChanged));

	/// <summary>
	/// Used when the parent's alignment comes only from a default, inheritance or a theme style.
	/// </summary>
	public const HorizontalAlignment DefaultHorizontal = HorizontalAlignment.Left;
	public const VerticalAlignment DefaultVertical = VerticalAlignment.Top;

	public static void SetTrackParent(DependencyObject element, bool value) =>
		element.SetValue(TrackParentProperty, value);

	public static bool GetTrackParent(DependencyObject element) =>
		(bool)element.GetValue(TrackParentProperty);

	static void OnTrackParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// Only ListBoxItem containers are handled; setting TrackParent on any other element has no
		// effect.
		if (d is not ListBoxItem item)
			return;

		if (e.NewValue is true)
		{
			item.Loaded += ItemLoaded;
			item.Unloaded += ItemUnloaded;

			// Don't apply synchronously: the item may not be attached to its parent yet, so
			// ItemsControlFromItemContainer would find nothing. Loaded catches an item that is
			// detached and re-attached later.
			item.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, () => Apply(item));
		}
		else
		{
			// Switched off: remove the handlers and the bindings this class made.
			item.Loaded -= ItemLoaded;
			item.Unloaded -= ItemUnloaded;
			ClearOurBindings(item);
		}
	}

	static void ItemLoaded(object sender, RoutedEventArgs e)
	{
		if (sender is ListBoxItem item)
			Apply(item);
	}

	/// <summary>
	/// Unloading clears the bindings so a detached item holds no reference to its old list; Loaded
	/// binds it again.
	/// </summary>
	static void ItemUnloaded(object sender, RoutedEventArgs e)
	{
		if (sender is ListBoxItem item)
			ClearOurBindings(item);
	}

	static void Apply(ListBoxItem item)
	{
		// The deferred Apply can run after TrackParent has been switched off again, so the flag is
		// checked at run time.
		if (!GetTrackParent(item))
			return;

		ItemsControl? parent = ItemsControl.ItemsControlFromItemContainer(item);
		// An item not yet in a list has no parent; Loaded retries once it is attached.
		if (parent is null)
			return;

		// HorizontalContentAlignment and VerticalContentAlignment are independent
		// properties with separate defaults, so they get separate bindings.
		Bind(item, parent, Control.HorizontalContentAlignmentProperty, DefaultHorizontal);
		Bind(item, parent, Control.VerticalContentAlignmentProperty, DefaultVertical);
	}

	static void Bind(ListBoxItem item, ItemsControl parent, DependencyProperty property, object unset)
	{
		// A style on the item that sets the alignment wins: drop any binding of ours.
		if (CloserStyleSetsAlignment(item, property))
		{
			// Only our binding is cleared, so a binding the item set up itself is kept even when a
			// style sets the property.
			if (IsOurBinding(item, property))
				BindingOperations.ClearBinding(item, property);
			return;
		}

		// Leave a local value the item already has: a binding would replace it.
		if (HasUserValue(item, property))
			return;

		// Already bound to this parent: nothing to do.
		if ((BindingOperations.GetBinding(item, property)?.Converter as ParentAlignmentConverter)?.Parent == parent)
			return;

		item.SetBinding(property, new Binding(property.Name)
		{
			// The parent's value when it sets one itself; otherwise the default. See the converter.
			Source = parent,
			Mode = BindingMode.OneWay,
			Converter = new ParentAlignmentConverter(parent, property, unset)
		});
	}

	static void ClearOurBindings(ListBoxItem item)
	{
		ClearIfOurs(item, Control.HorizontalContentAlignmentProperty);
		ClearIfOurs(item, Control.VerticalContentAlignmentProperty);
	}

	static void ClearIfOurs(ListBoxItem item, DependencyProperty property)
	{
		if (IsOurBinding(item, property))
			BindingOperations.ClearBinding(item, property);
	}

	static bool IsOurBinding(ListBoxItem item, DependencyProperty property) =>
		BindingOperations.GetBinding(item, property)?.Converter is ParentAlignmentConverter;

	/// <summary>
	/// Whether the item has a local value for this property that isn't one of our bindings.
	/// </summary>
	static bool HasUserValue(ListBoxItem item, DependencyProperty property)
	{
		// A binding reads as a local value here, which is why our own binding has to be excluded
		// below.
		if (item.ReadLocalValue(property) == DependencyProperty.UnsetValue)
			return false;

		// Our own binding is a local value too, so it doesn't count.
		return !IsOurBinding(item, property);
	}

	/// <summary>
	/// Whether the item's style, or a style it is based on, sets the property - unless that
	/// style also sets TrackParent.
	/// </summary>
	static bool CloserStyleSetsAlignment(ListBoxItem item, DependencyProperty property)
	{
		for (Style? style = item.Style; style is not null; style = style.BasedOn)
		{
			if (!Sets(style, property))
				continue;
			// The nearest style that sets the property decides; a style that sets TrackParent as
			// well means the alignment is meant to track the parent, so it is not treated as an
			// override.
			return !Sets(style, TrackParentProperty);
		}

		return false;
	}

	static bool Sets(Style style, DependencyProperty property) =>
		style.Setters.OfType<Setter>().Any(setter => setter.Property == property);

	/// <summary>
	/// Passes the parent's value for a property through when the parent sets it itself,
	/// and the default otherwise.
	/// </summary>
	sealed class ParentAlignmentConverter : IValueConverter
	{
		readonly object _unset;

		public ParentAlignmentConverter(ItemsControl parent, DependencyProperty property, object unset)
		{
			Parent = parent;
			Property = property;
			_unset = unset;
		}

		public ItemsControl Parent { get; }

		public DependencyProperty Property { get; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Local, Style and StyleTrigger mean the parent's own style or code set the value -
			// pass it through. Anything else (default, inherited, theme style) gives the default.
			return DependencyPropertyHelper.GetValueSource(Parent, Property).BaseValueSource switch
			{
				BaseValueSource.Local or BaseValueSource.Style or
				BaseValueSource.StyleTrigger =>
					value ?? _unset,

				_ => _unset
			};
		}

		/// <summary>
		/// One-way only: the item never writes its alignment back to the parent.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
			Binding.DoNothing;
	}
}
