/*
 * Code-behind for the bid takeoff tab. It passes list and context-menu actions (copy, cut, paste,
 * merge, delete, move, link, info) to the BidsViewModel held in DataContext, and does nothing when
 * DataContext is another type. On each data-context change it drops the old ItemAdded subscription
 * and subscribes to the new view model, so each added item is activated in takeoffList. Selection
 * actions read takeoffList's selection, which GetSelection narrows to the row a menu was opened on
 * when that row is not selected. Committed edits are recalculated through the enclosing
 * BidTakeoffView, and a template selector and two visibility converters follow.
 */
#region Using directives

using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Micro;
using Cards.Services;

using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;

using DorriRio.Blazor;

using Dorririo.UI;

using System.Collections;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

#endregion

namespace DorriRio.Bids {
    /// <summary>
    /// Interaction logic for TakeoffTabView.xaml
    /// </summary>
    public partial class TakeoffTabView : LocatorUserControl {
        /// <summary>
        /// Subscription to the current BidsViewModel's ItemAdded. It is disposed and replaced on
        /// every DataContext change, so an earlier view model cannot keep activating items in this
        /// list.
        /// </summary>
        private System.IDisposable? itemAddedSub;

        public TakeoffTabView() {
            InitializeComponent();
            DataContextChanged += TakeoffTabView_DataContextChanged;
        }

        /// <summary>
        /// Runs on each DataContext change, including a change to null or to a non-BidsViewModel;
        /// in those cases the old subscription is dropped and nothing replaces it.
        /// </summary>
        private void TakeoffTabView_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            itemAddedSub?.Dispose();
            if (e.NewValue is BidsViewModel bvm) {
                itemAddedSub = bvm.ItemAdded.Subscribe(item => {
                    ActivateItem(item);
                });

            }
        }

        /// <summary>
        /// Applied by ItemAdded.  Activates the new item in the takeoff list.
        /// </summary>
        /// <param name="item"></param>
        private void ActivateItem(IBidItem item) {
            takeoffList.ActivateItem(item);
        }

        /// <summary>
        /// Overload that also names a property, which is passed on to takeoffList.ActivateItem.
        /// </summary>
        private void ActivateItem(IBidItem item, string property) {
            takeoffList.ActivateItem(item, property);
        }

        /// <summary>
        /// Deletes whatever takeoffList currently has selected; an empty selection is passed on
        /// unchanged.
        /// </summary>
        private void DeleteSelection(object sender, RoutedEventArgs e) {
            if (DataContext is BidsViewModel bvm) {
                var items = SelectedItems;

                bvm.DeleteSelection(items);
            }
        }

        private void CopySelectionClick(object sender, System.Windows.RoutedEventArgs e) {
            CopySelection();
        }

        /// <summary>
        /// When the caller passes no items, the current list selection is used. The button handler
        /// copies the selection, while context-menu handlers pass the items GetSelection resolved.
        /// </summary>
        private void CopySelection(IEnumerable<object>? items = null) {
            if (DataContext is BidsViewModel bvm) {
                items ??= SelectedItems;

                bvm.CopySelection(items);
            }
        }

        private void MergeSelectionClick(object sender, System.Windows.RoutedEventArgs e) {
            if (DataContext is BidsViewModel bvm) {
                var items = SelectedItems;

                bvm.MergeSelection(items);
            }
        }

        private void ClearSelection_Click(object sender, System.Windows.RoutedEventArgs e) {
            DeselectChildren();
        }

        /// <summary>
        /// Resets both takeoffList.SelectedItem and its Selection collection.
        /// </summary>
        public void DeselectChildren() {
            takeoffList.SelectedItem = null;
            takeoffList.Selection.Clear();
        }

        /// <summary>
        /// The clicked MenuItem is taken from e.OriginalSource rather than sender, so each
        /// generated submenu entry supplies its own MenuName, whose Name picks the ancillary part
        /// to create.
        /// </summary>
        private void AddAncillary_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (DataContext is BidsViewModel vm) {
                if (e.OriginalSource is MenuItem mi) {
                    if (mi.DataContext is MenuName mn) {
                        vm.CreateAncillaryPart(mn.Name);
                    }
                }
            }
        }

        /// <summary>
        /// The edited row's calculation comes from args.FirstSource's DataContext, with
        /// args.OriginalSource as the fallback. A base part is awaited on Processing.Busy() first,
        /// and then the enclosing BidTakeoffView recalculates it. With no BidTakeoffView ancestor
        /// nothing is recalculated, but the AutoCombineScope check below still runs.
        /// </summary>
        private async void takeoffList_EditCommited(object sender, EditCommittedEventArgs args) {
            var v = this.FindAncestor<BidTakeoffView>();

            if (v != null) {               
                if (args.FirstSource is FrameworkElement ft && ft.DataContext is ICalculation ic) {
                    if (ic is IBasePart bp) {
                        await bp.Processing.Busy();
                    }
                    await v.Recalc(ic);
                } else if (args.OriginalSource is FrameworkElement et && et.DataContext is ICalculation oc) {
                    if (oc is IBasePart bp) {
                        await bp.Processing.Busy();
                    }
                    await v.Recalc(oc);
                }
            }

            // An edit to AutoCombineScope can change whether quickscope should show, so its
            // Visibility binding is re-read from the source by hand.
            if (args.Property == "AutoCombineScope") {
                quickscope.GetBindingExpression(VisibilityProperty).UpdateTarget();
            }
        }

        /// <summary>
        /// An edit request and a double click both make the row's item the view model's
        /// CurrentItem; items that are not IBidItemVM are ignored.
        /// </summary>
        private void takeoffList_RequestEditItem(object obj) {
            if (DataContext is BidsViewModel vm) {
                if (obj is IBidItemVM ivm) {
                    vm.CurrentItem = ivm;
                }
            }
        }

        private void takeoffList_ItemDoubleClick(object sender, RowDoubleClickEventArgs ad) {
            if (DataContext is BidsViewModel vm) {
                if (ad.Item is IBidItemVM ivm) {
                    vm.CurrentItem = ivm;
                }
            }
        }

        private void MovePartPrevious_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (takeoffList.SelectedItem is IBidItemVM bi) {
                MovePrevious(bi);
            }
        }

        /// <summary>
        /// Moves the item one place earlier through the view model, re-sorts the list, then
        /// reselects the item. The reselect is queued at ApplicationIdle priority, so it runs after
        /// higher-priority dispatcher work; CurrentItemMoved fires synchronously before it.
        /// </summary>
        public void MovePrevious(IBidItemVM bi) {
            IBidItemVM item;

            if (DataContext is BidsViewModel vm && bi != null) {
                item = bi;
                vm.MovePartPrevious(item);
                takeoffList.ReSort();
                Dispatcher.InvokeAsync( () => takeoffList.SelectedItem = item,
                     DispatcherPriority.ApplicationIdle);
                CurrentItemMoved?.Invoke(item);
            }
        }

        /// <summary>
        /// Mirror of MovePrevious that uses MovePartNext, with the same order of re-sort, deferred
        /// reselect and event.
        /// </summary>
        public void MoveNext(IBidItemVM bi) {
            IBidItemVM item;

            if (DataContext is BidsViewModel vm && bi != null) {
                item = bi;
                vm.MovePartNext(item);
                takeoffList.ReSort();
                Dispatcher.InvokeAsync(() => takeoffList.SelectedItem = item,
                    DispatcherPriority.ApplicationIdle);
                CurrentItemMoved?.Invoke(item);
            }
        }

        private void MovePartNext_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (takeoffList.SelectedItem is IBidItemVM bi) {
                MoveNext(bi);
            }
        }

        /// <summary>
        /// Raised after a move with the moved item, before the deferred reselect has run.
        /// </summary>
        public event Action<IBidItem>? CurrentItemMoved;



        private void CutSelectionClick(object sender, System.Windows.RoutedEventArgs e) {
            CutSelection();
        }

        /// <summary>
        /// With nothing selected, the view model's CurrentItem is cut instead, but only when it is
        /// an IBidItem that BidPastePlanner.CanCut accepts; otherwise the empty set is passed on.
        /// </summary>
        private void CutSelection(IEnumerable<object>? items = null) {
            if (DataContext is BidsViewModel vm) {
                items ??= SelectedItems;

                if (!items.Any() && vm.CurrentItem is IBidItem bi &&
                    BidPastePlanner.CanCut(bi)) {
                    items = new[] { bi };
                }

                vm.CutSelection(items);
            }
        }

        /// <summary>
        /// Read from takeoffList afresh on each access rather than cached.
        /// </summary>
        private IEnumerable<object> SelectedItems {
            get {
                return takeoffList.Selection.GetSelectedItems();

            }
        }

        private void CopyItems(object sender, System.Windows.RoutedEventArgs e) {
            var items = GetSelection(sender);

            CopySelection(items);
        }

        /// <summary>
        /// Resolves what a context-menu action applies to. If the item under the menu is part of
        /// the selection, the whole selection is used; otherwise only that item is used, and with
        /// no item the result is empty. For example, with rows A, B and C selected, a menu on B
        /// acts on all three, while a menu on unselected D acts on D alone.
        /// </summary>
        private IEnumerable<object> GetSelection(object sender) {
            var dc = GetDataContext(sender);

            var items = SelectedItems;

            if (items.Contains(dc)) {
                return items;
            }

            if (dc != null) {
                return new[] { dc };
            }

            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// The sender may be the item itself, or an element whose data context, found through the
        /// GetDataContext extension, is an IBidItem; anything else gives null.
        /// </summary>
        private IBidItem? GetDataContext(object sender) {
            return sender switch {
                IBidItem bi => bi,
                FrameworkElement fe => fe.GetDataContext() as IBidItem,
                _ => null
            };
        }

        /// <summary>
        /// Pastes at the item under the menu when one is found, otherwise calls the overload that
        /// takes no target.
        /// </summary>
        private void PasteItems(object sender, System.Windows.RoutedEventArgs e) {
            if (DataContext is BidsViewModel vm) {
                var dc = GetDataContext(sender);

                if (dc != null) {
                    vm.PasteSelection(dc);
                } else {
                    vm.PasteSelection();
                }
            }
        }

        private void CutItems(object sender, System.Windows.RoutedEventArgs e) {
            var items = GetSelection(sender);

            CutSelection(items);
        }

        /// <summary>
        /// Acts only when the clicked element's DataContext is a basePart, which
        /// materialEX.SetIsAncillary then updates.
        /// </summary>
        private void RefreshAncillaryClick(object sender, System.Windows.RoutedEventArgs e) {
            if (sender is FrameworkElement fe) {
                if (fe.DataContext is basePart bp) {
                    materialEX.SetIsAncillary(bp);
                }
            }
        }

        private void PasteLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            if (DataContext is BidsViewModel vm) {
               
                vm.PasteLink();
            }
        }

        private void ExplodeLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            if (DataContext is BidsViewModel vm) {
                var items = GetSelection(sender);

                vm.ExplodeLink(items);
            }
        }

        /// <summary>
        /// Passes the updated item from ScopeUpdatedEventArgs; if the args are another type or the
        /// item is not an ICalculation, null is passed.
        /// </summary>
        private void BidScopeUpdated(object sender, RoutedEventArgs e) {
            if (DataContext is BidsViewModel vm) {
                vm.FastRecalculateScopes((e as ScopeUpdatedEventArgs)?.Item as ICalculation);
            }
        }

        private void takeoffList_RequestLevelUp(object obj) {
            if (DataContext is BidsViewModel vm) {
                vm.GoUp();
            }
        }

        /// <summary>
        /// Uses the list's single SelectedItem, not the multi-selection; nothing happens when no
        /// item is selected.
        /// </summary>
        private void InfoLinkClick(object sender, System.Windows.RoutedEventArgs e) {
                var i = takeoffList.SelectedItem as IBidItem;

            if (i != null) {
            if (DataContext is BidsViewModel vm) {
                vm.ShowInfo(i);
                }
            }
            
        }

        private void FixBidIds_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is BidsViewModel vm)
            {
                vm.FixBidIds();
            }
        }

    }

    /// <summary>
    /// Entries flagged IsSeparator get SeparatorTemplate; every other item, including items that
    /// are not MenuName, gets MenuTemplate.
    /// </summary>
    public class MenuSelector : DataTemplateSelector
    {
        public DataTemplate? MenuTemplate { get; set; }
        public DataTemplate? SeparatorTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container) {
            if (item is MenuName name && name.IsSeparator)
            return SeparatorTemplate;
            
            return MenuTemplate;
        }
    }

    /// <summary>
    /// Visible only for baseGroup instances and collapsed for everything else, including null;
    /// conversion is one-way, so ConvertBack throws.
    /// </summary>
    public class IsGroupConverter:IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
        {
            if (value is baseGroup)
                return Visibility.Visible;
            else 
                return Visibility.Collapsed;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

     /// <summary>
     /// Visible only for an IBaseGroupVM that bidGroupEX.IsInAutoScope accepts; conversion is
     /// one-way.
     /// </summary>
     public class ScopeVisibleConverter : IValueConverter
     {
         public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             if (value is IBaseGroupVM bg && bidGroupEX.IsInAutoScope(bg)) {
                 return Visibility.Visible;
             }
             return Visibility.Collapsed;
         }

         public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
         {
             throw new NotSupportedException();
         }
     }
}
