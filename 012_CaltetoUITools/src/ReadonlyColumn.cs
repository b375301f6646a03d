/*
 * Column whose cells are TextBlocks showing ValueBinding one way, refreshed on each change. It
 * reads ValueBinding directly, passes alignment, foreground, triggers and font size, and does not
 * call ApplyProperties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Calteto.UI.Tools;

public class ReadonlyColumn : EditColumn
{
	protected override FrameworkElement GetDefaultCell(Binding B)
	{
		TextBlock tb = new TextBlock();
		var BB = BindingFunctions.CloneBinding(ValueBinding, null);
		BB.Mode = BindingMode.OneWay;
		BB.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
		tb.SetBinding(TextBlock.TextProperty, BB);
		tb.TextAlignment = TextAlignment;
		TransferOneWayBinding(tb, TextBlock.ForegroundProperty, ForegroundProperty);
		TransferTriggers(tb);
		SetFontSize(tb);
		return tb;
	}
}
