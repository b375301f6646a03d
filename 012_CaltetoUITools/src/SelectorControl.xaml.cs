/*
 * A strip of pin, edit, select and children buttons, whose controls are declared in the XAML part,
 * with visibility driven by four show flags and IsPinned. Setting a flag to false collapses its
 * button for good. Hide and Show, from IHideShow, then toggle only the enabled buttons between
 * Hidden and Visible, and a pinned pin button stays visible. Button clicks find the enclosing edit
 * view or row in the visual tree and pass it the button's DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Calteto.UI.Tools
{
  /// <summary>
  /// Interaction logic for SelectorControl.xaml
  /// </summary>
  public partial class SelectorControl : UserControl, IHideShow
  {
		/// <summary>
		/// These plain fields hold the flags. The setters below do the visibility work, so the
		/// flags are not dependency properties.
		/// </summary>
		private bool _showPin;
		private bool _showChildren;
		private bool _showEdit;
		private bool _showSelect;
		public SelectorControl()
	  {
		 InitializeComponent();
	  }

	public static readonly DependencyProperty ShowChildrenStyleProperty = DependencyProperty.Register(
	  "ShowChildrenStyle", typeof(Style), typeof(SelectorControl));
	public Style ShowChildrenStyle
    {
        get => (Style)GetValue(ShowChildrenStyleProperty);
        set => SetValue(ShowChildrenStyleProperty, value);
    }

	// do not hide this button if pinned
	public bool ShowPin
	{
		get => _showPin;
		set
		{
			_showPin = value;
			// Setting true does not make the button visible by itself. UnhidePin reveals it only
			// when it is pinned, and otherwise it waits for Show.
			if (!_showPin) btnPin.Visibility = Visibility.Collapsed;
			else UnhidePin();
		}
	}

	public bool ShowChildren 
	{ 
		get => _showChildren;
		set
		{
			_showChildren = value;
			// Setting this to true leaves the collapsed button as it is. Only Show makes it
			// visible again.
			if (!_showChildren) btnChildren.Visibility = Visibility.Collapsed;
		}
	}

	public bool ShowEdit 
	{ 
		get => _showEdit;
		set
		{
			_showEdit = value;
			if (!_showEdit) btnEdit.Visibility = Visibility.Collapsed;
		}
	}

	public bool ShowSelect 
	{ 
		get => _showSelect;
		set
		{
			_showSelect = value;
			if (!_showSelect) btnSelect.Visibility = Visibility.Collapsed;
		}
	}
	
	/// <summary>
	/// Hidden keeps each button's layout space, unlike Collapsed, so the strip does not shift.
	/// Buttons whose flag is false are untouched and stay collapsed. Example: with ShowPin and
	/// IsPinned both true, the pin button stays visible.
	/// </summary>
	public void Hide()
	{
		if (ShowPin && !IsPinned) btnPin.Visibility = Visibility.Hidden;
		if (ShowEdit) btnEdit.Visibility = Visibility.Hidden;
		if (ShowSelect) btnSelect.Visibility = Visibility.Hidden;
		if (ShowChildren) btnChildren.Visibility = Visibility.Hidden;
	}

	public void Show()
	{
		if (ShowPin) btnPin.Visibility = Visibility.Visible;
		if (ShowEdit) btnEdit.Visibility = Visibility.Visible;
		if (ShowSelect) btnSelect.Visibility = Visibility.Visible;
		if (ShowChildren) btnChildren.Visibility = Visibility.Visible;
	}

    public bool IsPinned
    {
        get => (bool)GetValue(IsPinnedProperty);
        set => SetValue(IsPinnedProperty, value);
    }

    public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register(
      "IsPinned", typeof(bool), typeof(SelectorControl), new PropertyMetadata(false, IsPinnedChanged));

    /// <summary>
    /// Any change to IsPinned calls UnhidePin, which can only reveal the pin. Unpinning leaves it
    /// visible until the next Hide.
    /// </summary>
    private static void IsPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
		if (d is SelectorControl control)
		{
			control.UnhidePin();
		}
    }
	
	private void UnhidePin()
    {
      if (ShowPin && IsPinned) btnPin.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Passes the button's DataContext to the nearest IEditView ancestor. It does nothing if there
    /// is none.
    /// </summary>
    private void Edit_Click(object sender, RoutedEventArgs e)
    {
		if (sender is Button b)
		{
			var eview = b.FindVisualParent<IEditView>();
			eview?.EditItem(b.DataContext);
		}
    }

    private void Select_Click(object sender, RoutedEventArgs e)
    {
      if (sender is not Button button)
        return;

      // This handler looks up the concrete EditView type, while Edit_Click uses the IEditView
      // interface.
      var view = button.FindVisualParent<EditView>();
      if (view != null)
      {
        // The modifier keys are read at click time and passed as separate flags, so
        // Ctrl+Shift+click passes both as true.
        var control = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
        var shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        view.SelectItem(button.DataContext, control, shift);
      }
    }
	
	public Style EditStyle
    {
        get => (Style)GetValue(EditStyleProperty);
        set => SetValue(EditStyleProperty, value);
    }

    public static readonly DependencyProperty EditStyleProperty = DependencyProperty.Register(
      "EditStyle", typeof(Style), typeof(SelectorControl));

	public Style SelectorStyle
    {
        get => (Style)GetValue(SelectorStyleProperty);
        set => SetValue(SelectorStyleProperty, value);
    }

    public static readonly DependencyProperty SelectorStyleProperty = DependencyProperty.Register(
      "SelectorStyle", typeof(Style), typeof(SelectorControl));

	public Style PinStyle
    {
        get => (Style)GetValue(PinStyleProperty);
        set => SetValue(PinStyleProperty, value);
    }

    public static readonly DependencyProperty PinStyleProperty = DependencyProperty.Register(
      "PinStyle", typeof(Style), typeof(SelectorControl));
	
	public double ButtonSize
    {
        get => (double)GetValue(ButtonSizeProperty);
        set => SetValue(ButtonSizeProperty, value);
    }

    public static readonly DependencyProperty ButtonSizeProperty = DependencyProperty.Register(
      "ButtonSize", typeof(double), typeof(SelectorControl), new PropertyMetadata(16d));

	private void Children_Click(object sender, RoutedEventArgs e)
	{
		if (sender is ToggleButton tb)
		{
			var erow = tb.FindVisualParent<EditRow>();
			if (erow != null)
			{
				// A ToggleButton flips IsChecked before Click is raised, so true here means the
				// user just checked it.
				if (tb.IsChecked == true)
				{
					var popup = erow.ShowChildren();
					if (popup != null)
					{
						// The handler starts as null so the lambda can refer to itself. When the
						// popup closes, the toggle is unchecked and the handler removes itself, so
						// it runs once. If ShowChildren returns null, the toggle stays checked.
						EventHandler closedHandler = null;
						closedHandler = (s, args) => { tb.IsChecked = false; popup.Closed -= closedHandler; };
						popup.Closed += closedHandler;
					}
				}
				else
				{
					erow.HideChildren();
				}
			}
		}
	}
  }
}
