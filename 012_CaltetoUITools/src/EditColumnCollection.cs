/*
 * Holds an ordered, observable set of columns built from a base set plus overrides. Setting
 * BasedOn or WithChanges rebuilds the items from both. Footer columns are rebuilt the same way
 * when the base has footer columns. Items added directly are therefore discarded on the next
 * rebuild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Calteto.UI.Tools;

/// <summary>
/// Names the indexer "Item" for reflection-based access.
/// </summary>
[DefaultMember("Item")]
public class EditColumnCollection : ObservableCollection<EditColumn>
{
	protected override void InsertItem(int index, EditColumn item)
	{
		base.InsertItem(index, item);
	}





	public Brush Background { get; set; }


	private EditColumnCollection _basedOn;
	public bool ShowChildren { get; set; }

	/// <summary>
	/// Never returns null: a null assignment is stored as an empty collection before the rebuild.
	/// </summary>
	public virtual EditColumnCollection BasedOn
	{
		get => _basedOn ??= [];
		set
		{
			if (value == null)
			{
				_basedOn = [];
			}
			else
			{
				_basedOn = value;
			}
			RefreshItems();
		}
	}

	private EditColumnCollection _footerColumns;
	public virtual EditColumnCollection FooterColumns
	{
		get => _footerColumns ??= [];
		set
		{
			_footerColumns = value;
		}
	}

	private void RefreshItems()
	{
		Merge(this, BasedOn, WithChanges);
		// Footer columns are rebuilt only when the base has some, so a base without footers leaves
		// FooterColumns as it was.
		if (BasedOn.FooterColumns.Any())
		{
			Merge(FooterColumns, BasedOn.FooterColumns, WithChanges.FooterColumns);
		}
	}

	/// <summary>
	/// Base order wins: a change whose ColumnName matches a base column takes that column's place,
	/// and the remaining changes are appended after the base columns. For example, base [A, B, C]
	/// with changes [B2 named like B, D] gives [A, B2, C, D].
	/// </summary>
	private void Merge(EditColumnCollection main, EditColumnCollection based, EditColumnCollection changes)
	{
		// ClearItems raises one Reset notification before the rebuilt items are added one by one.
		main.ClearItems();
		var dic = changes.ToDictionary(p => p.ColumnName);
		foreach (var b in based)
		{
			if (dic.ContainsKey(b.ColumnName))
			{
				var c = dic[b.ColumnName];
				main.Add(c);
				dic.Remove(b.ColumnName);
			}
			else
			{
				main.Add(b);
			}
		}
		foreach (var c in dic)
		{
			main.Add(c.Value);
		}
	}


	private EditColumnCollection _withChanges;
	public virtual EditColumnCollection WithChanges
	{
		get => _withChanges ??= new EditColumnCollection();
		set
		{
			_withChanges = value;
			RefreshItems();
		}
	}

	public DataTemplate ChildrenTemplate { get; set; }
}
