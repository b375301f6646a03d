/*
 * Groups child EditColumns, given as XAML content, into one cell laid out side by side. When its
 * own sort property and header are unset, it takes them from its children.
 */
namespace Calteto.UI.Tools;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Linq;

[ContentProperty(nameof(Columns))]
public class HorizontalColumn : EditColumn
{
	private EditColumnCollection _columns;
	public HorizontalColumn()
	{
		_columns = new();
	}
	  
	private string _sortProperty;
	public override string SortProperty
	{
		// An explicitly set value wins. Otherwise ColumnValueSort.FirstSortProperty picks one from
		// the children's sort properties.
		get => _sortProperty ?? ColumnValueSort.FirstSortProperty(Columns.Select(c => c.SortProperty));
		set => _sortProperty = value;
	}

	public override string HeaderLabel
	{
		get 
		{
			// Fallback order: this column's own non-blank Header, then the first child with a
			// non-blank Header, then SortProperty.
			if (!string.IsNullOrWhiteSpace(Header)) return Header;
			
			foreach (var col in Columns)
			{
				if (!string.IsNullOrWhiteSpace(col.Header)) return col.Header;
			}
			return SortProperty;
		}
	}
  
	public override FrameworkElement GetDefaultCell()
	{
		// The stack is added without a Grid.Column, so it sits in the first, auto-width column.
		// Child cells are added exactly as GetDefaultCell returns them, with no ApplyProperties
		// call.
		var grid = new Grid();
		grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto)});
        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star)});
		var stack = new StackPanel();
		stack.Orientation = Orientation.Horizontal;
		foreach (EditColumn col in Columns)
		{
			var cell = col.GetDefaultCell();
			stack.Children.Add(cell);
		}
		grid.Children.Add(stack);
		return grid;
	}
	

	public EditColumnCollection Columns
	{
		get => _columns;
	}
}
