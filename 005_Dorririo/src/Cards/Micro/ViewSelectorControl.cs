/*
 * ContentControl that shows a view for its ViewModel. A change to either the Locator or the
 * ViewModel dependency property reruns SetContent. SetContent asks BootStrapper.LocateAndSetView
 * for a view and puts either that view or a fallback message into Content.
 */
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;

namespace Cards.Micro
{
    public class ViewSelectorControl : ContentControl
    {


        protected void SetContent()
        {
            object viewModel = ViewModel;
            // A null view model leaves the current Content in place, so clearing ViewModel does
            // not clear the view already shown.
            if (viewModel != null)
            {
                // SetContent runs on every change to either property, so setting both runs it
                // twice; a run made while Locator is still unset passes null here.
                var v = BootStrapper.LocateAndSetView(viewModel, Locator);
                if (v != null)
                {
                    Content = v;
                }
                else
                {
                    // The text itself becomes the Content when no view is returned.
                    Content = "Could not locate view";
                }
            }
        }

        public ILocator Locator
        {
            get { return (ILocator)GetValue(LocatorProperty); }
            set { SetValue(LocatorProperty, value); }
        }

        private static void LocatorChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ViewSelectorControl vc = d as ViewSelectorControl;
            if (vc != null)
            {
                vc.SetContent();
            }

        }

        // Using a DependencyProperty as the backing store for Locator.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LocatorProperty =
            DependencyProperty.Register("Locator", typeof(ILocator), typeof(ViewSelectorControl), new PropertyMetadata(null, LocatorChanged));

        public object ViewModel
        {
            get { return GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void ViewModelChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ViewSelectorControl vc = d as ViewSelectorControl;
            if (vc != null)
            {
                vc.SetContent();
            }
        }

        // Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(object), typeof(ViewSelectorControl), new PropertyMetadata(null, ViewModelChanged));

    }
}
