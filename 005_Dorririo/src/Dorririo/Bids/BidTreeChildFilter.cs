using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using Cards.Documents.Tools;

namespace DorriRio.Bids;

/// <summary>
/// A read-only view over a bid tree child list that withholds <see cref="BidTreeParts"/> Parts.
/// Every change of the source re-derives a fresh visible copy and raises only the edits that
/// actually occurred: removals, then insertions, or Reset when the visible order changed in a
/// way that no insertion expresses.
/// </summary>
public sealed class BidTreeChildFilter : IList, INotifyCollectionChanged
{
    private readonly IEnumerable _source;
    private readonly List<object> _visible = [];
    private int _sync;
    private bool _dirty;

    internal BidTreeChildFilter(IEnumerable source)
    {
        _source = source;
        ReplaceQuiet(Filtered());

        if (source is INotifyCollectionChanged observable)
            observable.CollectionChanged += OnSourceChanged;
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    /// <summary>Re-derives the visible shape while the source is unchanged.</summary>
    internal void EnsureCurrent()
    {
        // With no subscriber nobody needs the edits, so the shape is replaced quietly instead of
        // diffed.
        if (CollectionChanged is null)
        {
            ReplaceQuiet(Filtered());
            return;
        }

        Apply();
    }

    private void OnSourceChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // A source change raised while a sync is running is not posted again; it marks the view
        // dirty and the running Apply loops once more.
        if (_sync > 0)
        {
            _dirty = true;
            return;
        }

        // Applying is deferred so several source changes can collapse into one re-derivation; off
        // the UI thread, or without an application, the work runs at once.
        CollectionChangeDeferral.Post(Apply, DeferOnUiThread);
    }

    private static void DeferOnUiThread(Action work)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is not null && dispatcher.CheckAccess())
            dispatcher.BeginInvoke(work, DispatcherPriority.DataBind);
        else
            work();
    }

    private void Apply()
    {
        // Repeat while further source changes arrive during the sync.
        do
        {
            // Cleared before the snapshot is taken, so a change arriving during SyncTo sets it
            // again and forces another pass.
            _dirty = false;
            _sync++;
            try
            {
                SyncTo(Filtered());
            }
            finally
            {
                _sync--;
            }
        }
        while (_dirty);
    }

    private List<object> Filtered()
    {
        var visible = new List<object>();
        foreach (var item in _source)
        {
            // Null entries are dropped as well as Parts, so Count can be smaller than the source's
            // count.
            if (item is not null && !BidTreeParts.IsPart(item))
                visible.Add(item);
        }

        return visible;
    }

    /// <summary>
    /// Replaces the visible shape without raising <see cref="CollectionChanged"/>.
    /// </summary>
    private void ReplaceQuiet(List<object> next)
    {
        _visible.Clear();
        _visible.AddRange(next);
    }

    /// <summary>
    /// Applies the difference between the visible shape and a fresh filtered snapshot to the
    /// visible shape and raises matching edits against it. Removals are raised first; the
    /// remaining items are then inserted in place, or Reset is raised when the remaining
    /// visible items are no longer in the snapshot's order.
    /// </summary>
    private void SyncTo(List<object> next)
    {
        if (Same(_visible, next))
            return;

        // Removals go from the end so each raised index still matches the visible list at the
        // moment it is raised.
        for (int i = _visible.Count - 1; i >= 0; i--)
        {
            // Comparison is by reference throughout; an equal but distinct instance counts as
            // removed and re-added.
            if (IndexOfRef(next, _visible[i]) >= 0)
                continue;

            var removed = _visible[i];
            _visible.RemoveAt(i);
            CollectionChanged?.Invoke(
                this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, i));
        }

        // Insertions alone can only rebuild next when the survivors keep next's relative order; a
        // reorder such as [A,B] to [B,A] falls back to Reset.
        if (!IsSubsequence(_visible, next))
        {
            _visible.Clear();
            _visible.AddRange(next);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return;
        }

        int write = 0;
        foreach (var item in next)
        {
            // Walks next and the survivors together: for survivors [A,C] and next [A,B,C], B is
            // inserted at index 1 and C then matches at index 2.
            if (write < _visible.Count && _visible[write] == item)
            {
                write++;
                continue;
            }

            _visible.Insert(write, item);
            CollectionChanged?.Invoke(
                this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, write));
            write++;
        }
    }

    private static bool Same(List<object> left, List<object> right)
    {
        if (left.Count != right.Count)
            return false;

        for (int i = 0; i < left.Count; i++)
        {
            if (!ReferenceEquals(left[i], right[i]))
                return false;
        }

        return true;
    }

    private static bool IsSubsequence(List<object> visible, List<object> next)
    {
        int start = 0;
        foreach (var item in visible)
        {
            int index = -1;
            for (int i = start; i < next.Count; i++)
            {
                if (ReferenceEquals(next[i], item))
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
                return false;

            start = index + 1;
        }

        return true;
    }

    private static int IndexOfRef(IReadOnlyList<object> list, object item)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (ReferenceEquals(list[i], item))
                return i;
        }

        return -1;
    }

    public int Count => _visible.Count;
    public bool IsReadOnly => true;
    public bool IsFixedSize => false;
    public bool IsSynchronized => false;
    public object SyncRoot => this;

    public object? this[int index]
    {
        get => _visible[index];
        set => throw new NotSupportedException();
    }

    public IEnumerator GetEnumerator() => _visible.GetEnumerator();
    public bool Contains(object? value) => value is not null && _visible.Contains(value);
    /// <summary>
    /// Lookups use Equals, unlike the reference comparisons of the diff, and null is never found
    /// because nulls are never visible.
    /// </summary>
    public int IndexOf(object? value) => value is null ? -1 : _visible.IndexOf(value);
    public void CopyTo(Array array, int index) => ((ICollection)_visible).CopyTo(array, index);
    public int Add(object? value) => throw new NotSupportedException();
    public void Clear() => throw new NotSupportedException();
    public void Insert(int index, object? value) => throw new NotSupportedException();
    public void Remove(object? value) => throw new NotSupportedException();
    public void RemoveAt(int index) => throw new NotSupportedException();
}
