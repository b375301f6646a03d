/*
 * Base screen view model that records the views attached to it and finds the WPF elements and
 * windows whose data context is this instance. GetViews and GetWindows walk the visual trees of
 * every open application window, so their results reflect what is open at call time. DisplayName
 * starts as "TAB" and changes only through SetDisplayName.
 */
namespace Cards.Micro
{
	using System.Collections.Generic;
	using System.Linq;
	using Documents;
	using Documents.Authorization;
	using System.ComponentModel;
	using System.Windows;
	using Calteto.Repository;
	using Calteto.UI;
	using Calteto.UI.Tools;

	public class Screen : BusyViewModel, IScreen
	{
		public Screen(ILocator loc) : base(loc) { }

		public void AttachView(object view)
		{
			views.Add(view);
			ViewChanged();
		}

		protected virtual void ViewChanged()
		{
		}
		public IEnumerable<T> GetViews<T>()
		{
			IEnumerable<Window> windows =
				Application.Current.Windows.OfType<Window>();

			// Matches elements whose data context is this very instance; OfType then keeps only
			// those of type T.
			IEnumerable<DependencyObject> first = TreeWalker.GetFirsts(windows,
						d => {
							var dataContext = d.GetDataContext();
							if (dataContext != null && dataContext == this)
							{
								return true;
							}
							return false;
						});

			return first.OfType<T>();
		}

		public Window? GetMainWindow()
		{
			return Application.Current.MainWindow;
		}

		/// <summary>
		/// A window is a tab host/parent.
		/// </summary>
		public IEnumerable<Window> GetWindows()
		{
			List<Window> windows = new List<Window>();
			var allWindows = Application.Current.Windows.OfType<Window>();

			foreach (var w in allWindows)
			{
				var first = TreeWalker.GetFirst(w, d => {
					var dataContext = d.GetDataContext();
					if (dataContext != null && dataContext == this)
					{
						return true;
					}
					return false;
				});
				if (first != null)
				{
					windows.Add(w);
				}
			}
			return windows;
		}

		public Window? GetActiveWindow()
		{
			// SingleOrDefault yields null when no window is active and throws if more than one
			// reports IsActive.
			return Application.Current.
				Windows.OfType<Window>().
					SingleOrDefault(x => x.IsActive);
		}

		public override string DisplayName
		{
			get
			{
				return _displayName;
			}
		}

		IList<object> views = new List<object>();

		/// <summary>
		/// Screens never report unsaved changes.
		/// </summary>
		public override bool HasChanges => false;

		protected void SetDisplayName(string name)
		{
			_displayName = name;
			RaisePropertyChanged(nameof(DisplayName));
		}

		string _displayName = "TAB";
	}
}
