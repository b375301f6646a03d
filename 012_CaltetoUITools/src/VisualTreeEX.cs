using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Calteto.Tools;


namespace Calteto.UI.Tools
{
	/// <summary>
	/// Extension helpers for walking the element tree. Visual and Visual3D objects follow visual
	/// parents, and all other objects follow logical parents.
	/// </summary>
	public static class VisualTreeEX 
	{
		//
		// check by reference equal. 
		// could mix both approach can combine all visual into one 
		// but they are still almost the same that it does not worth
		// the effort
		// 

		#region Visible in VisualTree
		/// <summary>
		/// get parent by visual tree. if not then get
		/// parent by logical tree 
		/// </summary>
		/// <param name="current"></param>
		/// <returns></returns>
		public static DependencyObject GetParent(DependencyObject current)
		{
			if (current == null)
			{
				throw new System.ArgumentNullException("current");
			}

			// Non-visual objects such as content elements have no visual parent, so they fall back
			// to the logical tree.
			if ((current is Visual) || (current is Visual3D))
			{
				return VisualTreeHelper.GetParent(current);
			}
			else
			{
				return LogicalTreeHelper.GetParent(current);
			}
		}

		public static T FindVisualParent<T>(this DependencyObject dependencyObject) where T : class
		{
			DependencyObject par = dependencyObject;

			// The starting object itself is never tested. The search begins at its parent and
			// returns null once the root is passed.
			do {
				par = GetParent(par);
			} while (par != null && !(par is T));

			return par as T;

		}


		public static DependencyObject FindElementByTag(this DependencyObject obj, string elementName)
		{
			// Checks only the direct visual children of each ancestor, starting with obj's
			// siblings, and moves up one level per call. Tags are compared as strings, so a Tag of
			// 5 matches "5". A null name matches elements without a Tag.
			if (GetParent(obj) is FrameworkElement parent)
			{
				// check all children that are framework elements, convert them to a list
				// and then search for the name of tag
				var returnContent = parent
									.GetChildren()
									.OfType<FrameworkElement>()
									.ToList()
									.Where(f => f.Tag?.ToString() == elementName)
									.FirstOrDefault();
			
				if (returnContent != null)
				{
					return returnContent;
				}
				// The recursion ends at the root or at the first ancestor that is not a
				// FrameworkElement.
				return FindElementByTag(parent, elementName); // search the next level up if element is not found in current layer
			}
			return null;
		}
		

		public static IEnumerable<DependencyObject> GetChildren(this DependencyObject obj)
		{
			// Children are yielded lazily, so the tree should not change while this is being
			// enumerated.
			var count = VisualTreeHelper.GetChildrenCount(obj);

			for (int i = 0; i < count; i++)
			{
				yield return VisualTreeHelper.GetChild(obj, i);
			}
		}

		/// <summary>
		/// Check for all children in an ienumerable and add to queue
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>Queue of children</returns>
		
		 public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject obj)
		{
			return obj.AllChildren().OfType<T>();
		}


		public static IEnumerable<DependencyObject> AllChildren(this DependencyObject obj)
		{
			// Only the immediate visual children are queued. The queue is filled when the method
			// is called, so later tree changes are not reflected.
			var scanQueue = new Queue<DependencyObject>();

			foreach (var item in obj.GetChildren())
			{
				scanQueue.Enqueue(item);
			}

			return scanQueue;
		}

		///<summary>
		///generically find a visual parent of a certan type. this will also look at the logical tree
		///<P> if we not in the visual tree, we can check the logical tree
		///This is a general revision of the above code snippet to work with types beyond FrameworkElements
		///</summary>
		/// <param name="dependencyObject"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static DependencyObject FindVisualParent(this DependencyObject dependencyObject, System.Type type)
		{
			DependencyObject par = dependencyObject;

			do {
				par = VisualTreeEX.GetParent(par);
			} while (par != null && !type.IsAssignableFrom(par.GetType()));

			return par;
		}

		/// <summary>
		/// check if dependency object is in visual tree parent 
		/// </summary>
		/// <param name="dependencyObject">child object</param>
		/// <param name="parent">expected parent</param>
		/// <returns></returns>
		public static bool IsVisualParent(this DependencyObject dependencyObject, DependencyObject parent)
		{
			DependencyObject par = dependencyObject;

			do {
				par = VisualTreeEX.GetParent(par);
				// Reference comparison that starts with the parent, so an object never counts as
				// its own parent. A null parent returns true once the root is reached.
				if (par == parent)
				{
					return true;
				}
			} while (par != null);

			return false;
		}


		/// <summary>
		/// determine if the parent has the focus
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static bool IsFocusedElementInside(this FrameworkElement parent)
		{
			// Only focus within the first active window's focus scope is seen.
			Window aWin = Application.Current.Windows.OfType<Window>().Where(x => x.IsActive).FirstOrDefault();
			DependencyObject elem = aWin == null ? null :
				 System.Windows
				 .Input
				 .FocusManager
				 .GetFocusedElement(aWin) as DependencyObject;

			// Returns false when the focused element is parent itself, because IsVisualParent
			// skips the starting object.
			return elem != null && elem.IsVisualParent(parent);
		}


		/// <summary>
		/// determine if the parent has the focus
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static DependencyObject GetFocusedElementInside(this FrameworkElement parent)
		{
			Window aWin = Application.Current.Windows.OfType<Window>().Where(x => x.IsActive).FirstOrDefault();
			if (aWin != null)
			{
				DependencyObject elem = System.Windows.Input.FocusManager.GetFocusedElement(aWin) as DependencyObject;

				if (elem != null && elem.IsVisualParent(parent))
					return elem;
			}


			return null;
		}



		public static T FindVisualParentFromPopup<T>(this DependencyObject d) where T : class
		{
			var popup = d.FindLogicalParent<System.Windows.Controls.Primitives.Popup>();
			if (popup != null && popup.PlacementTarget != null)
			{
				// Popup content is not a visual descendant of the popup's target, so the upward
				// search continues from PlacementTarget.
				return popup.PlacementTarget.FindVisualParent<T>();
			}

			return null;
		}
		#endregion


		#region Visible in LogicalTree


		/// <summary>
		/// A general find parent method that looks at the logical tree for finding parent
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dependencyObject"></param>
		/// <returns></returns>
		public static T FindLogicalParent<T>(this DependencyObject dependencyObject) where T : class
		{
			DependencyObject par = dependencyObject;

			do {
				DependencyObject parNew = par;
				par = System.Windows.LogicalTreeHelper.GetParent(par);
				// The logical parent is preferred. The visual parent is used only where no logical
				// one exists, e.g. template parts.
				if (par == null && ((parNew is Visual) || (parNew is Visual3D)))
				{
					par = VisualTreeHelper.GetParent(parNew);
				}

			} while (par != null && !(par is T));


			return par as T;
		}

		public static T FindLogicalDataContext<T>(this DependencyObject dependencyObject) where T : class
		{
			DependencyObject par = dependencyObject;
			while (par != null) {
				if (par is FrameworkElement)
				{
					FrameworkElement fpar = par as FrameworkElement;
					// The first element whose DataContext is a T wins, starting with the object
					// itself.
					if ((fpar.DataContext as T) != null)
					{
						return fpar.DataContext as T;
					}
				}
				
				DependencyObject parNew = par;
				par = System.Windows.LogicalTreeHelper.GetParent(par);

				if (par == null && ((parNew is Visual) || (parNew is Visual3D)))
				{
					par = VisualTreeHelper.GetParent(parNew);
				}

				// Crossing a Popup jumps to its PlacementTarget, so the search continues in the
				// owning tree. A popup with no target ends the search with null.
				if (par is System.Windows.Controls.Primitives.Popup)
				{
					System.Windows.Controls.Primitives.Popup pop = par as System.Windows.Controls.Primitives.Popup;
					par = pop.PlacementTarget;
				}

			}


			return null;

		}
		#endregion
	}
} 
