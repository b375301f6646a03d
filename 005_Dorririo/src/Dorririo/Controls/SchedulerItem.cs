/*
 * Shows one card in a scheduler column and reports user interaction as bubbling routed events. A
 * left press followed by a release on the same item, without the pointer leaving it in between,
 * raises Selected; a left double click raises DoubleTap. IsSelected is set from outside, by the
 * Scheduler, and CornerRadius is available to the template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cards.Documents;
using Cards.Micro;

namespace DorriRio.Controls
{
    public class SchedulerItem : ContentControl
    {


        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(SchedulerItem), new PropertyMetadata(false));



        /// <summary>
        /// The default radius has every corner at zero.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
             DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(SchedulerItem), new PropertyMetadata(new CornerRadius() { TopLeft = 0, TopRight = 0 }));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var ct = Content;
            var dc = DataContext;
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Bubbles up, so the class handler registered by Scheduler receives it for any item.
        /// </summary>
        public static readonly RoutedEvent DoubleTapEvent = EventManager.RegisterRoutedEvent(
      "DoubleTap", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
      typeof(SchedulerItem));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler DoubleTap
        {
            add { AddHandler(DoubleTapEvent, value); }
            remove { RemoveHandler(DoubleTapEvent, value); }
        }


        private void RaiseTapEvent()
        {
            // Create a RoutedEventArgs instance. 
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(SchedulerItem.DoubleTapEvent);

            // Raise the event.
            RaiseEvent(routedEventArgs);
        }

        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
      "Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
      typeof(SchedulerItem));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        private void RaiseSelectEvent()
        {
            // Create a RoutedEventArgs instance. 
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(SchedulerItem.SelectedEvent);

            // Raise the event.
            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Only the left button raises DoubleTap; marking the mouse event handled keeps it from
        /// being processed further as an unhandled double click.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                RaiseTapEvent();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Records the press so that only a press and release on this same item count as a
        /// selection.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            leftmousebuttondown = true;
        }

        /// <summary>
        /// Leaving the item cancels a pending press, so pressing, dragging out and releasing
        /// elsewhere selects nothing.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            leftmousebuttondown = false;
        }

        bool leftmousebuttondown = false;
        /// <summary>
        /// Raises Selected only when the press also happened on this item; the flag is reset after
        /// every release.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (leftmousebuttondown)
            {
                RaiseSelectEvent();
            }
            leftmousebuttondown = false;
        }

        /// <summary>
        /// Points the default style key at this type so the theme's style for SchedulerItem
        /// applies.
        /// </summary>
        static SchedulerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SchedulerItem),
                new FrameworkPropertyMetadata(typeof(SchedulerItem)));
        }


    }
}
