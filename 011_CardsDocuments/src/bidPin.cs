namespace Cards.Documents;

/// <summary>
/// Links one user to one bid they pinned; bidId is held in a field named _jobId.
/// </summary>
[SyncGroup("Bids", true)]
public class bidPin : TDocument {
	private string _userId;
	private string _jobId;

	public string userId {
		get => _userId;
		set => Set(ref _userId, value);
	}

	public string bidId {
		get => _jobId;
		set => Set(ref _jobId, value);
	}
}
