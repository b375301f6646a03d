using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using Calteto.Repository;
using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using Dorririo.UI.Components;
using System.Linq;
using Calteto.Tools;
using System.Threading.Tasks;
using DorriRio.Services;
using System.ComponentModel;
using DorriRio.Tools;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorriRio
{
    public abstract class CardsViewModelBase : SelectionViewModelBase
    {
        /// <summary>
        /// Set to a new Guid in the constructor, so each instance has its own value; SaveKey
        /// exposes it as a string.
        /// </summary>
        private readonly Guid _senderId;
        /// <summary>
        /// Counts the Disable calls that are still open; IsEnabled can be true only while this is
        /// zero.
        /// </summary>
        protected int _disabledCount;
        protected TMessenger _caller;
        PropertyChangedNotifier _canNotifier;
        PropertyChangedNotifier _hideNotifier;

        /// <summary>
        /// Incremented when Save starts and decremented after the commit-and-save step returns.
        /// </summary>
        protected IsCounter saveCounter = new IsCounter();

        public bool IsAuthenticated => User()?.IsAuthenticated ?? false;

        public bool IsAuthorized(string role)
        {
            // In design mode every view-authorization check passes without consulting a user.
            if (IsInDesignMode) return true;
            var u = User();
            return u != null && CardsAuthorization.IsViewAuthorized(u, role);
        }
        public bool IsAuthorized(Group group)
        {
            if (IsInDesignMode) return true;
            var u = User();
            return u != null && CardsAuthorization.IsViewAuthorized(u, group);
        }
        public bool IsAuthorized(params string[] roles)
        {
            if (IsInDesignMode) return true;
            var u = User();
            return u != null && CardsAuthorization.IsViewAuthorized(u, roles);
        }
        public bool NotAuthenticated => !IsAuthenticated;

        public bool NotAuthorized(string role)
        {
            // This mirrors IsAuthorized: design mode reports authorized, and a null user counts as
            // not authorized.
            if (IsInDesignMode) return false;
            var u = User();
            return u == null || CardsAuthorization.NotViewAuthorized(u, role);
        }
        public bool NotAuthorized(Group group)
        {
            if (IsInDesignMode) return false;
            var u = User();
            return u == null || CardsAuthorization.NotViewAuthorized(u, group);
        }
        public bool NotAuthorized(params string[] roles)
        {
            if (IsInDesignMode) return false;
            var u = User();
            return u == null || CardsAuthorization.NotViewAuthorized(u, roles); ;
        }
        protected bool IsCreateAuthorized(string role)
        {
            return CardsAuthorization.IsCreateAuthorized(User(), role);
        }
        protected bool NotCreateAuthorized(string role)
        {
            return !(IsCreateAuthorized(role));
        }
        protected bool IsEditAuthorized(string role)
        {
            var u = User();
            return u != null && CardsAuthorization.IsEditAuthorized(u, role);
        }
        protected bool NotEditAuthorized(string role)
        {
            return !(IsEditAuthorized(role));
        }
        protected bool IsAdministrator()
        {
            var u = User();
            return u != null && userEX.IsAdministrator(u);
        }
        protected bool IsSelfAuthorized(string role)
        {
            // Passes the current user's own EmployeeId as the id to check against.
            return CardsAuthorization.IsSelfAuthorized(User(),role, User().EmployeeId);
        }
        protected bool IsSelfAuthorized(string role, string empId)
        {
            return CardsAuthorization.IsSelfAuthorized(User(), role, empId);
        }       
        protected bool IsInDesignMode
        {
            get
            {
                // Reads the WPF designer flag from a fresh DependencyObject each time the property
                // is read.
                return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());
            }
        }
        /// <summary>
        /// The delay starts before the work, so busy lasts at least 600 ms. A 100 ms task stays
        /// busy for about 600 ms, and a 900 ms task adds no wait. Exceptions are reported, not
        /// rethrown, so callers see the task complete normally.
        /// </summary>
        protected async Task Busy(Func<Task> task)
        {
            try
            {
                AddBusy();
                // Yielding returns control to the caller before the work runs, so the busy state
                // can show first.
                await Task.Yield();
                var dt = Task.Delay(600);
                await task();
                await dt;
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }

        /// <summary>
        /// Same sequence as Busy, with the caller choosing the minimum busy time in milliseconds.
        /// </summary>
        protected async Task LongBusy(Func<Task> task, int milliseconds)
        {
            try
            {
                AddBusy();
                await Task.Yield();
                var dt = Task.Delay(milliseconds);
                await task();
                await dt;
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }

        /// <summary>
        /// Same as Busy(Func&lt;Task&gt;) except the work receives this model's Locator.
        /// </summary>
        protected async Task Busy(Func<ILocator, Task> task)
        {
            try
            {
                AddBusy();
                await Task.Yield();
                var dt = Task.Delay(600);
                await task(Locator);
                await dt;
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }
        /// <summary>
        /// Returns null for a null item, and also when the repository's result is not a T.
        /// </summary>
        protected T StoreItemEtag<T>(T item) where T : TDocument
        {

            if (item == null)
                return null;

            return Repository.StoreItemETag(item.GetType(), item) as T;
        }

        /// <summary>
        /// Anything that is not a TDocument, null included, gives null without touching the
        /// repository.
        /// </summary>
        protected object StoreItemEtag(object item)
        {

            if (item is TDocument doc)
                return Repository.StoreItemETag(item.GetType(), doc);

            return null; ;
        }

        /// <summary>
        /// Always returns a new list, which is empty when the repository or items is null. Null
        /// items, and results that are not T, are left out.
        /// </summary>
        protected IEnumerable<T> StoreItemsEtag<T>(IEnumerable<T> items) where T : TDocument
        {
            var newItems = new List<T>();
            var r = this.Repository;

            if (r != null && items != null)
                foreach (T item in items)
                    if (item != null)
                        if (r.StoreItemETag(typeof(T), item) is T storeItem)
                            newItems.Add(storeItem);

            return newItems;
        }
        #region IChange Notifiers

        /// <summary>
        /// Runs from the constructor, so GetType() is the derived type. The patterns need at least
        /// one character after the Can or Hide prefix.
        /// </summary>
        void InitNotifiers()
        {
            _canNotifier = new PropertyChangedNotifier(RaisePropertyChanged);
            _canNotifier.RegisterProperties(GetType(), @"^Can.+");
            _hideNotifier = new PropertyChangedNotifier(RaisePropertyChanged);
            _hideNotifier.RegisterProperties(GetType(), @"^Hide.+");
        }

        /// <summary>
        /// Raises PropertyChanged for every property registered by InitNotifiers.
        /// </summary>
        protected void UpdateNotifiers()
        {
            _canNotifier?.RaisePropertiesChanged();
            _hideNotifier?.RaisePropertiesChanged();
        }
        #endregion

        /// <summary>
        /// Lets other classes in the assembly raise or lower this model's busy state.
        /// </summary>
        internal void AddBusyTask()
        {
            AddBusy();
        }

        internal void RemoveBusyTask()
        {
            RemoveBusy();
        }
        /// <summary>
        /// Nothing is sent when _caller has not been set.
        /// </summary>
        protected void OpenTab(Cards.Micro.IClose vm)
        {
            var om = new OpenTabMessage(vm);
            _caller?.Send(om);
        }

        /// <summary>
        /// The ref field holds the running task, so calls made while it is unfinished are ignored.
        /// Calling twice during a 2 s save starts only one save.
        /// </summary>
        protected void SingleBusy(Func<Task> task, ref Task refTask)
        {
            if(refTask == null || refTask.IsCompleted)
            {
                refTask = Busy(task);
            }
        }

        /// <summary>
        /// The task is already started by the caller, so the 200 ms minimum counts from here. A
        /// null task does nothing and never sets busy.
        /// </summary>
        public async Task Busy(Task t)
        {           
            if (t != null)
            {
                try
                {
                    AddBusy();
                    
                    await Task.Yield();
                    var dt = Task.Delay(200);
                    await t;
                    await dt;

                }
                catch (Exception ex)
                {
                    await Locator.SendError(ex);
                }
                finally
                {
                    RemoveBusy();
                }
            }
        }


        /// <summary>
        /// Same as Busy(Func&lt;Task&gt;) but with a 300 ms minimum and one argument passed
        /// through.
        /// </summary>
        protected async Task Busy<T>(Func<T, Task> task, T param1)
        {
            try
            {
                AddBusy();
                await Task.Yield();
                var dt = Task.Delay(300);
                await task(param1);
                await dt;
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }

        /// <summary>
        /// Two arguments are passed through, with a 300 ms minimum.
        /// </summary>
        protected async Task Busy<T, K>(Func<T, K, Task> task, T paramT, K paramK)
        {
            try
            {
                AddBusy();
                await Task.Yield();
                var dt = Task.Delay(300);
                await task(paramT, paramK);
                await dt;
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }

        /// <summary>
        /// Three arguments are passed through, with a 300 ms minimum.
        /// </summary>
        protected async Task Busy<P, T, K>(Func<P, T, K, Task> task, P paramP, T paramT, K paramK)
        {
            try
            {
                AddBusy();
                await Task.Yield();
                var dt = Task.Delay(300);
                await task(paramP, paramT, paramK);
                await dt;
            }
            catch (Exception ex)
            {
                await Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }

        /// <summary>
        /// Requires both no busy work and no outstanding Disable calls.
        /// </summary>
        public virtual bool IsEnabled => !IsBusy && _disabledCount == 0;
        public virtual void Disable()
        {
            // Each Disable needs a matching Enable. After two Disables and one Enable the count is
            // 1 and the model stays disabled.
            _disabledCount++;
            RaisePropertyChanged(nameof(IsEnabled));
        }

        public void ForceEnable()
        {
            // Discards every outstanding Disable at once.
            _disabledCount = 0;
            RaisePropertyChanged(nameof(IsEnabled));
        }
        public virtual void Enable()
        {

            _disabledCount--;
            // The count is clamped at zero, so extra Enable calls cannot leave it negative.
            if (_disabledCount < 0)
                _disabledCount = 0;
            RaisePropertyChanged(nameof(IsEnabled));
        }
        protected async Task Busy(Func<Action, Task> task, Action afterTask)
        {
            try
            {
                AddBusy();
                await Task.Yield();
                // Unlike the other overloads, this waits the full 300 ms before the work starts,
                // and the work decides when to call afterTask.
                await Task.Delay(300);
                await task(afterTask);

            }
            catch (Exception ex)
            {
                Locator.SendError(ex);
            }
            finally
            {
                RemoveBusy();
            }
        }
        protected Application App => Application.Current;
        protected string SaveKey => _senderId.ToString();

        public virtual bool BeforeSave()
        {
            return true;
        }

        public virtual Task ForceSave()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// If CommitThenSaveAsync reports false, an alert tells the user the edit was not saved.
        /// </summary>
        public async override Task Save()
        {
            this.saveCounter++;

            var saved =
                await FocusedEditorBoundary.CommitThenSaveAsync(this.FocusedEditors, () =>
                {
                    // Committing first moves the focused control's pending value into the model
                    // before SaveChanges runs.
                    CommitCurrentEdit();
                    return Busy(InternalSave);
                });

            if (!saved)
            {
                DorriRio.Shell.DialogService.Alert(
                    "The page did not finish the edit, so it was not saved.",
                    "Edit not saved");
            }

            this.saveCounter--;
        }

        /// <summary>
        /// Forces any value committed by the focused editor into the ViewModel bindings
        /// before <see cref="InternalSave"/> writes repository state.
        /// TextBox controls commit on LostFocus, so the focused binding is updated first.
        /// </summary>
        protected void CommitCurrentEdit()
        {
            // Only a focused TextBox's Text and a focused Selector's SelectedItem and
            // SelectedValue are pushed. GetBindingExpression gives null for an unbound property,
            // so ?. skips it.
            var focus = System.Windows.Input.Keyboard.FocusedElement;
            if (focus is System.Windows.Controls.TextBox tb)
                tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();

            if (focus is System.Windows.Controls.Primitives.Selector sel)
            {
                sel.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty)?.UpdateSource();
                sel.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedValueProperty)?.UpdateSource();
            }
        }

        protected async virtual Task InternalSave()
        {
            // When BeforeSave returns false, nothing is saved and no message is shown.
            if (BeforeSave())
            {
                await Task.Yield();
                await Repository.SaveChanges();
            }
        }

        
        /// <summary>
        /// Same steps as InternalSave, kept separate so derived classes can override either one.
        /// </summary>
        protected async virtual Task InternalForceSave()
        {
            if (BeforeSave())
            {
                await Task.Yield();
                await Repository.SaveChanges();
            }
        }

        public string CompanyId()
        {
            return Locator.Current.GetCompanyId();
        }

        public Task<Company> Company()
        {
            return Locator.Current.GetCompany();
        }

        public user User()
        {
            return Locator.Current.CurrentUser();
        }

        public user AuthenticatedUser()
        {
            return Locator.Current.AuthenticatedUser();
        }
       
        private Task CommitAndSave()
        {
            CommitCurrentEdit();
            return Busy(InternalSave);
        }
       
        #region NeedsSaving

        /// <summary>
        /// This is true whenever the repository reports pending changes.
        /// </summary>
        public override bool NeedsSaving => Repository.HasChanges();

        /// <summary>
        /// Returns true when the save prompt is shown and false when the callback ran immediately.
        /// With the prompt, the callback runs after the user's answer, and a yes first awaits Save.
        /// A no or a dismissal goes straight to the callback.
        /// </summary>
        protected bool CheckToSave(Action callback, string header = null, string content = null)
        {
            if (AskToSave && NeedsSaving)
            {
                SaveTools.CheckSave(new Action<bool?>(async saved =>
                {
                    if(saved == true)
                        await Save();

                    callback();

                    return;
                }), header, content);

                return true;
            }
            else
            {
                callback();
                return false;
            }            
        }
        #endregion
        #region NotifyPropertyChanges

        protected virtual void LinkedDataContextChanged()
        {

        }
        #endregion

        #region CanSave
        private bool _canSave = true;
        #endregion

        public CardsViewModelBase(ILocator loc) : base(loc)
        {
            _senderId = Guid.NewGuid();
            InitNotifiers();
        }

        protected void ReportError(Exception ex)
        {
            Locator.SendError(ex);
        }
        /// <summary>
        /// The property name is captured, and the work is queued with BeginInvoke on the
        /// application dispatcher. IsLoading and IsSubmitting affect CanSave and busy-dependent
        /// state; HasChanges affects NeedsSaving.
        /// </summary>
        void DataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string pc = e.PropertyName;
            var action = new Action(() =>
            {
                if (pc == "IsLoading" || pc == "IsSubmitting")
                {
                    RaisePropertyChanged("CanSave");
                    IsBusyChanged();
                }

                if (pc == "HasChanges")
                {
                    RaisePropertyChanged("NeedsSaving");
                    NeedsSavingChanged();
                }
            });

            Application.Current.Dispatcher.BeginInvoke(action);
        }

        protected virtual void NeedsSavingChanged() { }

        /// <summary>
        /// Refreshes the Can* and Hide* bindings and asks WPF to re-query CanExecute on commands.
        /// </summary>
        protected virtual void IsBusyChanged()
        {
            NotifyCanPropertiesChanged();
            NotifyHidePropertiesChanged();
            CommandManager.InvalidateRequerySuggested();
        }

        List<string> canProperties;
        List<string> hideProperties;

        /// <summary>
        /// The names of the runtime type's public properties are cached on first use. StartsWith
        /// also matches a property named just Can, which the ^Can.+ pattern does not.
        /// </summary>
        protected void NotifyCanPropertiesChanged()
        {
            if (canProperties == null)
            {
                var type = GetType();
                canProperties = type.GetProperties().Select(p => p.Name).Where(p => p.StartsWith("Can")).ToList();
            }

            foreach (var prop in canProperties)
                RaisePropertyChanged(prop);
        }

        protected void NotifyHidePropertiesChanged()
        {
            if (hideProperties == null)
            {
                var type = GetType();
                hideProperties = type.GetProperties().Select(p => p.Name).Where(p => p.StartsWith("Hide")).ToList(); ;
            }

            foreach (var prop in hideProperties)
                RaisePropertyChanged(prop);

        }

        /// <summary>
        /// On a busy change this refreshes only Can* properties, not Hide*.
        /// </summary>
        protected override void BusyChanged()
        {
            base.BusyChanged();
            NotifyCanPropertiesChanged();
            CommandManager.InvalidateRequerySuggested();
        }

        public void ShowChanges()
        {
            foreach (var dc in this.Repository.Changes())
            {
                var prop = dc.Property;
            }
        }

        /// <summary>
        /// Loads the recent history from IUserService, records the id in it, and saves it back. A
        /// null history skips the save.
        /// </summary>
        protected async Task SetRecentHistory(string id)
        {
            var hist = await Locator.Current.Resolve<IUserService>().RecentHistory();

            if(hist != null)
            {
                hist.UpdateItem(id);
                await Locator.Current.Resolve<IUserService>().SaveRecentHistory(hist);
            }
        }

        public IEnumerable<DocumentChange> Changes => Repository.Changes();

        #region CanSave
        /// <summary>
        /// The getter combines the stored flag, CanEdit and busy state. After setting true while
        /// busy, the getter still returns false.
        /// </summary>
        public virtual bool CanSave
        {
            get
            {
                return _canSave && this.CanEdit && !this.IsBusy;
            }
            set
            {
                _canSave = value;
                RaisePropertyChanged("CanSave");
            }
        }

        /// <summary>
        /// Defaults to true, so CanSave depends only on the flag and busy state unless this is
        /// overridden.
        /// </summary>
        protected virtual bool CanEdit => true;

        #endregion
    }
}
