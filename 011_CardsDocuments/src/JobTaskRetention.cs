using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// Keeps strong references to tasks created on a job until they are deleted from the
/// repository, forgotten, or no longer glued to the job.
/// </summary>
public sealed class JobTaskRetention : IDisposable
{
    /// <summary>
    /// Guards only _created; the log is always updated outside the lock.
    /// </summary>
    private readonly object _gate = new();
    private readonly Dictionary<string, TaskItem> _created = new(StringComparer.Ordinal);
    private IDisposable _removals;

    public JobTaskCreationLog Log { get; } = new JobTaskCreationLog();

    public void Track(TaskItem task)
    {
        if (task == null || string.IsNullOrEmpty(task.Id))
        {
            return;
        }

        lock (_gate)
        {
            // Tracking an id again replaces the stored task, so the last instance wins.
            _created[task.Id] = task;
        }

        Log.Track(task.Id);
    }

    /// <summary>
    /// Forgets a tracked task once the repository removes it.
    /// </summary>
    public void WatchRemovals(IRepository repository)
    {
        // Calling this again drops the earlier subscription, so only one repository feeds
        // removals.
        _removals?.Dispose();
        _removals = repository.Connect<TaskItem>().Subscribe(changes =>
        {
            foreach (var change in changes)
            {
                if (change.Reason == ChangeReason.Remove)
                {
                    Forget(change.Key);
                }
            }
        });
    }

    /// <summary>
    /// Stops guarding the task and drops it from the creation log.
    /// </summary>
    public void Forget(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        lock (_gate)
        {
            _created.Remove(id);
        }

        Log.Forget(id);
    }

    public void Clear()
    {
        string[] ids;
        lock (_gate)
        {
            // Ids are copied and cleared under the lock, then the log is told outside it.
            ids = _created.Keys.ToArray();
            _created.Clear();
        }

        foreach (var id in ids)
        {
            Log.Forget(id);
        }
    }

    /// <summary>
    /// Whether the repository holds the task by its id, either saved or new.
    /// </summary>
    public static bool IsLive(IRepository repository, string id)
    {
        // Counts both saved and new items; a null repository or empty id is never live.
        return repository != null && !string.IsNullOrEmpty(id) &&
               (repository.Items<TaskItem>().Any(item => item.Id == id)
                || repository.NewItems<TaskItem>().Any(item => item.Id == id));
    }

    /// <summary>
    /// Returns the tracked tasks that are live, glued to the job, kept by the creation log
    /// for this load and not already listed. Tracked tasks that are no longer live or glued
    /// to the job are forgotten.
    /// </summary>
    public IReadOnlyList<TaskItem> Restore(IRepository repository, IDocument job, int loadEpoch,
        IEnumerable<string> alreadyListed)
    {
        var listed = new HashSet<string>(StringComparer.Ordinal);
        foreach (var id in alreadyListed)
        {
            // Empty ids are skipped.
            if (!string.IsNullOrEmpty(id))
            {
                listed.Add(id);
            }
        }

        TaskItem[] created;
        lock (_gate)
        {
            // A snapshot, so Forget inside the loop can take the lock and change _created while
            // this loop runs.
            created = _created.Values.ToArray();
        }

        var add = new List<TaskItem>();
        foreach (var task in created)
        {
            if (!IsLive(repository, task.Id) || !JobTaskGlue.IsGluedTo(task, job))
            {
                // Gone, or glued to a different job: stop guarding it.
                Forget(task.Id);
                continue;
            }

            var isNew = repository.NewItems<TaskItem>().Any(item => item.Id == task.Id);
            // Keep runs before the listed check, so the log sees every live, glued task even when
            // it is already listed.
            if (Log.Keep(task.Id, isNew, loadEpoch) && !listed.Contains(task.Id))
            {
                add.Add(task);
            }
        }

        return add;
    }

    public void Dispose()
    {
        // The removal feed is dropped first so it sends no more Forget calls during or after
        // Clear.
        _removals?.Dispose();
        _removals = null;
        Clear();
    }
}
