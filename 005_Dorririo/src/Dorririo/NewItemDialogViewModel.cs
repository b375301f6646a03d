/*
 * Dialog state for creating a task, bid, job, PO, WO or shipper. Every bound property writes
 * straight into one NewItemDraft and raises change notifications, and the Show flags decide by
 * kind which fields appear. Create runs the draft's validation and, only if it passes, closes the
 * window with DialogResult true so the caller can read Draft. Cancel closes with false.
 * LoadPartiesAsync is a separate call that fills the customer or vendor dropdown, or sets
 * PartyStatus when it cannot.
 */
using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// Logic for the new item dialog (task, bid, job, PO, WO and shipper).
/// A compact form assembles a <see cref="NewItemDraft"/>; OK
/// validates it and closes with <c>DialogResult = true</c>.
/// </summary>
public class NewItemDialogViewModel : ScreenViewModel
{
    /// <summary>
    /// Created once in the constructor and exposed through Draft. It is the only place the entered
    /// values live.
    /// </summary>
    readonly NewItemDraft _draft;
    Window _win;
    IReadOnlyList<business> _parties = Array.Empty<business>();
    string _validationMessage = string.Empty;
    string _partyStatus = string.Empty;

    /// <summary>
    /// The window title comes from the kind; for example, Bid gives "New Bid".
    /// </summary>
    public NewItemDialogViewModel(NewItemKind kind, ILocator locator, Window win) : base(locator)
    {
        _win = win;
        _draft = new NewItemDraft(kind);
        SetDisplayName(NewItemDraft.TitleFor(kind));
    }

    /// <summary>
    /// A new RelayCommand is built on each read; it carries no state of its own.
    /// </summary>
    public ICommand CreateCommand => new RelayCommand(Create);

    void Create()
    {
        // When validation fails, the window stays open and ValidationMessage shows the reason.
        if (!TryValidate())
            return;

        _win.DialogResult = true;
        _win.Close();
    }

    public ICommand CancelCommand => new RelayCommand(Cancel);

    void Cancel()
    {
        _win.DialogResult = false;
        _win.Close();
    }

    public NewItemDraft Draft => _draft;

    public NewItemKind Kind => _draft.Kind;

    public string Name
    {
        get => _draft.Name;
        set
        {
            // A null from the binding is stored as empty. Only Name and Description clear the
            // validation message, because they are the only fields that TryValidate checks.
            if (_draft.Name == value) return;
            _draft.Name = value ?? string.Empty;
            ClearValidation();
            RaisePropertyChanged(nameof(Name));
        }
    }

    public string ScopeName
    {
        get => _draft.ScopeName;
        set
        {
            if (_draft.ScopeName == value) return;
            _draft.ScopeName = value ?? string.Empty;
            RaisePropertyChanged(nameof(ScopeName));
        }
    }

    public string Description
    {
        get => _draft.Description;
        set
        {
            if (_draft.Description == value) return;
            _draft.Description = value ?? string.Empty;
            ClearValidation();
            RaisePropertyChanged(nameof(Description));
        }
    }

    public DateTime? DueDate
    {
        get => _draft.DueDate;
        set
        {
            if (_draft.DueDate == value) return;
            _draft.DueDate = value;
            RaisePropertyChanged(nameof(DueDate));
        }
    }

    /// <summary>
    /// This setter raises no change notification; the draft owns the address object that gets
    /// edited.
    /// </summary>
    public address Address
    {
        get => _draft.Address;
        set => _draft.Address = value;
    }

    public business? Party
    {
        get => _draft.Party;
        set
        {
            // A contact belongs to the previous party, so choosing another party resets Contact to
            // null. The dependent Contacts and HasParty notifications are raised as well.
            if (ReferenceEquals(_draft.Party, value)) return;
            _draft.Party = value;
            _draft.Contact = null;
            RaisePropertyChanged(nameof(Party));
            RaisePropertyChanged(nameof(Contact));
            RaisePropertyChanged(nameof(Contacts));
            RaisePropertyChanged(nameof(HasParty));
        }
    }

    public contact? Contact
    {
        get => _draft.Contact;
        set
        {
            if (ReferenceEquals(_draft.Contact, value)) return;
            _draft.Contact = value;
            RaisePropertyChanged(nameof(Contact));
        }
    }

    /// <summary>Parties offered for the chosen kind (customers or vendors).</summary>
    public IReadOnlyList<business> Parties
    {
        get => _parties;
        private set
        {
            // Replaced as a whole list and never edited in place, so one notification is enough.
            _parties = value;
            RaisePropertyChanged(nameof(Parties));
        }
    }

    /// <summary>The chosen party's contacts, for the Contact box.</summary>
    public IEnumerable<contact> Contacts =>
        ((prospect?)Party)?.Contacts ?? Enumerable.Empty<contact>();

    /// <summary>Whether the chosen party can supply contact choices.</summary>
    public bool HasParty => Party is not null;

    public string ValidationMessage
    {
        get => _validationMessage;
        private set => Set(ref _validationMessage, value);
    }

    /// <summary>Status when the customer/vendor list could not be loaded.</summary>
    public string PartyStatus
    {
        get => _partyStatus;
        private set => Set(ref _partyStatus, value);
    }

    /// <summary>
    /// Field layout by kind: Task shows description and due date; Bid shows name, scope, party,
    /// contact and address; Job shows name, party, contact and address; PO and WO show due date,
    /// vendor, contact and Ship To; Shipper shows due date, customer, contact and Ship To.
    /// </summary>
    public bool ShowDescription => Kind == NewItemKind.Task;

    public bool ShowDueDate => Kind is NewItemKind.Task or NewItemKind.PurchaseOrder or NewItemKind.WorkOrder or NewItemKind.Shipper;

    public bool ShowName => Kind is NewItemKind.Bid or NewItemKind.Job;

    public bool ShowScope => Kind == NewItemKind.Bid;

    public bool ShowParty => Kind != NewItemKind.Task;

    public bool ShowContact => ShowParty;

    public bool ShowAddress => Kind != NewItemKind.Task;

    /// <summary>Purchase orders and work orders name a vendor, not a customer.</summary>
    public bool ShowVendors => Kind is NewItemKind.PurchaseOrder or NewItemKind.WorkOrder;

    public string PartyLabel => ShowVendors ? "Vendor" : "Customer";

    public string AddressHeader => Kind is NewItemKind.Job or NewItemKind.Bid ? "Address" : "Ship To";

    public string NameHeader => "Job Name";

    /// <summary>
    /// Copies the draft's outcome to ValidationMessage: the message on failure, empty on success.
    /// </summary>
    public bool TryValidate()
    {
        if (_draft.TryValidate(out var message))
        {
            ValidationMessage = string.Empty;
            return true;
        }

        ValidationMessage = message;
        return false;
    }

    /// <summary>
    /// Records that the customer/vendor list is unavailable.
    /// </summary>
    public void NotePartyLoadFailed()
    {
        // For a PO, for example: "Vendor list could not be loaded. You can still create the
        // purchase order and choose one in the editor."
        PartyStatus = $"{PartyLabel} list could not be loaded. You can still create the " +
                      $"{_draft.Label} and choose one in the editor.";
    }

    /// <summary>
    /// Loads the dropdown (vendors for POs/WOs, customers otherwise)
    /// through the cached business service.
    /// </summary>
    public async Task LoadPartiesAsync()
    {
        // Tasks have no party, so nothing is loaded for them.
        if (!ShowParty)
            return;

        var bfs = Locator.Resolve<BusinessFunctionService>();
        if (bfs is null)
        {
            // If the service cannot be resolved, this is reported the same way as a failed load.
            NotePartyLoadFailed();
            return;
        }

        try
        {
            var parties = ShowVendors
                ? await bfs.LoadVendorsIntoCache()
                : await bfs.LoadCustomersIntoCache();
            // Sorted by display name for the dropdown. A null result becomes an empty list.
            Parties = parties?.OrderBy(b => b.displayname).ToList()
                      ?? new List<business>();
        }
        catch
        {
            // Any exception leaves Parties as it was and only sets the status text.
            NotePartyLoadFailed();
        }
    }

    void ClearValidation()
    {
        // Skips the setter when the message is already empty, so no extra notification is raised
        // on every keystroke.
        if (_validationMessage.Length > 0)
            ValidationMessage = string.Empty;
    }
}
