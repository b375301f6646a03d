/*
 * Stacks the cells of its child columns in one StackPanel, vertically by default, and applies each
 * child's properties to its cell. It falls back to its children for the sort property, header
 * label and header widget when its own are unset.
 */
namespace Calteto.UI.Tools;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Linq;

[ContentProperty(nameof(Columns))]
public class StackedColumn : EditColumn
{
	private EditColumnCollection _columns;
	public StackedColumn()
	{
		_columns = new();
	}
	
  	public Orientation Orientation { get; set; } = Orientation.Vertical;
  	
	public override FrameworkElement GetDefaultCell()
	{
		var stack = new StackPanel();
		stack.Orientation = Orientation;
		foreach (EditColumn col in Columns)
		{
			var cell = col.GetDefaultCell();
			// Each child's ApplyProperties runs on its cell before the cell is added.
			col.ApplyProperties(cell);
			stack.Children.Add(cell);
		}
		return stack;
	}
	  
	private string _sortProperty;
	public override string SortProperty
	{
		get => _sortProperty ?? ColumnValueSort.FirstSortProperty(Columns.Select(c => c.SortProperty));
		set => _sortProperty = value;
	}

	public override string HeaderLabel
	{
		get 
		{
			if (!string.IsNullOrWhiteSpace(Header)) return Header;
			
			foreach (var col in Columns)
			{
				if (!string.IsNullOrWhiteSpace(col.Header)) return col.Header;
			}
			return SortProperty;
		}
	}
  
	public override FrameworkElement GetHeader()
	{
		// The check is for null, not blank, so an empty Header still uses the base header.
		// Otherwise the children's headers are stacked, and null ones are skipped.
		if (Header != null) return base.GetHeader();
		var stack = new StackPanel();
		foreach (EditColumn col in Columns)
		{
			var h = col.GetHeader();
			if (h != null)
				stack.Children.Add(h);
		}
		return stack;
	}

	public EditColumnCollection Columns
	{
		get => _columns;
	}
}
