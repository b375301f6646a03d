using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Calteto.UI.Tools
{
	/// <summary>
	/// A view that mirrors the wrapped list as one ValueItem per position. Adding and removing go
	/// through the wrapped list, so both keep the same order and count.
	/// </summary>
	public class ValueListView : ObservableCollection<ValueItem>
	{

		#region Private Members

		private IList items;
		private bool? _supportsAdd;
		private bool? _supportsRemove;
		private Type _itemsType;

		#endregion

		#region Public Properties

		public int ItemCount
		{
			get
			{
				return items.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region Business Logic

		/// <summary>
		/// Constructors
		/// </summary>
		/// <param name="items">collection to wrap</param>
		public ValueListView(IList items) : base()
		{
			this.items = items;
			if (this.items is INotifyCollectionChanged)                        //refresh this view when elements are added to or removed from the wrapped collection
				((INotifyCollectionChanged)this.items).CollectionChanged +=
					(s, e) =>
					{
						this.Refresh();
					};

			Refresh();
		}

		/// <summary>
		/// Populates this view based upon the items in the wrapped collection.
		/// </summary>
		public void Refresh()
		{
			this.Clear();
			for (int i = 0; i < items.Count; i++)
			{
				// Each entry is built from the wrapped list and a position. Refresh rebuilds every
				// entry, so positions match again after any insert or removal.
				this.Add(new ValueItem(items, i));
			}
		}

		/// <summary>
		/// Adds a new entry to the collection and returns the index to it.
		/// </summary>
		/// <returns></returns>
		public int? AddNew()
		{
			if (this.SupportsAdd())
			{
				// Dynamic dispatch picks the typed Add at run time, e.g. Add(int) on a List<int>,
				// which is the overload SupportsAdd looked for.
				dynamic list = items;
				if (list != null)
				{
					object item = this.Default();
					// The index is read before Add, so adding to a list of 3 returns index 3.
					int index = items.Count;
					list.Add(item);
					if (this.Count < items.Count)		// a notifying collection has already refreshed this view
					{
						this.Add(new ValueItem(items, index));
					}
					return index;
				}
			}
			return null;
		}

		/// <summary>
		/// Does this control support the Add method on the wrapped collection type?
		/// </summary>
		/// <returns></returns>
		public bool SupportsAdd()
		{
			// The result is cached because the wrapped list is fixed at construction.
			if (!_supportsAdd.HasValue)
			{
				var type = items.GetType();
				var itemsType = ItemsType();
				// The match needs an exact parameter type. Arrays have no public Add(T), so they
				// report false.
				if (type.GetMethod("Add", new Type[] { itemsType }) != null)
				{
					_supportsAdd = true;
				}
				else
				{
					_supportsAdd = false;
				}
			}
			return _supportsAdd.Value;
		}

		/// <summary>
		/// Default value for item type.
		/// Value type and string will be initialized explicitly, while
		/// object types will use the GetDefault method (which will 
		/// internally handle objects without a default ctor exception gracefully.)
		/// </summary>
		/// <returns></returns>
		public object Default()
		{
			Type itemType = ItemsType();
			if (itemType != typeof(string))
			{
				// Reflection is needed because the item type is known only at run time. String is
				// handled separately because it has no parameterless constructor and would
				// otherwise default to null.
				return typeof(ValueListView).GetMethod("GetDefault").MakeGenericMethod(itemType).Invoke(null, null);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Provides a generic factory-like ctor interface for 
		/// provding a default value for a type which will 
		/// gracefully handle failure to find a default ctor.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static T GetDefault<T>()
		{
			Type type = typeof(T);
			// A reference type with a public parameterless constructor gets a new instance.
			// Anything else gets default(T), e.g. 0 for int or null for a class without such a
			// constructor.
			if (type.IsClass)
			{
				var ctor = type.GetConstructor(new Type[0]);
				if (ctor != null)
				{
					return (T)ctor.Invoke(new object[0]);
				}
			}
			return default(T);
		}

		/// <summary>
		/// Gets the wrapped collection item type.
		/// </summary>
		/// <returns></returns>
		public Type ItemsType()
		{
			IList list = items;
			if (_itemsType == null && list != null)
			{
				UpdateItemsType();
			}
			return _itemsType;
		}

		/// <summary>
		/// Updates the wrapped collection item type.
		/// </summary>
		private void UpdateItemsType()
		{
			var type = items.GetType();
			if (typeof(IEnumerable).IsAssignableFrom(type))
			{
				if (type.IsGenericType)
				{
					Type[] args = type.GetGenericArguments();
					// The first generic argument is taken as the item type, e.g. List<string>
					// gives string.
					_itemsType = args[0];
				}
				else if (type.HasElementType)
				{
					_itemsType = type.GetElementType();
				}
				else
				{
					// A non-generic list takes the runtime type of its first element, e.g. an
					// ArrayList whose first element is a string gives string. An empty one gives
					// object.
					var e = items.GetEnumerator();
					if (e.MoveNext())
					{
						_itemsType = e.Current != null ? e.Current.GetType() : typeof(object);
					}
					else
					{
						_itemsType = typeof(object);
					}
				}
			}
		}

		/// <summary>
		/// Remove a value item from the value list view.
		/// </summary>
		/// <param name="item"></param>
		public void Remove(object item)
		{
			var itm = item as ValueItem;
			if (itm != null)
			{
				var index = this.IndexOf(itm);
				if (index >= 0)
				{
					this.RemoveItem(index);
				}
			}
		}

		/// <summary>
		/// Remove item at the given index.
		/// </summary>
		/// <param name="index"></param>
		protected override void RemoveItem(int index)
		{
			// Without RemoveAt on the wrapped list, nothing is removed and the entry stays in the
			// view.
			if (this.SupportsRemove())
			{
				dynamic list = items;
				list.RemoveAt(index);
				if (this.Count > items.Count)		// a notifying collection has already refreshed this view
				{
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// Does this control support the RemoveItem method on the wrapped collection type?
		/// </summary>
		/// <returns></returns>
		public bool SupportsRemove()
		{
			if (!_supportsRemove.HasValue)
			{
				var type = items.GetType();
				ItemsType();
				if (type.GetMethod("RemoveAt", new Type[] { typeof(int) }) != null)
				{
					_supportsRemove = true;
				}
				else
				{
					_supportsRemove = false;
				}
			}
			return _supportsRemove.Value;
		}

		#endregion
	}
}
