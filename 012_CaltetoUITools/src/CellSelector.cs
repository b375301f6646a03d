/*
 * Abstract hook that turns a value into the element shown for one cell.
 */
using System.Windows;

namespace Calteto.UI.Tools;

public abstract class CellSelector
{
	public abstract FrameworkElement SelectCell(object value);
}
