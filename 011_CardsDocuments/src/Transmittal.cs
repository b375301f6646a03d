/*
 * Describes a transmittal document tied to a job by jobId and marked obsolete in favour of
 * jobSubmittal. Each property keeps a backing field and assigns it through the base class Set
 * method.
 */
#nullable enable
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Registered in a JobInfo sync group with jobId and in a Transmittals sync group, while CardsAuth
/// names Jobs.
/// </summary>
[Obsolete("Legacy document for desktops on 10.5.25 and older. New clients use jobSubmittal. Remove after one release.")]
[SyncGroup("JobInfo", "jobId")]
[SyncGroup("Transmittals")]
[CardsAuth("Jobs")]
public class Transmittal : TDocument
	{
	private TransmittalType _transmittalType;
	public TransmittalType TransmittalType { get => _transmittalType; set => Set(ref _transmittalType, value); }

	private string _description;
	public string Description { get => _description; set => Set(ref _description, value); }

	private string _number;
	public string Number { get => _number; set => Set(ref _number, value); }

	private string _phase;
	public string Phase { get => _phase; set => Set(ref _phase, value); }

	private DateTime _dateTransmitted;
	/// <summary>
	/// DateTransmitted and DateReceived are non-nullable, so an unset date reads as
	/// DateTime.MinValue.
	/// </summary>
	public DateTime DateTransmitted { get => _dateTransmitted; set => Set(ref _dateTransmitted, value); }

	private string _transmittedVia;
	public string TransmittedVia { get => _transmittedVia; set => Set(ref _transmittedVia, value); }

	private DateTime _dateReceived;
	public DateTime DateReceived { get => _dateReceived; set => Set(ref _dateReceived, value); }

	private string _status;
	public string Status { get => _status; set => Set(ref _status, value); }

	private string _documentLink;
	public string DocumentLink { get => _documentLink; set => Set(ref _documentLink, value); }

	private string _message;
	public string Message { get => _message; set => Set(ref _message, value); }

	private string _jobId;
	public string jobId { get => _jobId; set => Set(ref _jobId, value); }
	}
