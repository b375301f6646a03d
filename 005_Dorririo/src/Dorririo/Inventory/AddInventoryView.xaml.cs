/*
 * WPF user control code-behind that only loads the XAML-defined content.
 */
namespace DorriRio.Inventory;

using System.Windows.Controls;

public partial class AddInventoryView : UserControl
{
  public AddInventoryView()
  {
    InitializeComponent();
  }

}
