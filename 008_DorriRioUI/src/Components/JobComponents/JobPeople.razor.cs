/*
 * Contact list for a job that tracks the grid's multi-selection and deletes contacts through the
 * view model one at a time. It then keeps the surviving selected contacts selected and makes the
 * first of them the view model's current contact. Like its sibling tabs, it re-renders on every
 * view model change until disposed.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.ViewModels;
using System.Collections.Generic;

namespace Dorririo.UI.Components.JobComponents;

public partial class JobPeople : ComponentBase, IDisposable
{
    [CascadingParameter]
    public required JobInfoViewModel VM { get; set; }
    [CascadingParameter]
    public job Job { get; set; }
    private HashSet<contactLink> _selectedContacts = [];

    private void OnContactsSelected(HashSet<contactLink> items)
    {
        // Stores the set the grid passes in, which DeleteContacts later reads.
        _selectedContacts = items;
    }

    private void DeleteContacts()
    {
        // ToList copies the targets first, so removals that change the job's contacts don't
        // disturb the loop.
        var toDelete = MudDataGridSelection.ForDelete<contactLink>(
            _selectedContacts, VM.SelectedContact, Job?.Contacts).ToList();

        foreach (var c in toDelete)
        {
            // RemoveJobContact takes no argument and acts on the selected contact, so each target
            // must be made current before the call.
            VM.SelectedContact = c;
            VM.RemoveJobContact();
        }

        // Keep the remaining items selected after deletion
        var remaining = MudDataGridSelection.KeepRemaining(toDelete, Job?.Contacts);
        _selectedContacts = remaining;
        // If nothing remains, the current contact becomes null.
        VM.SelectedContact = remaining.FirstOrDefault();
    }

    protected override void OnInitialized()
    {
        VM.OnChange += OnVMChanged;
    }

    private void OnVMChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        VM.OnChange -= OnVMChanged;
    }
}
