using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.ExceptionServices;

namespace DorriRio.Shell
{
    /// <summary>
    /// An <see cref="ObservableCollection{T}"/> whose <see cref="Remove"/> is safe to call while the
    /// list is still raising its <c>CollectionChanged</c> notifications.
    /// </summary>
    /// <remarks>
    /// Changes made from inside a <c>CollectionChanged</c> handler are queued and applied, in order,
    /// once the outer notification has been raised.
    /// </remarks>
    public sealed class DeferredRemoveCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Deferred changes run in FIFO order, so each one sees the collection as earlier queued
        /// changes left it.
        /// </summary>
        private readonly Queue<Action> _pending = new();
        /// <summary>
        /// Above zero while CollectionChanged handlers run; nested raises during the drain see
        /// zero, so they apply directly.
        /// </summary>
        private int _notificationDepth;

        /// <summary>
        /// Removes <paramref name="item"/>, or — when called from inside this collection's own
        /// notification — queues the removal until the outer notification has been raised. Returns
        /// <see langword="true"/> whenever the removal was queued.
        /// </summary>
        public new bool Remove(T item)
        {
            // An item already present is removed at once even mid-notification; that removal goes
            // through RemoveItem, which queues it instead.
            if (_notificationDepth > 0 && !Contains(item))
            {
                // The queued call runs after the drain clears the depth, so it removes the item if
                // it has been added by then.
                _pending.Enqueue(() => Remove(item));
                return true;
            }

            return base.Remove(item);
        }

        protected override void InsertItem(int index, T item)
        {
            // A notification is in progress, so queue the insert: after the current last item
            // when the index has reached the end of the list, otherwise before the item that is
            // at the requested index now
            if (_notificationDepth > 0)
            {
                T value = item;
                // An index at or past the end means append, so the target is recomputed from Count
                // when the action runs.
                if (index >= Count)
                {
                    _pending.Enqueue(() => Insert(Count, value));
                    return;
                }

                // Capture the item now at the index rather than the index itself, since earlier
                // queued changes can shift positions.
                T anchor = base[index];
                _pending.Enqueue(() =>
                    {
                        // Snap-back: the anchor may no longer be in the collection
                        // (a nested Remove deferred to the drain can remove it before this runs)
                        // Appending at the end is the best approximation left
                        int insertAt = IndexOf(anchor);
                        // Calls base.Insert directly, which still routes through InsertItem; with
                        // depth back at zero it inserts immediately.
                        base.Insert(insertAt < 0 ? Count : insertAt, value);
                    });
                return;
            }

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            if (_notificationDepth > 0)
            {
                // Editing can remove the original item before this deferred action runs
                // If that happens, leave the collection unchanged
                T oldItem = base[index];
                T value = item;
                _pending.Enqueue(() =>
                    {
                        int itemIndex = IndexOf(oldItem);
                        if (itemIndex >= 0)
                        {
                            base[itemIndex] = value;
                        }
                    });
                return;
            }

            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (_notificationDepth > 0)
            {
                // Capture the object — the index can shift while the drain runs, and another
                // queued remove may itself resolve to the same index afterwards.
                T item = base[index];
                _pending.Enqueue(() => Remove(item));
                return;
            }

            base.RemoveItem(index);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (_notificationDepth > 0)
            {
                T item = base[oldIndex];
                int to = newIndex;
                _pending.Enqueue(() =>
                    {
                        int from = IndexOf(item);
                        // Count is checked so the clamp below never gets an upper bound of -1.
                        if (from < 0 || Count == 0)
                        {
                            return; // the item was removed by an earlier queued action
                        }

                        // Clamp because the list may have shrunk, e.g. a move to index 5 in a list
                        // now of 3 goes to index 2.
                        int destination = Math.Clamp(to, 0, Count - 1);
                        if (from != destination)
                        {
                            Move(from, destination);
                        }
                    });
                return;
            }

            base.MoveItem(oldIndex, newIndex);
        }

        protected override void ClearItems()
        {
            if (_notificationDepth > 0)
            {
                // Clear is queued as a whole, so later queued changes apply to the emptied list.
                _pending.Enqueue(Clear);
                return;
            }

            base.ClearItems();
        }

        /// <summary>
        /// Raises <c>CollectionChanged</c>, then drains queued changes with notification state
        /// cleared, and finally rethrows combined errors so failures are not silently swallowed.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Raise the depth first so changes made by handlers are queued instead of reentering
            // the list.
            _notificationDepth++;
            Exception? notificationError = null;
            try
            {
                base.OnCollectionChanged(e);
            }
            catch (Exception ex)
            {
                notificationError = ex;
            }
            finally
            {
                // Restore the depth in finally so a throwing handler cannot leave every later
                // change queued forever.
                _notificationDepth--;
            }

            Exception? drainError = null;
            // Only the outermost notification drains; a nested one leaves the queue for it.
            if (_notificationDepth == 0)
            {
                drainError = Drain();
            }

            // Throw only after the drain, so a failing handler still lets queued changes apply.
            ThrowCombined(notificationError, drainError);
        }

        private Exception? Drain()
        {
            List<Exception>? errors = null;
            // Actions queued during the drain are picked up by this same loop, since the queue is
            // re-checked each pass.
            while (_pending.Count > 0)
            {
                Action action = _pending.Dequeue();
                try
                {
                    // One failing action does not stop the rest; its error is kept and reported
                    // after the loop.
                    action();
                }
                catch (Exception ex)
                {
                    errors ??= new List<Exception>();
                    errors.Add(ex);
                }
            }

            return errors is null
                ? null
                : errors.Count == 1
                    ? errors[0]
                    : new AggregateException(errors);
        }

        private static void ThrowCombined(Exception? notificationError, Exception? drainError)
        {
            if (notificationError is null && drainError is null)
            {
                return;
            }

            if (notificationError is not null && drainError is not null)
            {
                throw new AggregateException(notificationError, drainError);
            }

            // Rethrow a single error with its original stack trace rather than wrapping it.
            ExceptionDispatchInfo.Capture(notificationError ?? drainError!).Throw();
        }
    }
}
