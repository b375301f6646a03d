/*
 * Wraps a ListBox to read and change its selection and to move the current item of its Items view.
 * Enumerating the wrapper yields what GetSelectedItems returns, which also backs Any and the typed
 * overload.
 */
namespace Calteto.UI.Tools;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.Tools;

public class ItemsSelection : IEnumerable<object>
	{
	private ListBox _list;
	private ItemsControl icont;
	public ItemsSelection(ListBox list)
		{
		// Both fields point to the same list: icont serves current-item moves and Items, and _list
		// serves selection.
		icont = _list = list;
		}
	public object CurrentItem
		{
		get
			{
			return icont.Items.CurrentItem;
			}
		}
	public void MoveCurrentNext()
		{
		icont.Items.MoveCurrentToNext();
		}
	public void MoveCurrentPrevious()
		{
		icont.Items.MoveCurrentToPrevious();
		}
	public bool Any
		{
		get
			{
			return GetSelectedItems().Any(); ;
			}
		}

	public IEnumerable<object> GetSelectedItems()
		{
		// A null list or null SelectedItems gives an empty list rather than an exception.
		var result = _list?.SelectedItems?.OfType<object>()?.ToList() ?? new List<object>();

		// WPF ListBox special case
		if (result.Count == 0)
			{
			// When SelectedItems is empty, a lone SelectedItem still comes back as one item.
			var selected = _list?.SelectedItem;
			if (selected != null)
				return [selected];
			}

		return result;
		}

	public IEnumerable<T> GetSelectedItems<T>()
		{
		return GetSelectedItems().OfType<T>();
		}
	public void SelectItem(object item)
		{//if this item is in the items source, then select it
		// An object not held in Items is ignored and is not added to the selection.
		if (Items.Contains(item))
			SelectedItems.Add(item);
		}
	public IList SelectedItems
		{
		get
			{
			return _list.SelectedItems;
			}
		}
	public ItemCollection Items
		{
		get
			{
			return icont.Items;
			}
		}
	public void Clear()
		{
		_list?.SelectedItems.Clear();
		}
	public IEnumerator<object> GetEnumerator()
		{
		return GetSelectedItems().GetEnumerator();
		}

	IEnumerator IEnumerable.GetEnumerator()
		{
		return GetEnumerator();
		}
	}
