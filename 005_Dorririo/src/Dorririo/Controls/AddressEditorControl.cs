/*
 * Edits an address value reached through ValueBinding. While editing it shows an
 * AddressEditControl bound to the same path, and while viewing it shows a read-only TextBlock
 * bound to either the multi-line or the single-line form of that address. The base EditControl
 * decides when to swap the two elements, and this class only builds them. It also reads the
 * current value straight from the DataContext by path and decides when the watermark shows.
 */
using Cards.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Controls
{
    public class AddressEditorControl : EditControl
    {

        /// <summary>
        /// Picks which address text the view binds to. It is read only when the view TextBlock is
        /// first built, so changing it later does not rebind a view that already exists.
        /// </summary>
        public bool Multiline
        {
            get { return (bool)GetValue(MultilineProperty); }
            set { SetValue(MultilineProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Multiline.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MultilineProperty =
            DependencyProperty.Register("Multiline", typeof(bool), typeof(AddressEditorControl), new PropertyMetadata(false));

        /// <summary>
        /// Replaced on every call to GetEditElement.
        /// </summary>
        private AddressEditControl editElement;
        /// <summary>
        /// Cached view element, built once and then reused on later calls.
        /// </summary>
        private TextBlock viewElement;
        protected override FrameworkElement GetEditElement()
        {
            // A fresh edit element is made on every call, unlike the cached view element.
            AddressEditControl tb = new AddressEditControl();
            tb.DataContext = DataContext;
            // Correct binding for AddressEditControl (dependency property)
            Binding binding = ValueBinding.CloneBinding(null);
            // Pushes each address change to the source as it happens instead of waiting for focus
            // loss.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tb.SetBinding(AddressEditControl.AddressProperty, binding);
            // Keeps the expression created here in the inherited field so code elsewhere in the
            // class hierarchy can reach the edit binding.
            _editBinding = tb.GetBindingExpression(AddressEditControl.AddressProperty);
            tb.InitFocus();
            editElement = tb;
            return tb;
        }

        protected override FrameworkElement GetViewElement()
        {
            if (viewElement == null)
            {
                TextBlock tb = new TextBlock();
                tb.DataContext = DataContext;
                tb.TextAlignment = TextAlignment;
                Binding binding = ValueBinding.CloneBinding(null);
                if (Multiline)
                {
                    // Extends the value path, e.g. a path of Customer.Address becomes
                    // Customer.Address.FormattedAddress.
                    binding.Path = new PropertyPath(binding.Path.Path + ".FormattedAddress");
                }
                else
                {
                    binding.Path = new PropertyPath(binding.Path.Path + ".SingleLine");
                }
                binding.Mode = BindingMode.OneWay;
                UpdateWatermarkOnTargetUpdated(tb, binding);
                tb.SetBinding(TextBlock.TextProperty, binding);
                viewElement = tb;
            }
            else
            {
                // On reuse, re-reads the source so the cached TextBlock shows the current address.
                viewElement.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
            }

            return viewElement;
        }

        protected override void CommitEdit()
        {
            base.CommitEdit();
        }

        /// <summary>
        /// Reads the property named by ValueBinding's path directly from the DataContext, and
        /// returns null when either one is missing.
        /// </summary>
        protected override object GetValue()
        {
            string path = ValueBinding?.Path?.Path;
            if (DataContext != null && path != null)
                return DataContext.GetProperty(path);
            return null;
        }


        /// <summary>
        /// The watermark shows only outside edit mode and only for an empty value: null, an empty
        /// string, an empty address, or a value type equal to its default.
        /// </summary>
        protected override void UpdateWatermarkVisibility()
        {
            Visibility visibility = Visibility.Collapsed;

            // Value wins, and GetValue() is used only when Value is null.
            object val = Value ?? GetValue();
            if (IsEditing)
            {
                WatermarkVisibility = visibility;
                return;
            }
            else if (val is string txt && txt.IsEmpty())
            {
                visibility = Visibility.Visible;
            }
            else if (val == null)
                visibility = Visibility.Visible;
            else if (val is address address && address.IsEmpty())
            {
                visibility = Visibility.Visible;
            }
            else
            {
                // Value types are compared against a newly created default, e.g. an int of 0 or a
                // false bool makes the watermark visible.
                Type type = val.GetType();
                if (type.IsValueType)
                {
                    object defaultObj = Activator.CreateInstance(type);
                    if (val.Equals(defaultObj))
                        visibility = Visibility.Visible;
                }
            }
            WatermarkVisibility = visibility;
        }


    }
}
