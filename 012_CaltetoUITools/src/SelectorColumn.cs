/*
 * Defines a column whose cells are SelectorControl button strips. Each GetDefaultCell call creates
 * a new control and copies the show flags and the button size to it once as plain values. It links
 * the four style properties one way and IsPinned two ways through the base transfer helpers. Every
 * setting is a dependency property. Defaults are 16 for the button size, visible selector and
 * editor buttons, hidden pin and children buttons, and not pinned.
 */
namespace Calteto.UI.Tools;

using System.Windows;
using System.Windows.Controls;

public class SelectorColumn :  EditColumn
{
	public override FrameworkElement GetDefaultCell()
	{
		// The flags are assigned before anything else, and SelectorControl's setters collapse a
		// button whose flag is false.
		var selector = new SelectorControl();
		selector.ShowChildren = ShowChildren;
		selector.ShowPin = ShowPin;
		selector.ShowEdit = ShowEditor;
		selector.ShowSelect = ShowSelector;
		// Copied once, so a later change to the column's ButtonSize does not reach cells that
		// already exist.
		selector.ButtonSize = ButtonSize;

		// The styles are transferred as one-way bindings rather than copied values, so a cell
		// follows later style changes on the column.
		TransferOneWayBinding(selector, SelectorControl.ShowChildrenStyleProperty, SelectorColumn.ShowChildrenStyleProperty);
		TransferOneWayBinding(selector, SelectorControl.PinStyleProperty, SelectorColumn.PinStyleProperty);
		TransferOneWayBinding(selector, SelectorControl.EditStyleProperty, SelectorColumn.EditStyleProperty);
		TransferOneWayBinding(selector, SelectorControl.SelectorStyleProperty, SelectorColumn.SelectorStyleProperty);

		// IsPinned is linked only when the pin button is shown. Otherwise the cell's IsPinned
		// stays at its default of false.
		if (ShowPin)
			TransferTwoWayBinding(selector, SelectorControl.IsPinnedProperty, SelectorColumn.IsPinnedProperty);

		return selector;
		
	}
	public Style ShowChildrenStyle
    {
        get => (Style)GetValue(ShowChildrenStyleProperty);
        set => SetValue(ShowChildrenStyleProperty, value);
    }

    /// <summary>
    /// Has no default, so an unset style is null on the column.
    /// </summary>
    public static readonly DependencyProperty ShowChildrenStyleProperty = DependencyProperty.Register(
      "ShowChildrenStyle", typeof(Style), typeof(SelectorColumn));

	public bool IsPinned
    {
        get => (bool)GetValue(IsPinnedProperty);
        set => SetValue(IsPinnedProperty, value);
    }

    /// <summary>
    /// Defaults to false. It reaches a cell only through the two-way transfer in GetDefaultCell,
    /// and only when ShowPin is true.
    /// </summary>
    public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register(
      "IsPinned", typeof(bool), typeof(SelectorColumn), new PropertyMetadata(false));

	public Style EditStyle
    {
        get => (Style)GetValue(EditStyleProperty);
        set => SetValue(EditStyleProperty, value);
    }

    public static readonly DependencyProperty EditStyleProperty = DependencyProperty.Register(
      "EditStyle", typeof(Style), typeof(SelectorColumn));

	public Style SelectorStyle
    {
        get => (Style)GetValue(SelectorStyleProperty);
        set => SetValue(SelectorStyleProperty, value);
    }

    public static readonly DependencyProperty SelectorStyleProperty = DependencyProperty.Register(
      "SelectorStyle", typeof(Style), typeof(SelectorColumn));

	public Style PinStyle
    {
        get => (Style)GetValue(PinStyleProperty);
        set => SetValue(PinStyleProperty, value);
    }

    public static readonly DependencyProperty PinStyleProperty = DependencyProperty.Register(
      "PinStyle", typeof(Style), typeof(SelectorColumn));
	
	public double ButtonSize
    {
        get => (double)GetValue(ButtonSizeProperty);
        set => SetValue(ButtonSizeProperty, value);
    }

    /// <summary>
    /// Defaults to 16. Each cell's ButtonSize receives this value once, at creation.
    /// </summary>
    public static readonly DependencyProperty ButtonSizeProperty = DependencyProperty.Register(
      "ButtonSize", typeof(double), typeof(SelectorColumn), new PropertyMetadata(16d));

	public bool ShowPin
    {
        get => (bool)GetValue(ShowPinProperty);
        set => SetValue(ShowPinProperty, value);
    }

    /// <summary>
    /// Defaults to false, so the pin button is collapsed unless this is enabled.
    /// </summary>
    public static readonly DependencyProperty ShowPinProperty = DependencyProperty.Register(
      "ShowPin", typeof(bool), typeof(SelectorColumn), new PropertyMetadata(false));

	public bool ShowSelector
    {
        get => (bool)GetValue(ShowSelectorProperty);
        set => SetValue(ShowSelectorProperty, value);
    }

    /// <summary>
    /// Defaults to true, so the selector button appears unless this is disabled.
    /// </summary>
    public static readonly DependencyProperty ShowSelectorProperty = DependencyProperty.Register(
      "ShowSelector", typeof(bool), typeof(SelectorColumn), new PropertyMetadata(true));

	public bool ShowChildren
    {
        get => (bool)GetValue(ShowChildrenProperty);
        set => SetValue(ShowChildrenProperty, value);
    }

    /// <summary>
    /// Defaults to false, so the children toggle is collapsed unless this is enabled.
    /// </summary>
    public static readonly DependencyProperty ShowChildrenProperty = DependencyProperty.Register(
      "ShowChildren", typeof(bool), typeof(SelectorColumn), new PropertyMetadata(false));

	public bool ShowEditor
    {
        get => (bool)GetValue(ShowEditorProperty);
        set => SetValue(ShowEditorProperty, value);
    }

    /// <summary>
    /// Defaults to true, and it is copied to the cell's ShowEdit, not to a property of the same
    /// name.
    /// </summary>
    public static readonly DependencyProperty ShowEditorProperty = DependencyProperty.Register(
      "ShowEditor", typeof(bool), typeof(SelectorColumn), new PropertyMetadata(true));
}
