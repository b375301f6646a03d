namespace Cards.Documents;

/// <summary>
/// Links one user to one bid they pinned.
/// </summary>
[SyncGroup("Bids", true)]
public class bidPin : TDocument {
	private string _userId;
	private string _bidId;

	public string userId {
		get => _userId;
		set => Set(ref _userId, value);
	}

	public string bidId {
		get => _bidId;
		set => Set(ref _bidId, value);
	}
}
