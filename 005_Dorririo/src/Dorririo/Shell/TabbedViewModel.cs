/*
 * Hosts view models as closable document tabs, keeping two parallel collections: tabs holds the
 * IClose view models and _tabs holds the DocumentPanel wrapping each one's located view, linked
 * through the view's DataContext. View models arrive through the messenger registration, which
 * opens a new panel or activates the existing one. Closing runs the other way: a successful Close
 * event removes the model and its panel, and removing a panel asks its DataContext to close, so
 * CloseTab guards against re-entering itself. OneTabLeft and NoTabsOpen report when the count
 * drops to one or zero.
 */
using Cards.Micro;
using DevExpress.Xpf.Docking;
using DorriRio.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Calteto.Data;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio.Shell
{
    public class TabbedViewModel : ScreenViewModel, IDisposable
    {
        private ObservableCollection<IClose> tabs;
        private DeferredRemoveCollection<DocumentPanel> _tabs;
        private object currentTab;
        /// <summary>
        /// Uses reference identity, so two view models that compare equal by Equals are still
        /// guarded separately.
        /// </summary>
        private readonly HashSet<IClose> _closingTabs = new(ReferenceEqualityComparer.Instance);
        private RelayCommandAction closeTabCommand;
        private TMessenger caller;
        public ICommand CloseTabCommand => closeTabCommand ??= new RelayCommandAction(CloseTab1);

        public TabbedViewModel(TMessenger ac) : base(ac.Locator)
        {
            caller = ac;
            // Every IClose sent through the messenger is routed to ShowTab until Dispose
            // unregisters this instance.
            caller.Register<IClose>(this, ShowTab);
            tabs = [];
            // Each call of the registered delegate yields a fresh list copy of the open view
            // models; the registration is disposed in Dispose.
            _openTabsRegistration = DesktopCacheRelease.RegisterOpenTabs(() => tabs.Cast<object>().ToList());
            _tabs = [];
            DorriRio.Tools.WeakEventManagerHelper.WeakCollectionChanged(_tabs, _tabs_CollectionChanged);
        }

        private void _tabs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions request a close, and only for the first removed panel; the empty
            // check below runs after every kind of change.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    var tab = e.OldItems[0] as DocumentPanel;
                    var content = tab?.Content as Control;
                    if (content != null)
                    {
                        var dc = content.DataContext as IClose;
                        if (dc != null)
                        {
                            // The returned task is not awaited, so its outcome does not affect
                            // this handler.
                            dc.RequestCloseAsync();
                        }
                    }
                }
            }
            if (_tabs.Count == 0)
            {
                RaiseNoTabsOpen();
            }
        }

        private void ShowTab(IClose o)
        {
            // A model already in tabs only gets its panel activated, so repeated messages for it
            // never add a second entry.
            if (tabs.Contains(o) == false)
            {
                if (o is CloseViewModel cvm)
                {
                    cvm.Reopen();
                }
                AddTab(o);
                tabs.Add(o);
                o.Close += CloseTab;
                // Removing before adding keeps at most one ReleaseCacheOnClose subscription when
                // the same model is shown again after closing.
                o.Close -= ReleaseCacheOnClose;
                o.Close += ReleaseCacheOnClose;
            }
            else
            {
                SetActiveItem(o);
            }
        }

        private void AddTab(IClose close)
        {
            DocumentPanel tab = new()
            {
                AllowClose = true,
                ShowCloseButton = true,
                ShowTabCaptionImage = false,
            };
            tab.SetBinding(BaseLayoutItem.TabCaptionProperty, new Binding { Source = close, Path = new PropertyPath("DisplayName"), Mode = BindingMode.OneWay });
            // If no FrameworkElement is located, the panel built above is discarded and nothing is
            // added to _tabs.
            if (BootStrapper.LocateAndBindView(close, Locator) is FrameworkElement c)
            {
                tab.Content = c;
                _tabs.Add(tab);
                // The new panel becomes both the current item and the active tab.
                CurrentItem = tab.Content;
                tab.IsActive = true;
            }
        }

        private void SetActiveItem(IClose vm)
        {
            var tab = Find(vm);
            if (tab != null)
            {
                // Every attached TabbedView is told to select the found panel.
                GetViews<TabbedView>().Apply(v => v.SetCurrentTab(tab));
            }
        }

        private DocumentPanel Find(IClose vm)
        {
            foreach (var tab in _tabs)
            {
                // == on object compares references, so the panel must host the very instance
                // passed in.
                if (tab.Content is Control c && c.DataContext == vm)
                {
                    return tab;
                }
            }
            return null;
        }

        public void ClearTabs()
        {
            tabs.Clear();
            _tabs.Clear();
        }

        protected override async Task<bool> CanCloseAsync()
        {
            try
            {
                // ToList snapshots tabs because closing a model can remove it from tabs while the
                // requests run; all requests run together and a single false vetoes the whole
                // close.
                if ((await Task.WhenAll(tabs.ToList().Select(t => t.RequestCloseAsync()))).Any(b => !b))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception from any request is reported through the locator and also vetoes
                // the close.
                this.Locator.SendError(ex);
                return false;
            }
            return true;
        }

        public override bool HasChanges => tabs.Any(t => t.HasChanges);

        public ObservableCollection<DocumentPanel> Tabs => _tabs;

        public object CurrentItem
        {
            get
            {
                return currentTab;
            }
            set
            {
                currentTab = value;
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }

        public void CloseTab(IClose tab, bool success)
        {
            // Guard against re-entrancy: RemoveTab fires DeferredRemoveCollection.CollectionChanged,
            // which calls RequestCloseAsync on the tab if its content is a Control, which in turn
            // issues another RequestClose and can cause a recursive re-entrancy.
            if (tab is null || !success || !_closingTabs.Add(tab))
            {
                return;
            }
            try
            {
                // already removed this tab? nothing to do
                if (tabs.Contains(tab) == false && Find(tab) == null)
                {
                    return;
                }
                // When RemoveTab below fires CollectionChanged and the model raises Close again,
                // the nested CloseTab call returns at the guard because the model is still in
                // _closingTabs.
                tabs.Remove(tab);
                RemoveTab(tab);
                // For example, with three tabs open, closing one leaves two and raises nothing;
                // closing another leaves one and raises OneTabLeft with it.
                if (tabs.Count == 1)
                {
                    RaiseOneTabLeft(tabs[0]);
                }
            }
            finally
            {
                // Releasing the guard in finally lets the same model be closed again after it is
                // reopened, even if removal throws.
                _closingTabs.Remove(tab);
            }
        }

        private void ReleaseCacheOnClose(IClose tab, bool success)
        {
            if (!success)
            {
                return; // the close was cancelled
            }
            // Passes a copy of the models still open; when Close handlers run in subscription
            // order, CloseTab has already removed this model from tabs.
            DesktopCacheRelease.ReleaseOnClose(Locator, tab, tabs.Cast<object>().ToList());
        }

        private void RemoveTab(IClose c)
        {
            var found = _tabs.FirstOrDefault(tab => tab.Content is Control c2 && c2.DataContext == c);
            if (found != null)
            {
                _tabs.Remove(found);
            }
        }

        public event Action<IClose> OneTabLeft;

        public event Action NoTabsOpen;

        private void RaiseOneTabLeft(IClose tab)
        {
            OneTabLeft?.Invoke(tab);
        }

        private void RaiseNoTabsOpen()
        {
            NoTabsOpen?.Invoke();
        }

        public void Dispose()
        {
            // The open-tabs registration and the messenger routing stop before both collections
            // are cleared.
            _openTabsRegistration.Dispose();
            caller.Unregister(this);
            _tabs.Clear();
            tabs.Clear();
        }

        private void CloseTab1()
        {
        }

        private readonly IDisposable _openTabsRegistration;
    }
}
