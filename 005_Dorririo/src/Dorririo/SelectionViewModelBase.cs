/*
 * Base view model for screens that edit items from a repository and track a current item and
 * selected items. Each instance generates an id and uses it to get its own repository on first
 * access, and that repository's pending changes decide HasChanges. Closing goes through
 * FocusedEditorBoundary with the focused-editor registry, a discard flag and a save prompt.
 * RequestSaveAsync turns a save, don't save or cancel answer into a close or no-close result. A
 * cache release reported through IReleasesCacheOnClose is remembered, and
 * OnReloadAfterCacheRelease runs once when the view reopens. FindViewModels pairs a view model
 * type with a list of SelectionViewModelBase instances that is created on first use.
 */
using DorriRio.Shell;
using Cards.Micro;
using Cards.Services;
using Dorririo.UI.Components;
using Dorririo.UI;
using Calteto.Repository;
using DevExpress.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DorriRio
{
    public abstract class SelectionViewModelBase : ViewModelSaveBase, IFocusedEditorHost, IReleasesCacheOnClose
    {
        #region Class Variables

        IRepository rep;
        IDocumentVM _currentItem;

        public FocusedEditorRegistry FocusedEditors { get; } = new();
        protected string Id { get; private set; }
        private bool _cacheReleased;
        private bool _discardChanges;

        #endregion

        #region Constructors

        public SelectionViewModelBase(ILocator loc) :
            base(loc)
        {
            // A new GUID per instance is the key passed to Locator.Repository, so two instances
            // never share an id.
            Id = Guid.NewGuid().ToString();
        }

        #endregion

        #region Properties

        public IRepository Repository
        {
            get
            {
                // The repository is created on first read. Until then RepositoryId and
                // CacheRepository, which read the field directly, return null.
                return rep ??= Locator.Repository(Id);
            }
            set
            {
                Set(ref rep, value);
            }
        }

        /// <summary>
        /// Reading HasChanges creates the repository if it does not exist yet.
        /// </summary>
        public override bool HasChanges { get => Repository.HasChanges(); }

        protected void AcceptChanges()
        {
            Repository.AcceptChanges();
        }

        public string RepositoryId => rep?.Id;

        public virtual bool ReleasesCacheOnClose => false;

        public virtual IRepository CacheRepository => rep;

        public virtual bool DropsRepositoryOnClose => false;

        public virtual int ReleaseExtraCaches() => 0;

        void IReleasesCacheOnClose.OnCacheReleased()
        {
            _cacheReleased = true;
        }

        public void ReloadIfCacheReleased()
        {
            if (!_cacheReleased)
                return;

            // The flag is cleared before the hook runs, so each cache release triggers at most one
            // reload.
            _cacheReleased = false;
            OnReloadAfterCacheRelease();
        }

        protected virtual void OnReloadAfterCacheRelease() { }

        protected override Task<bool> CanCloseAsync()
        {
            // _discardChanges is true only after the user has chosen not to save in
            // RequestSaveAsync; OnReopen clears it again.
            return FocusedEditorBoundary.AllowCloseAsync(
                FocusedEditors,
                _discardChanges,
                () => HasChanges,
                () => RequestSaveAsync(),
                FocusedCommitPrompt.AskAsync);
        }

        protected override void OnReopen()
        {
            // Reopening clears the discard choice and ends the pending close attempt, so a later
            // close prompts again.
            _discardChanges = false;
            FocusedEditors.EndCloseAttempt();
            ReloadIfCacheReleased();
        }

        public override Task<bool> RequestSaveAsync()
        {
            // The returned task completes only when the dialog callback runs, or at once when
            // there is nothing to save.
            var source = new TaskCompletionSource<bool>();

            if (HasChanges)
            {
                // Resets any earlier discard choice so that it cannot carry over to this prompt.
                _discardChanges = false;
                // ask to save
                var msgWin = new AskToSaveView();
                msgWin.DataContext = this;
                DialogViewModel.ShowViewConfirm(msgWin, Locator, async result =>
                {
                    if (result == true)
                    {
                        // save, then close if the save worked
                        var saved = await FocusedEditorBoundary.SaveForCloseAsync(
                            FocusedEditors,
                            () => TrySave());
                        // A failed save yields false, so the close is refused and the changes
                        // stay.
                        source.SetResult(saved);
                    }
                    else if (result == null)
                    {
                        // don't save and don't close
                        source.SetResult(false);
                    }
                    else if (result == false)
                    {
                        // close anyway, make sure save doesn't happen
                        _discardChanges = true;
                        source.SetResult(true);
                    }
                }, null);
            }
            else
            {
                source.SetResult(true);
            }

            return source.Task;
        }

        public virtual IDocumentVM CurrentItem
        {
            get { return _currentItem; }
            set
            {
                // There is no equality check, so assigning the same item again still raises the
                // notification and runs CurrentItemChanged.
                _currentItem = value;
                RaisePropertyChanged(nameof(CurrentItem));

                CurrentItemChanged();
            }
        }

        public virtual void SelectionChanged()
        {
            RaiseSelectedItemsChanged();
        }

        public void Delete(IEnumerable items)
        {
            // The confirmation is synchronous, and DeleteItems, a no-op by default, runs only when
            // the user agrees.
            if (DialogService.Ask("Are you sure you want to\ndelete the selected items?", null, null))
            {
                DeleteItems(items);
            }
        }

        protected virtual void DeleteItems(IEnumerable items)
        {

        }

        protected virtual void CurrentItemChanged()
        {

        }

        #endregion

        #region ItemsEditControl

        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));

                // Listeners of SelectedItemsChanged are notified before the SelectedItemChanged
                // hook runs.
                RaiseSelectedItemsChanged();
                SelectedItemChanged();
            }
        }

        protected virtual void SelectedItemChanged()
        {

        }

        public virtual void EndEdit(object e)
        {

        }

        public event Action SelectedItemsChanged;

        public void RaiseSelectedItemsChanged()
        {
            SelectedItemsChanged?.Invoke();
        }

        public virtual IEnumerable<T> GetSelected<T>(string key = null)
        {
            // ToList makes each call return a separate list rather than a lazy query over the
            // current selection.
            return this.GetSelectedItems<T>(key).ToList();
        }

        public virtual IEnumerable<T> EditViewSelected<T>(string key = null)
        {
            return this.EditViewSelectedItems<T>(key).ToList();
        }

        public IEnumerable<T> GetSelected<T, K>(string key = null)
            where K : FrameworkElement
        {
            // K must derive from FrameworkElement and is passed on to GetSelectedItems together
            // with the key.
            return this.GetSelectedItems<T, K>(key).ToList();
        }

        #endregion
    }

    public class FindViewModels
    {
        private List<SelectionViewModelBase> _viewModels;

        public FindViewModels(Type vmType)
        {
            ViewModelType = vmType;
        }

        public List<SelectionViewModelBase> ViewModels
        {
            get
            {
                // The list is created on first read, so ViewModels is never null.
                if (_viewModels == null)
                {
                    _viewModels = new List<SelectionViewModelBase>();
                }
                return _viewModels;
            }
        }

        public Type ViewModelType { get; private set; }
    }
}
