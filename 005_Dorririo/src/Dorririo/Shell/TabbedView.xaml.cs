using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.Messaging;
using Cards.Micro;
using Calteto.Repository;
using Cards.Services;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using Dorririo.UI.Components;
using DorriRio.Blazor;

namespace DorriRio.Shell
{
    /// <summary>
    /// Interaction logic for TabbedView.xaml
    /// </summary>
    public partial class TabbedView : UserControl
    {
        // Commit-then-close bookkeeping for focused editor surfaces.
        // _commitBeforeClose marks a view already approved to close (its surfaces committed
        // successfully, or the clerk chose "continue without saving"). _commitInFlight guards
        // against re-entrant close attempts (a fresh close trigger while a commit is awaiting confirmation).
        private readonly HashSet<IClose> _commitBeforeClose = new HashSet<IClose>();
        private readonly HashSet<IClose> _commitInFlight = new HashSet<IClose>();

        public TabbedView()
        {
            InitializeComponent();
        }

        public void SetCurrentTab(DocumentPanel d)
        {
            d.IsActive = true;
        }
        /// <summary>
        /// Outside functional test mode, UI automation sees a main-window peer with no children
        /// instead of this control's own tree.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() // Fix Automation for ribbon buttons.
        {
            if (FunctionalTestMode.IsEnabled)
                return base.OnCreateAutomationPeer();
            return new FakeWindowsPeer(Application.Current.MainWindow);
        }

        /// <summary>
        /// async void: once the first await is reached, the docking manager has already read
        /// e.Cancel. Anything that must block the close has to happen before awaiting.
        /// </summary>
        private async void docking_DockItemClosing(object sender, ItemCancelEventArgs e)
        {
            if (DataContext is not TabbedViewModel ctx)
                return;
            if (e.Item is not DocumentPanel panel) return;
            if (panel.Content is not FrameworkElement fe) return;
            // Items that don't match these shapes close by the docking manager's default, without
            // CloseTab.
            if (fe.DataContext is not IClose ic) return;

            // A view already approved to close closes immediately.
            if (_commitBeforeClose.Contains(ic))
            {
                // If CloseTab raises this event again for the same view, that pass closes at once
                // instead of committing again.
                ctx.CloseTab(ic, true);
                return;
            }
            // A close triggered while the commit or its prompt is pending is refused, so only one
            // commit runs per view.
            if (_commitInFlight.Contains(ic))
            {
                e.Cancel = true;
                return;
            }

            // Focused editor surfaces: a Blazor hybrid host consults its classic view model too.
            // A window with no registered surface closes at once. With surfaces, replace the
            // immediate close with a commit-then-close: a failed commit asks "discard changes?"
            // - cancel keeps the window open.
            var host = ic as HybridFeatureHostViewModel;
            var registry = FocusedEditorBoundary.Registered(ic, host?.ClassicViewModel);
            if (registry == null)
            {
                ctx.CloseTab(ic, true);
                return;
            }
            // Set before the await; setting it after the first await would come too late to stop
            // the close.
            e.Cancel = true;
            _commitInFlight.Add(ic);
            FocusedCommitCloseResult outcome;
            try
            {
                outcome = await FocusedCommitClose.ResolveAsync(
                    () => registry.CommitAsync(),
                    FocusedCommitPrompt.AskAsync);
            }
            finally
            {
                // Cleared even if the commit or prompt throws, so the tab can be closed again
                // later.
                _commitInFlight.Remove(ic);
            }

            if (outcome == FocusedCommitCloseResult.Canceled)
                return; // the user cancelled; the window must not close

            // Skips commits for the close that follows so surfaces are not committed twice,
            // whether the commit succeeded or changes were discarded.
            registry.SkipCommitsForClose();
            _commitBeforeClose.Add(ic);
            try
            {
                ctx.CloseTab(ic, true);
            }
            finally
            {
                // Removed once CloseTab returns, so the approval only covers the close this
                // handler started.
                _commitBeforeClose.Remove(ic);
            }
        }
    }

    /// <summary>
    /// Window automation peer that reports no children.
    /// </summary>
    public class FakeWindowsPeer : WindowAutomationPeer
    {
        public FakeWindowsPeer(Window window) : base(window)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            return new List<AutomationPeer>(); // prevent real window from being returned in path.
        }
    }
}
