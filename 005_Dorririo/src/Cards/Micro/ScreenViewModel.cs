/*
 * Base view model that records the views attached to it and finds the windows and elements bound
 * to it. It does this by walking each open window's logical tree with TreeWalker and matching data
 * contexts against itself. AttachView adds a view and then calls the overridable ViewChanged hook,
 * while DetachView removes the view without calling it. DisplayName starts at a fixed default and
 * changes only through SetDisplayName, which raises the change notification. HasChanges is always
 * false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Calteto.Repository;
using System.Security.Authentication;
using System.Collections;

namespace Cards.Micro
{
    public class ScreenViewModel : BusyViewModel, IScreenViewModel
    {
        /// <summary>
        /// AttachView does not check for duplicates, so the same view can be listed more than once.
        /// </summary>
        private IList<object> views = new List<object>();

        public ScreenViewModel(ILocator loc)
            : base(loc)
        {
        }

        #region IScreen

        public void AttachView(object view)
        {
            views.Add(view);
            ViewChanged();
        }

        public void DetachView(object view)
        {
            // The loop runs backwards so that RemoveAt does not shift items not yet visited, and
            // every copy of the view is removed.
            for (int i = views.Count - 1; i >= 0; i--)
            {
                if (views[i] == view)
                {
                    views.RemoveAt(i);
                }
            }
        }
        #endregion

        #region IScreenViewModel

        protected virtual void ViewChanged()
        {
        }
        /// <summary>
        /// Return the views of type T bound to this view model in all open windows
        /// </summary>
        public IEnumerable<T> GetViews<T>()
        {
            // GetFirst returns at most one element per window: the first one in its depth-first
            // walk whose data context is this view model. The OfType filter is applied afterwards,
            // so if that element is not a T, the window yields nothing even when a deeper T is
            // bound here.
            return TreeWalker.GetFirsts(
                Application.Current.Windows.OfType<Window>(),
                d =>
                {
                    var dc = d.GetDataContext();
                    if (dc != null && dc == this)
                    {
                        return true;
                    }
                    return false;
                }
            )
            .OfType<T>();
        }

        public Window GetMainWindow()
        {
            return Application.Current.MainWindow;
        }

        public IEnumerable<Window> GetWindows()
        {
            List<Window> lw = new List<Window>();
            foreach (Window w in Application.Current.Windows.OfType<Window>())
            {
                var c = TreeWalker.GetFirst(
                w,
                d =>
                 {
                     var dc = d.GetDataContext();
                     if (dc != null && dc == this)
                     {
                         return true;
                     }
                     return false;
                 }
                 );

                if (c != null)
                    lw.Add(w);
            }
            return lw;
        }
        public Window GetActiveWindow()
        {
            // SingleOrDefault returns null when no window is active and throws if more than one
            // reports IsActive.
            return Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
        }

        #endregion
        #region IDisplayName
        /// <summary>
        /// This default is used until a subclass calls SetDisplayName.
        /// </summary>
        string _displayName = "TAB";

        public override string DisplayName { get { return _displayName; } }
        public override bool HasChanges { get { return false; } }
        protected void SetDisplayName(string name)
        {
            _displayName = name;
            RaisePropertyChanged("DisplayName");
        }

        #endregion
    }
}
