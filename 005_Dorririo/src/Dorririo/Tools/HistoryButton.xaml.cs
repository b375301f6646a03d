/*
 * A user control that lists history items from ItemsSource, with Placement and PlacementTarget
 * exposed as dependency properties for its XAML. A delete button raises DeleteRequest with the
 * clicked item. When the template is applied, the control looks up the BaseConverter resource
 * named StatusConverter and hands it the Converter property, so bindings using that resource
 * delegate to whatever converter the host sets. At the same point it resolves FindPlacementTarget,
 * a tag, to an element through VisualTreeEX.
 */
using DevExpress.XtraPrinting.Native;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Tools
{
	/// <summary>
	/// Interaction logic for HistoryButton.xaml
	/// </summary>
	public partial class HistoryButton : UserControl
	{
		#region Fields
		/// <summary>
		/// The resource instance shared with the XAML. It stays null until OnApplyTemplate finds
		/// it, so a Converter set before then takes effect only at that point.
		/// </summary>
		BaseConverter? _converter;
		string? _findPlacementTarget;
		#endregion

		#region Ctor
		public HistoryButton() {
			InitializeComponent();
		}

		#endregion

		#region Overridden methods

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			_converter = base.Resources["StatusConverter"] as BaseConverter;
			UpdateConverter();
			UpdatePlacementTarget();
		}
		#endregion

		#region Converter
		public IValueConverter Converter {
			get { return (IValueConverter)GetValue(ConverterProperty); }
			set { SetValue(ConverterProperty, value); }
		}
		public static readonly DependencyProperty ConverterProperty =
			DependencyProperty.Register("Converter", typeof(IValueConverter), typeof(HistoryButton), new PropertyMetadata(null, ConverterChanged));

		/// <summary>
		/// Pushes a new Converter into the shared resource straight away, provided the resource has
		/// already been found.
		/// </summary>
		private static void ConverterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if(d is HistoryButton c) {
				c.UpdateConverter();
			}
		}

		private void UpdateConverter() {
			_converter?.SetConverter(this.Converter);
		}
		#endregion Converter

		#region PlacementTarget
		public UIElement PlacementTarget {
			get { return (UIElement)GetValue(PlacementTargetProperty); }
			set { SetValue(PlacementTargetProperty, value); }
		}
		public static readonly DependencyProperty PlacementTargetProperty =
			DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(HistoryButton), new PropertyMetadata(null));

		/// <summary>
		/// Plain CLR property, read only in OnApplyTemplate. Set it before the template is applied,
		/// because later changes do not retarget.
		/// </summary>
		public string? FindPlacementTarget {
			get => _findPlacementTarget; set {
				_findPlacementTarget = value;
			}
		}

		private void UpdatePlacementTarget() {
			if(_findPlacementTarget.NotEmpty()) {
				// When no element carries that tag, the current PlacementTarget is kept.
				this.PlacementTarget = (VisualTreeEX.FindElementByTag(this, _findPlacementTarget) as UIElement) ?? PlacementTarget;
			}
		}
		#endregion

		#region ItemsSource
		public IEnumerable ItemsSource {
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(HistoryButton), new PropertyMetadata(null));
		#endregion

		#region Placement
		public PlacementMode Placement {
			get { return (PlacementMode)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}
		public static readonly DependencyProperty PlacementProperty =
			DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(HistoryButton), new PropertyMetadata(PlacementMode.Bottom));

		#endregion Placement
		#region Delete
		public event Action<object>? DeleteRequest;
		private void btnDelete_Click(object sender, RoutedEventArgs e) {
			// The item is the button's DataContext. A button without a DataContext raises nothing.
			if(sender is Button b && b.DataContext is { } o) {
				DeleteRequest?.Invoke(o);
			}
		}
		#endregion
	}


	/// <summary>
	/// Forwards to an inner converter that can be swapped at runtime. With none set, or when the
	/// inner one returns null, the input value is returned unchanged.
	/// </summary>
	public class BaseConverter : System.Windows.Data.IValueConverter
	{
		private IValueConverter? _con;
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return _con?.Convert(value, targetType, parameter, culture) ?? value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return _con?.ConvertBack(value, targetType, parameter, culture) ?? value;
		}

		public void SetConverter(IValueConverter con) {
			_con = con;
		}
	}
}
