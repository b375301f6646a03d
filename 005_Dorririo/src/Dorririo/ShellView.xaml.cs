/*
 * Code-behind for the shell window: after the components load it wires the notifications drawer
 * and places the view model's active content. In functional UI test mode, ActiveContent is first
 * moved into LayoutRoot so it fills row 3 across both columns; the view model's active content is
 * then located, bound and shown before and after any requested startup navigation. A preview mouse
 * handler walks the visual and logical trees to decide whether a press fell outside the drawer.
 * UpdateContent replaces the shown content only when the DataContext supplies a locator.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cards.Micro;
using Cards.Services;
using Dorririo.UI.ViewModels;
using DorriRio.Blazor;
using Calteto.Repository;

namespace DorriRio
{
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
            InitBindings();
        }

        /// <summary>
        /// For functional UI test runs, moves <see cref="ActiveContent"/> into <c>LayoutRoot</c>. Tags the shell
        /// with the automation id <c>FunctionalTest.ShellLoaded</c>, pushes the shell's active content, applies
        /// the requested startup navigation via <see cref="ShellViewModel.ApplyFunctionalTestNavigation"/> and
        /// pushes the active content again.
        /// </summary>
        public void EnsureFunctionalTestContent(ShellViewModel shell)
        {
            ReparentActiveContentForFunctionalUiTests();
            AutomationProperties.SetAutomationId(this, "FunctionalTest.ShellLoaded");
            // The first push shows the content the shell starts with.
            PushActiveContent(shell);
            if (!string.IsNullOrWhiteSpace(FunctionalTestNavigation.RequestedTarget))
            {
                shell.ApplyFunctionalTestNavigation();
            }

            // The second push picks up any change navigation made to shell.ActiveContent.
            PushActiveContent(shell);
        }

        private void ReparentActiveContentForFunctionalUiTests()
        {
            // Repeat calls return here once LayoutRoot is the parent, so the element is never
            // added twice.
            if (!FunctionalTestMode.IsEnabled || ReferenceEquals(ActiveContent.Parent, LayoutRoot))
            {
                return;
            }

            // The busy host is emptied and hidden before the add, because WPF refuses to add an
            // element that still has another parent.
            MainContentBusy.Content = null;
            MainContentBusy.Visibility = Visibility.Collapsed;
            System.Windows.Controls.Grid.SetRow(ActiveContent, 3);
            System.Windows.Controls.Grid.SetColumnSpan(ActiveContent, 2);
            ActiveContent.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            ActiveContent.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            LayoutRoot.Children.Add(ActiveContent);
        }

        private void PushActiveContent(ShellViewModel shell)
        {
            // A null active content leaves the displayed content unchanged.
            if (shell.ActiveContent is not { } activeContent)
            {
                return;
            }

            // If the located view is not a UIElement, the previous content stays on screen.
            if (BootStrapper.LocateAndBindView(activeContent, shell.Locator) is UIElement ui)
            {
                ActiveContent.Content = ui;
            }
        }

        /// <summary>
        /// Closes the open notifications drawer when the user presses outside its sheet.
        /// Presses on the drawer's sheet, the notifications toggle button, or anything
        /// nested inside them leave the drawer open.
        /// </summary>
        private void OnLayoutPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!NotificationsDrawerView.IsShowing ||
                NotificationsDrawerView.DataContext is not NotificationsViewModel notificationsVm ||
                !notificationsVm.IsOpen)
            {
                return;
            }

            // A press whose source is not a DependencyObject closes the drawer.
            if (e.OriginalSource is DependencyObject source)
            {
                if (IsWithin(source, NotificationsDrawerView.SheetElement) ||
                    IsWithin(source, ToggleNotifications))
                {
                    return;
                }
            }

            notificationsVm.Close();
        }

        private static bool IsWithin(DependencyObject node, DependencyObject ancestor)
        {
            while (node != null)
            {
                if (ReferenceEquals(node, ancestor))
                {
                    return true;
                }

                // Visual and Visual3D nodes step up the visual tree; other nodes, such as text
                // content elements, use the logical parent, since VisualTreeHelper rejects them.
                // The walk ends with false at the root, where the parent is null.
                node = node is Visual || node is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(node)
                    : LogicalTreeHelper.GetParent(node);
            }

            return false;
        }

        private void InitBindings()
        {
        }

        private void UpdateContent(IClose obj)
        {
            // Without a locator on the DataContext, the call does nothing.
            if (DataContext is IHaveLocator locator)
            {
                ActiveContent.Content = BootStrapper.LocateAndSetView(obj, locator.Locator);
            }
        }
    }
}
