/*
 * Abstract hook that picks which column set to use for a given value.
 */
namespace Calteto.UI.Tools;

public abstract class ColumnCollectionSelector
{
	public abstract EditColumnCollection SelectColumns(object value);
}
