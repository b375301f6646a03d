/*
 * Billing document for a job: the invoice amount, dates, payment and balance figures, and the
 * QuickBooks invoice id and sync token. Each stored property goes through Set for change
 * notification. DisplayDescription and DaysPastDue are computed when read and are kept out of
 * JSON. The two QuickBooks flags are plain auto-properties and are also kept out of JSON.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using Cards.Documents.Interfaces;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Puts the document in the "Jobs" sync group and in the "JobInfo" group keyed by jobId.
/// </summary>
[SyncGroup("Jobs", true)]
[SyncGroup("JobInfo", nameof(jobId), true)]
public class jobBilling : TDocument, IJobBilling
{
    private string _jobId;
    private decimal _amount;
    private DateTime _dateBilled;
    private string _description;
    private string _invoiceNumber;
    private string _glAccount;
    private decimal _percent;
    private bool _isManualEntry;
    private string _descriptionSummary;

    private DateTime? _datePaid;
    private DateTime? _dueDate;
    private decimal _balance;
    private decimal _amountPaid;
    private string _customerName;
    private string _note;

    /// <summary>
    /// Computed from InvoiceNumber on each read, with no stored value. A null invoice number gives
    /// just "Billing ".
    /// </summary>
    [JsonIgnore] public override string DisplayDescription => "Billing " + InvoiceNumber;

    public string jobId
    {
        get => _jobId;
        set => Set(ref _jobId, value);
    }

    /// <summary>
    /// Backing field for jobNumber. It is declared beside its property rather than with the other
    /// fields.
    /// </summary>
    string jobNumber1;

    public string jobNumber
    {
        get => jobNumber1;
        set => Set(ref jobNumber1, value);
    }

    public decimal Amount
    {
        get => _amount;
        set => Set(ref _amount, value);
    }

    [DisplayName("Amount Paid")]
    public decimal AmountPaid
    {
        get => _amountPaid;
        set => Set(ref _amountPaid, value);
    }

    public decimal Balance
    {
        get => _balance;
        set => Set(ref _balance, value);
    }

    [DisplayName("Customer")]
    public string CustomerName
    {
        get => _customerName;
        set => Set(ref _customerName, value);
    }

    public decimal Percent
    {
        get => _percent;
        set => Set(ref _percent, value);
    }

    [DisplayName("Date Billed")]
    public DateTime DateBilled
    {
        get => _dateBilled;
        set => Set(ref _dateBilled, value);
    }

    [DisplayName("Date Paid")]
    public DateTime? DatePaid
    {
        get => _datePaid;
        set => Set(ref _datePaid, value);
    }

    [DisplayName("Due Date")]
    public DateTime? DueDate
    {
        get => _dueDate;
        set => Set(ref _dueDate, value);
    }

    /// <summary>
    /// Computed on each read by QuickbooksArAging from this billing and its UtcDate. Because it is
    /// not stored, it can change from day to day without a set.
    /// </summary>
    [JsonIgnore] [DisplayName("Days Past Due")] public int DaysPastDue => QuickbooksArAging.DaysPastDue(this, QuickbooksArAging.UtcDate);

    /// <summary>
    /// These two flags are plain auto-properties, so they raise no change notification and are not
    /// serialized.
    /// </summary>
    [JsonIgnore] public bool QuickbooksVoided { get; set; }
    [JsonIgnore] public bool QuickbooksClearDatePaid { get; set; }

    public string Description
    {
        get => _description;
        set => Set(ref _description, value);
    }

    public string DescriptionSummary
    {
        get => _descriptionSummary;
        set => Set(ref _descriptionSummary, value);
    }

    [DisplayName("Invoice Number")]
    public string InvoiceNumber
    {
        get => _invoiceNumber;
        set => Set(ref _invoiceNumber, value);
    }


    [DisplayName("G/L Account")]
    public string GLAccount
    {
        get => _glAccount;
        set => Set(ref _glAccount, value);
    }

    public bool IsManualEntry
    {
        get => _isManualEntry;
        set => Set(ref _isManualEntry, value);
    }

    public string Note
    {
        get => _note;
        set => Set(ref _note, value);
    }

    /// <summary>
    /// QuickBooks invoice id and sync token are stored and serialized like the other fields. Their
    /// backing fields follow each property.
    /// </summary>
    public string QuickbooksInvoiceId
    {
        get => _quickbooksInvoiceId;
        set => Set(ref _quickbooksInvoiceId, value);
    }

    string _quickbooksInvoiceId;

    public string QuickbooksSyncToken
    {
        get => _quickbooksSyncToken;
        set => Set(ref _quickbooksSyncToken, value);
    }

    string _quickbooksSyncToken;
}
