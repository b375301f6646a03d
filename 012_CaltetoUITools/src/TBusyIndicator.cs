/*
 * Busy-overlay content control that keeps overlays from stacking. ShowIndicator, a read-only
 * dependency property for the template, is true only when this indicator is busy and no ancestor
 * indicator is busy. When IsBusy changes or the control loads, it recomputes its own flag, then
 * walks its visual and logical descendants to recompute theirs. An inner overlay therefore hides
 * while an outer one shows, and comes back when the outer one stops if it is still busy. Both
 * walks keep a visited set, so no node is processed twice.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calteto.UI.Tools
{
    public class TBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(TBusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        /// <summary>
        /// Only this class holds the key, so ShowIndicator can be set here but not from XAML or
        /// bindings.
        /// </summary>
        private static readonly DependencyPropertyKey ShowIndicatorPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ShowIndicator), typeof(bool), typeof(TBusyIndicator), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowIndicatorProperty = ShowIndicatorPropertyKey.DependencyProperty;

        public static readonly DependencyProperty AnimationTypeProperty =
            DependencyProperty.Register(nameof(AnimationType), typeof(BusyIndicatorType), typeof(TBusyIndicator), new PropertyMetadata(BusyIndicatorType.Flower));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(TBusyIndicator), new PropertyMetadata(null));

        public static readonly DependencyProperty OverlayBackgroundProperty =
            DependencyProperty.Register(nameof(OverlayBackground), typeof(Brush), typeof(TBusyIndicator), new PropertyMetadata());

        /// <summary>
        /// Points the default style key at this type, so the look comes from a theme style keyed to
        /// TBusyIndicator.
        /// </summary>
        static TBusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TBusyIndicator), new FrameworkPropertyMetadata(typeof(TBusyIndicator)));
        }

        public TBusyIndicator()
        {
            // Refreshing on load covers an indicator that became busy before it was in the tree,
            // when it had no ancestors to check yet.
            Loaded += OnLoaded;
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public bool ShowIndicator => (bool)GetValue(ShowIndicatorProperty);

        public BusyIndicatorType AnimationType
        {
            get => (BusyIndicatorType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public Brush OverlayBackground
        {
            get => (Brush)GetValue(OverlayBackgroundProperty);
            set => SetValue(OverlayBackgroundProperty, value);
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TBusyIndicator indicator = (TBusyIndicator)d;
            indicator.RefreshShown();
            // Descendants are refreshed because their flag depends on this IsBusy; e.g. with outer
            // and inner both busy, the outer going idle turns the inner ShowIndicator from false
            // to true.
            indicator.RefreshDescendantIndicators();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefreshShown();
            RefreshDescendantIndicators();
        }

        private void RefreshShown()
        {
            SetValue(ShowIndicatorPropertyKey, IsBusy && !HasBusyAncestor());
        }

        private bool HasBusyAncestor()
        {
            DependencyObject? current = this;
            HashSet<DependencyObject> visited = new HashSet<DependencyObject>();
            // The start node is recorded before moving up, so the busy check runs only on
            // ancestors and never on this control; a failed visited.Add ends the loop on a parent
            // chain that cycles.
            while (current != null && visited.Add(current))
            {
                current = NextParent(current);
                if (current is TBusyIndicator indicator && indicator.IsBusy)
                {
                    return true;
                }
            }
            return false;
        }

        private static DependencyObject? NextParent(DependencyObject node)
        {
            // The visual parent is preferred; a non-visual node, or a visual with no visual
            // parent, falls back to its logical parent.
            DependencyObject? parent = node is Visual
                ? VisualTreeHelper.GetParent(node)
                : null;
            return parent ?? LogicalTreeHelper.GetParent(node);
        }

        private void RefreshDescendantIndicators()
        {
            HashSet<TBusyIndicator> indicators = new HashSet<TBusyIndicator>();
            HashSet<DependencyObject> visited = new HashSet<DependencyObject>();
            WalkDescendants(this, indicators, visited);
        }

        private void WalkDescendants(DependencyObject node, HashSet<TBusyIndicator> indicators, HashSet<DependencyObject> visited)
        {
            if (!visited.Add(node))
            {
                return;
            }

            // The root is skipped because the caller has already refreshed it, and indicators.Add
            // keeps each nested indicator to a single refresh.
            if (!ReferenceEquals(node, this))
            {
                if (node is TBusyIndicator indicator && indicators.Add(indicator))
                {
                    indicator.RefreshShown();
                }
            }

            HashSet<DependencyObject> logicalChildren = new HashSet<DependencyObject>();

            if (node is Visual)
            {
                int count = VisualTreeHelper.GetChildrenCount(node);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(node, i);
                    // Visual children are recorded so the logical pass below does not start a
                    // second walk from the same child.
                    logicalChildren.Add(child);
                    WalkDescendants(child, indicators, visited);
                }
            }

            // Logical children are read only for framework elements; any other node ends after its
            // visual children.
            if (!(node is FrameworkElement || node is FrameworkContentElement))
            {
                return;
            }

            foreach (object child in LogicalTreeHelper.GetChildren(node))
            {
                // Logical children that are not DependencyObjects, such as plain content objects,
                // are skipped.
                if (child is DependencyObject dependencyChild && logicalChildren.Add(dependencyChild))
                {
                    WalkDescendants(dependencyChild, indicators, visited);
                }
            }
        }
    }
}
