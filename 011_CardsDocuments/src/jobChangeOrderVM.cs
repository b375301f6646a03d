/*
 * Wraps a jobChangeOrder document in a view model whose properties read and write the document
 * directly. It also lets attachment views treat the change order as an attachment holder. The
 * attachment list and its FileID live on the document, while the selected attachment is kept only
 * in this view model and raises change notification through Set.
 */
using Cards.Services;
using Calteto.Repository;

namespace Cards.Documents;

public class jobChangeOrderVM : DocumentVM<jobChangeOrder>, IJobChangeOrderVM, IHaveAttachmentsVM
{
	#region Services
	private readonly Calteto.Repository.ISystemClipboardService? _systemClipboard;
	#endregion
	public jobChangeOrderVM(jobChangeOrder doc, ILocator loc) : base(doc, loc) 
	{
		_systemClipboard = loc.Resolve<Calteto.Repository.ISystemClipboardService>();
	}
    public ObservableDocumentCollection<Attachment> Attachments { get => doc.Attachments; set=> doc.Attachments = value; }
	public string? FileID { get => doc.FileID; set => doc.FileID = value; }

	public string CONumber { get => doc.CONumber; set => doc.CONumber = value;}
	public string Description { get => doc.Description; set => doc.Description = value;}
	public string JobNumber { get => doc.JobNumber; set => doc.JobNumber = value;}
	public string jobId { get => doc.jobId; set => doc.jobId = value;}
	public DateTime Date { get => doc.Date; set => doc.Date = value;}
	public decimal Price { get => doc.Price; set => doc.Price = value;}
	public string JobPrices { get => doc.JobPrices; set => doc.JobPrices = value;}
	public decimal JobPricesDifference { get => doc.JobPricesDifference; set => doc.JobPricesDifference = value;}
	public bool Executed { get => doc.Executed; set => doc.Executed = value;}
	public DateTime ExecutedDate { get => doc.ExecutedDate; set => doc.ExecutedDate = value;}
	public Boolean IsUnassigned { get => doc.IsUnassigned; set => doc.IsUnassigned = value;}

    private IAttachmentVM? selectedAttachment;
    public IAttachmentVM? SelectedAttachment
    {
        get => selectedAttachment;
        set => Set(ref selectedAttachment, value);
    }

    public void AddAttachmentFromClipboard()
    {
    }


	public void AttachmentsRefreshView() => RaisePropertyChanged(nameof(Attachments));

	/// <summary>
	/// Returns the view model itself, so attachment code works against this wrapper rather than
	/// against the raw document.
	/// </summary>
	public IHaveAttachments GetAttachmentDoc() => this;

	public void NewAttachment()
	{
	}

	/// <summary>
	/// Removes every attachment, not only avm: the FileID is cleared, the whole list is emptied,
	/// and then the passed view model is disposed.
	/// </summary>
	public void RemoveAttachment(IAttachmentVM avm)
	{
		FileID = null;
		Attachments.Clear();
		avm.Dispose();
	}
}
