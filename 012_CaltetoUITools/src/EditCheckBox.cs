/*
 * A check box for edit grids that reports a user's toggle as a committed edit. A click, unless
 * read-only, sets a flag; the Checked or Unchecked handler that follows sees it, clears it, pushes
 * the IsChecked binding to its source, then raises EditEnded and the routed EditCommited event
 * carrying the data context and the bound property name. Changes made from code leave the flag
 * unset and report nothing.
 */
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calteto.UI.Tools {
    public class EditCheckBox: CheckBox {

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditCheckBox),
            new PropertyMetadata(false, IsReadOnlyChanged));


        // The edit control's own event, so rows and views that listen for edit commits hear check boxes too.
        public static readonly RoutedEvent EditCommitedEvent = EditControl.EditCommitedEvent.AddOwner(typeof(EditCheckBox));

        /// <summary>
        /// Set only by OnClick, so edits are reported for user toggles and not for bound or
        /// programmatic IsChecked changes.
        /// </summary>
        private bool clicked;

        protected override void OnClick() {
            // Hit-testing is turned off for read-only boxes, but this guard also stops clicks that
            // do not come through the mouse, such as from the keyboard.
            if (IsReadOnly) return;
            this.clicked = true;
            base.OnClick();
        }

        public bool IsMultiEdit { get; set; } = false;


        protected override void OnChecked(RoutedEventArgs e) {
            base.OnChecked(e);
            if (clicked) {
                this.RaiseEditEnded();
                clicked = false;
            }

        }
        protected override void OnUnchecked(RoutedEventArgs e) {
            base.OnUnchecked(e);
            if (clicked) {
                this.RaiseEditEnded();
                clicked = false;
            }
        }

        private void RaiseEditEnded() {
            // Pushed first so listeners of either event read the new value from the source.
            BindingExpression bindingExpression = base.GetBindingExpression(IsCheckedProperty);
            bindingExpression?.UpdateSource();
            EditEnded?.Invoke(this, new EventArgs());
            RaiseEditCommittedEvent(IsCheckedPath);
        }

        protected Binding? IsCheckedBinding {
            get {
                var bindingExpression = base.GetBindingExpression(IsCheckedProperty);
                return bindingExpression != null ? BindingFunctions.CloneBinding(bindingExpression.ParentBinding, null) : null;
            }
        }

        public string IsCheckedPath {
            get {
                // Keeps only the last segment of the bound path: a binding to "Order.IsPaid"
                // yields "IsPaid". Null when IsChecked has no binding.
                return IsCheckedBinding?.Path?.Path.Split('.').LastOrDefault()!;
            }
        }

        public bool IsReadOnly {
            get {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        private static void IsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is EditCheckBox checkBox) checkBox.IsHitTestVisible = !checkBox.IsReadOnly;
        }


        public event EventHandler? EditEnded;

        public event EditComittedEventHandler? EditCommited {
            add { AddHandler(EditCommitedEvent, value); }
            remove { RemoveHandler(EditCommitedEvent, value); }
        }

        protected virtual void RaiseEditCommittedEvent(string property) {
            var newEventArgs = new EditCommittedEventArgs(EditCheckBox.EditCommitedEvent, DataContext) { Property = property, IsMultiEdit = IsMultiEdit };
            RaiseEvent(newEventArgs);
        }
    }
}
