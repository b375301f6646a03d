/*
 * A WPF user control for editing an address. It replaces Tab and Shift+Tab handling so focus moves
 * through a fixed chain of four text boxes: address line, city, state, zip. Tab from the zip box
 * and Shift+Tab from the address line are left unhandled, so the default navigation can move focus
 * out of the control. The Address dependency property holds the value the control is bound to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.UI.Tools;
namespace DorriRio.Controls
{
    public partial class AddressEditControl : UserControl
    {
        /// <summary>
        /// Registered with null metadata, so the default value is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty AddressProperty =
                        DependencyProperty.Register("Address",
                            typeof(object),
                            typeof(AddressEditControl),
                            null);
        public AddressEditControl()
        {
            InitializeComponent();
        }
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // IsDescendantOf is used because the original source can be an element inside a
                // text box's template rather than the box itself.
                if (e.OriginalSource is FrameworkElement fe)
                {
                    // Tab
                    if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        if (!fe.IsDescendantOf(txtZip))
                        {
                            // The event is marked handled before the target is chosen, so a Tab
                            // from any element other than the zip box is swallowed even when no
                            // branch below matches.
                            e.Handled = true;
                            if (fe.IsDescendantOf(txtAddress1))
                            {
                                txtCity.Focus();
                            }
                            else if (fe.IsDescendantOf(txtCity))
                            {
                                txtState.Focus();
                            }
                            else if (fe.IsDescendantOf(txtState))
                            {
                                txtZip.Focus();
                            }
                        }
                    }
                    // Shift+Tab
                    else
                    {
                        // For example, Shift+Tab in the city box goes to the address line, and
                        // from there the next Shift+Tab leaves the control.
                        if (!fe.IsDescendantOf(txtAddress1))
                        {
                            e.Handled = true;
                            if (fe.IsDescendantOf(txtZip))
                            {
                                txtState.Focus();
                            }
                            else if (fe.IsDescendantOf(txtCity))
                            {
                                txtAddress1.Focus();
                            }
                            else if (fe.IsDescendantOf(txtState))
                            {
                                txtCity.Focus();
                            }
                        }
                    }
                }
            }
        }
        public void InitFocus()
        {
            txtAddress1.SetFocus();
        }

        /// <summary>
        /// WPF bindings and styles call GetValue and SetValue on AddressProperty directly, so logic
        /// added to this wrapper would be bypassed.
        /// </summary>
        public object Address
        {
            get { return GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }
    }
}
