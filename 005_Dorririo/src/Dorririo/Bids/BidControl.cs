/*
 * A list-item control that shows its header while the item is selected or the pointer is over it,
 * and passes clicks and arrow keys on to the enclosing DevExpress ListBoxEdit. Hover and selection
 * both feed UpdateVisibility: the mouse handlers record hover in a field, and the IsSelected
 * change callback reads that field so that either source recomputes the same rule. The click
 * handlers act only when DataContext is an IBidItemVM. Select_Click makes that item the list's
 * selection, and Edit_Click makes it the current item of the list's BidsViewModel.
 */
using Cards.Documents;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.UI.Tools;

namespace DorriRio.Bids
{
    public class BidControl : UserControl
    {
        /// <summary>
        /// Remembers whether the pointer is over the control, so a later IsSelected change still
        /// counts hover when it recomputes HeaderVisibility.
        /// </summary>
        private bool _mouseinside;

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(BidControl), new PropertyMetadata(false, IsSelectedChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Static callback registered in the metadata; it reruns the visibility rule with the
        /// stored hover state instead of passing a fixed value.
        /// </summary>
        private static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BidControl control)
            {
                control.UpdateVisibility(control._mouseinside);
            }
        }

        /// <summary>
        /// Re-raises EditEnded with the original sender and args, so subscribers see the inner
        /// editor that finished, not this control.
        /// </summary>
        protected void Recalc_EditEnded(object sender, EventArgs e)
        {
            EditEnded?.Invoke(sender, e);
        }
        public event EventHandler EditEnded;

        /// <summary>
        /// Defaults to Collapsed, so the header stays hidden until the item is selected or hovered.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(nameof(HeaderVisibility), typeof(Visibility), typeof(BidControl), new PropertyMetadata(Visibility.Collapsed));
        public Visibility HeaderVisibility
        {
            get { return (Visibility)GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The field is set before UpdateVisibility runs so that a selection change during the
            // hover reads the current value.
            _mouseinside = true;
            base.OnMouseEnter(e);
            UpdateVisibility(_mouseinside);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _mouseinside = false;
            base.OnMouseLeave(e);
            UpdateVisibility(_mouseinside);
        }

        /// <summary>
        /// The header is visible if either condition holds. For example, a selected item keeps its
        /// header after the pointer leaves, and an unselected item hides it on leave.
        /// </summary>
        protected virtual void UpdateVisibility(bool mouseinside)
        {
            if (IsSelected || mouseinside)
            {
                HeaderVisibility = Visibility.Visible;
            }
            else
            {
                HeaderVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Selects this row's item by setting it on the nearest ListBoxEdit ancestor. Nothing
        /// happens if there is no such ancestor or the DataContext is not an IBidItemVM.
        /// </summary>
        protected void Select_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IBidItemVM item)
            {
                var parent = this.FindVisualParent<ListBoxEdit>();
                if (parent != null)
                {
                    parent.SelectedItem = item;
                }
            }
        }
        /// <summary>
        /// Opens the item for editing by making it the BidsViewModel's CurrentItem. This needs the
        /// ancestor list's DataContext to be that view model, and it does not change the list
        /// selection.
        /// </summary>
        protected void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is IBidItemVM item)
            {
                var parent = this.FindVisualParent<ListBoxEdit>();
                if (parent is not null)
                {
                    if (parent.DataContext is BidsViewModel vm)
                    {
                        vm.CurrentItem = item;
                    }
                }
            }
        }

        /// <summary>
        /// Only Down and Up are handled here, and any exception from setting SelectedIndex is
        /// discarded.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                var parent = this.FindVisualParent<ListBoxEdit>();
                if (parent is not null)
                {
                    try
                    {
                        parent.SelectedIndex++;
                    }
                    catch { }

                }
            }
            else if (e.Key == Key.Up)
            {
                var parent = this.FindVisualParent<ListBoxEdit>();
                if (parent is not null)
                {
                    try
                    {
                        // Up moves one row back but never below 0. For example, index 3 becomes 2,
                        // and index 0 or -1 (no selection) becomes 0.
                        if (parent.SelectedIndex > 0)
                        {
                            parent.SelectedIndex = parent.SelectedIndex - 1;
                        }
                        else
                        {
                            parent.SelectedIndex = 0;
                        }
                    }
                    catch { }

                }
            }


        }
    }
}
