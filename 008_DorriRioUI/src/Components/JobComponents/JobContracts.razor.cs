/*
 * Lets the user pick change orders from the cascaded job view model and delete them, then resets
 * the selection to what remains. It subscribes to the view model's OnChange in OnInitialized and
 * unsubscribes in Dispose to re-render.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.JobComponents {
  public partial class JobContracts : ComponentBase, IDisposable {
    [CascadingParameter] public required JobInfoViewModel VM { get; set; }

    [CascadingParameter] public job? Job { get; set; }

    private HashSet<jobChangeOrder> _selectedContracts = new();

    private void OnContractsSelected(HashSet<jobChangeOrder> items) => _selectedContracts = items;

    private void DeleteContracts() {
      List<jobChangeOrder> deleted = _selectedContracts.ForDelete(VM.SelectedContract, VM.ChangeOrders).ToList();
      foreach (jobChangeOrder c in deleted) {
        // RemoveJobContract takes no argument, so each contract is made the selected one before
        // removal.
        VM.SelectedContract = c;
        VM.RemoveJobContract();
      }
      HashSet<jobChangeOrder> keep = deleted.KeepRemaining(VM.ChangeOrders);
      _selectedContracts = keep;

      VM.SelectedContract = keep.FirstOrDefault();
    }

    protected override void OnInitialized() {
      VM.OnChange += OnVMChanged;
    }

    /// <summary>
    /// InvokeAsync marshals the re-render onto the renderer's context, since the event may fire
    /// elsewhere.
    /// </summary>
    private void OnVMChanged() => InvokeAsync(StateHasChanged);

    public void Dispose() {
      // Without this, the view model would keep calling into a disposed component.
      VM.OnChange -= OnVMChanged;
    }
  }
}
