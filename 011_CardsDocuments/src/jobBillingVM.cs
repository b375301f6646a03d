/*
 * Wraps a jobBilling document in a view model whose read-write properties pass straight through to
 * the document, so edits land on the wrapped document itself. The billing's parent job is reached
 * through a lookup. The county, city and job type shown with the billing come from that job rather
 * than from the billing.
 */
using Calteto.Repository;

namespace Cards.Documents;

public class jobBillingVM : DocumentVM<jobBilling>, IJobBillingVM
{
    public jobBillingVM(jobBilling j, ILocator loc) : base(j, loc)
    {
    }

    public jobBillingVM(ILocator loc) : base(loc)
    {
    }
	/// <summary>
	/// Nothing is cached here: County, City and JobType each call the lookup again through Job, and
	/// all three become null when the lookup finds no job.
	/// </summary>
	public job? Job => jobEX.Job(doc, Locator);
	public string? County => Job?.County;
	public string? City => Job?.LicenseCity;
    public string? JobType => Job?.jobType;
	public decimal Amount { get => doc.Amount; set => doc.Amount = value;}
	public decimal AmountPaid { get => doc.AmountPaid; set => doc.AmountPaid = value;}
	public decimal Balance { get => doc.Balance; set => doc.Balance = value;}
	public string CustomerName { get => doc.CustomerName; set => doc.CustomerName = value;}
	public DateTime DateBilled { get => doc.DateBilled; set => doc.DateBilled = value;}
	public DateTime? DatePaid { get => doc.DatePaid; set => doc.DatePaid = value;}
	public DateTime? DueDate { get => doc.DueDate; set => doc.DueDate = value;}
	/// <summary>
	/// DaysPastDue and DisplayDescription have no setter; their values come only from the document.
	/// </summary>
	public int DaysPastDue => doc.DaysPastDue;
	public string Description { get => doc.Description; set => doc.Description = value;}
	public string DescriptionSummary { get => doc.DescriptionSummary; set => doc.DescriptionSummary = value;}
	public string DisplayDescription => doc.DisplayDescription;
	public string GLAccount { get => doc.GLAccount; set => doc.GLAccount = value;}
	public string InvoiceNumber { get => doc.InvoiceNumber; set => doc.InvoiceNumber = value;}
	public Boolean IsManualEntry { get => doc.IsManualEntry; set => doc.IsManualEntry = value;}
	public string jobId { get => doc.jobId; set => doc.jobId = value;}
	public string jobNumber { get => doc.jobNumber; set => doc.jobNumber = value;}
	public string Note { get => doc.Note; set => doc.Note = value;}
	public decimal Percent { get => doc.Percent; set => doc.Percent = value;}
	public string QuickbooksInvoiceId { get => doc.QuickbooksInvoiceId; set => doc.QuickbooksInvoiceId = value;}
	public string QuickbooksSyncToken { get => doc.QuickbooksSyncToken; set => doc.QuickbooksSyncToken = value;}
}
