/*
 * Forwards list, contact and communication selections and filter text to the view-model of a
 * Blazor component, and runs a merge dialog. Communication types map to display labels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components;

public partial class ProspectEditor : ViewModelComponentBase<ProspectEditorViewModelBase> {
	private enum Tab {
		Contacts,
		Information
	}

	private Tab     _tab = Tab.Contacts;
	private bool    _mergeOpen;
	private string  _mergeOtherId = "";

	/// <summary>The list's filter box; binds to the view-model's SearchText.</summary>
	private string Search {
		// Falls back to an empty string while VM is null so the bound box never gets null; the
		// setter drops input until VM exists.
		get => VM?.SearchText ?? "";
		set { if (VM != null) VM.SearchText = value; }
	}

	/// <summary>The contacts filter box; binds to the view-model's ContactFilter.</summary>
	private string ContactFilter {
		get => VM?.ContactFilter ?? "";
		set { if (VM != null) VM.ContactFilter = value; }
	}

	private IEnumerable<business> MergeCandidates => VM.MergeCandidates;

	private void OnItemKey(KeyboardEventArgs e, business item) {
		switch (e.Key) {
			case "Enter":
			// Enter or Space selects the item; every other key is ignored.
			case " ":
				VM.Select(item);
				break;
		}
	}

	private void OnContactSelected(contact item) => VM.CurrentContact = item;

	private void OnContactCommunicationSelected(communication item) => VM.SelectedContactCommunication = item;
	private void OnCommunicationSelected(communication item) => VM.SelectedCommunication = item;

	/// <summary>Opens the merge dialog with no record chosen.</summary>
	private void OpenMerge() {
		_mergeOtherId = "";
		_mergeOpen = true;
	}

	private void CloseMerge() => _mergeOpen = false;

	private async Task ConfirmMerge() {
		var other = MergeCandidates.FirstOrDefault(b => b.Id == _mergeOtherId);
		// The dialog closes even when no candidate matches, for example the empty id set by
		// OpenMerge, and then nothing is merged.
		_mergeOpen = false;
		if (other != null)
			await VM.MergeAsync(other);
	}

	private static string Describe(communicationType type) => type switch {
		communicationType.NONE => "None",
		communicationType.PHONE => "Phone",
		communicationType.FAX => "Fax",
		communicationType.CELL => "Cell",
		communicationType.EMAIL => "Email",
		communicationType.OTHER => "Other",
		_ => type.ToString()
	};
}
