/*
 * Sends the parts selected in the part definition grid to the current nest through the job takeoff
 * view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Cards.Services;
using Microsoft.Win32;

namespace DorriRio.Jobs
{
  public partial class PartDefinitionView : UserControl
  {
    public PartDefinitionView()
    {
      InitializeComponent();
    }

    private void SendPartsToNest_Click(object sender, RoutedEventArgs e)
    {
      // With any other data context, the click does nothing.
      if (DataContext is JobTakeoffViewModel viewModel)
      {
        var selectedParts = gridPartDefs.Selection.SelectedItems.OfType<partdef>();
        viewModel.SendPartsToCurrentNest(selectedParts);
      }
    }
  }
}
