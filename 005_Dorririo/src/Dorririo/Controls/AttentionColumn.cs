/*
 * Builds grid cells that show a bound boolean as an AttentionButton and write each toggle back to
 * the source immediately.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.Repository;
using Calteto.UI.Tools;

namespace DorriRio.Controls
{
    public class AttentionColumn : EditColumn
    {
        public override FrameworkElement GetDefaultCell()
        {
            // Without a value binding the cell is just an empty TextBlock.
            Binding originalBinding = ValueBinding;
            if (originalBinding != null)
            {
                Binding valueBinding = originalBinding.CloneBinding(null);
                valueBinding.Mode = BindingMode.TwoWay;
                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                FrameworkElement fe = new AttentionButton();
                fe.SetBinding(AttentionButton.IsCheckedProperty, valueBinding);
                fe.ToolTip = "Needs Attention";
                return fe;
            }
            return new TextBlock();
        }
    }
}
