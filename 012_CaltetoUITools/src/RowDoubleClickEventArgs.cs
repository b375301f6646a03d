/*
 * Event data that carries one row item, set in the constructor and read-only through Item.
 */
using System;

namespace Calteto.UI.Tools;

public class RowDoubleClickEventArgs : EventArgs
	{
	object _item;
	public RowDoubleClickEventArgs(object item)
		{
		_item = item;
		}
	public object Item
		{
		get
			{
			return _item;
			}
		}
	}
