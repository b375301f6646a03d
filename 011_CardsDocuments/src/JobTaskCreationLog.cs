#nullable enable

namespace Cards.Documents;

// Tracks tasks created on a job page through their saves, so a load can keep tasks
// that are still new, being saved, or saved after the load began. Thread safe.
public sealed class JobTaskCreationLog
	{
	// Awaited before a finished save is recorded.
	public Func<string, Task>? BeforeMarkSaved { get; set; }

	private readonly object _gate = new();
	private readonly HashSet<string> _tracked = new(StringComparer.Ordinal);
	private readonly HashSet<string> _saving = new(StringComparer.Ordinal);
	private readonly Dictionary<string, int> _savedEpoch = new(StringComparer.Ordinal);
	/// <summary>
	/// Rises by one on each recorded save; loads compare their starting epoch against the epoch
	/// stored for each save.
	/// </summary>
	private int _epoch;

	// Returns the current epoch, which a load uses as its baseline.
	public int MarkLoad()
	{
		lock (_gate)
			return _epoch;
	}

	public void Track(string? id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		lock (_gate)
			_tracked.Add(id);
	}

	public void BeginSave(string? id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		lock (_gate)
			{
			// Only tracked tasks enter the saving state, so saves of other documents are ignored.
			if (_tracked.Contains(id))
				_saving.Add(id);
			}
	}

	// The document saved: bump the epoch so any load already in flight keeps the task.
	public void MarkSaved(string? id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		lock (_gate)
			{
			if (!_tracked.Contains(id))
				return;
			_saving.Remove(id);
			// The save gets a fresh epoch above any baseline already handed out, so a load that
			// began earlier keeps the task.
			_savedEpoch[id] = ++_epoch;
			}
	}

	// The save was abandoned before it completed.
	public void CancelSave(string? id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		lock (_gate)
			_saving.Remove(id);
	}

	public async Task FinishSaveAsync(string? id, bool saved)
	{
		if (!string.IsNullOrEmpty(id) && BeforeMarkSaved != null)
			await BeforeMarkSaved(id);

		if (saved)
			MarkSaved(id);
		else
			CancelSave(id);
	}

	// Stops tracking the task.
	public void Forget(string? id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		lock (_gate)
			{
			_tracked.Remove(id);
			_saving.Remove(id);
			_savedEpoch.Remove(id);
			}
	}

	public bool Keep(string? id, bool stillNew, int loadEpoch)
	{
		if (string.IsNullOrEmpty(id))
			return false;
		lock (_gate)
			{
			// Untracked tasks are never kept; a tracked one stays while new, while saving, or when
			// saved after the load's baseline.
			return _tracked.Contains(id) && (stillNew || _saving.Contains(id)
				|| (_savedEpoch.TryGetValue(id, out var savedAt) && savedAt > loadEpoch));
			}
	}
	}
