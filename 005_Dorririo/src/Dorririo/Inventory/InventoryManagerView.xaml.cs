/*
 * WPF user control code-behind whose constructor only loads the XAML content.
 */
namespace DorriRio.Inventory;

using System.Windows.Controls;
using DevExpress.Xpf.Dialogs;

public partial class InventoryManagerView : UserControl
{
  public InventoryManagerView()
  {
    InitializeComponent();

  }
}
