/*
 * Change-order document tied to a job through jobId, synced in the "JobInfo" group and checked
 * against the Jobs role. It stores the change-order number, date, price, a job-prices text and
 * their difference, plus an attachment collection. Most stored properties go through Set for
 * change notification. Executed and ExecutedDate are plain auto-properties and raise none.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

[SyncGroup("JobInfo", nameof(jobId), true)]
[CardsAuth(RoleTypes.Jobs)]
public partial class jobChangeOrder : TDocument, IJobChangeOrder, IHaveAttachments, IJobId
{
	/// <summary>
	/// The attachment collection is created here, bound to this document under the Attachments
	/// name, so it is never null after construction.
	/// </summary>
	public jobChangeOrder()
	{
		_attachments = new(this, nameof(Attachments));
	}

	private string _fileID;

	private string _cONumber;

	private string _jobNumber;

	private string _jobId;

	private decimal _price;

	private string _jobPrices;

	private string _description;

	private DateTime _date;

	public string FileID
	{
		get
		{
			return _fileID;
		}
		set
		{
			Set(ref _fileID, value);
		}
	}

	public string CONumber
	{
		get
		{
			return _cONumber;
		}
		set
		{
			Set(ref _cONumber, value);
		}
	}

	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			Set(ref _description, value);
		}
	}

	public string JobNumber
	{
		get
		{
			return _jobNumber;
		}
		set
		{
			Set(ref _jobNumber, value);
		}
	}

	public string jobId
	{
		get
		{
			return _jobId;
		}
		set
		{
			Set(ref _jobId, value);
		}
	}

	public DateTime Date
	{
		get
		{
			return _date;
		}
		set
		{
			Set(ref _date, value);
		}
	}

	public decimal Price
	{
		get
		{
			return _price;
		}
		set
		{
			Set(ref _price, value);
		}
	}

	public string JobPrices
	{
		get
		{
			return _jobPrices;
		}
		set
		{
			Set(ref _jobPrices, value);
		}
	}

	private decimal _jobPricesDifference;

	public decimal JobPricesDifference
	{
		get
		{
			return _jobPricesDifference;
		}
		set
		{
			Set(ref _jobPricesDifference, value);
		}
	}

	/// <summary>
	/// Replacing the collection goes through SetCollection rather than a plain assignment.
	/// </summary>
	public ObservableDocumentCollection<Attachment> Attachments
	{
		get
		{
			return _attachments;
		}
		set
		{
			SetCollection(ref _attachments, value);
		}
	}

	/// <summary>
	/// Kept out of JSON, so it lives only in memory.
	/// </summary>
	[JsonIgnore]
	public bool IsUnassigned { get; set; }

	/// <summary>
	/// Executed and ExecutedDate are serialized but raise no change notification.
	/// </summary>
	public bool Executed { get; set; }

	public DateTime ExecutedDate { get; set; }
}
