using System;
using System.Threading.Tasks;

namespace Cards.Micro
{
    /// <summary>
    /// Dedupe + completion reporting for the two-phase close handshake. Lets the
    /// caller share one in-flight gate task across N concurrent close() calls
    /// (which would otherwise each open their own save prompt) and keeps an
    /// epoch so a new open can start a fresh close sequence instead of
    /// inheriting an old Task.
    ///
    /// Lock-free: all callers run on the WPF dispatcher thread.
    /// </summary>
    public sealed class CloseOnce
    {
        private Task<bool> _pending;
        private bool _closed;

        /// <summary>True once the close has actually fired (the gate succeeded or
        /// TryRaise succeeded) in the current epoch.</summary>
        public bool IsClosed => _closed;

        /// <summary>
        /// Monotonic counter incremented by every <see cref="Reset"/>. Closures
        /// captured at enqueue time can remember the epoch they were issued under
        /// and bail if an interleaved Reset has bumped it.
        /// </summary>
        public int Epoch { get; private set; }

        /// <summary>
        /// Run the gate. While non-closed and no Task is in flight, kicks off
        /// <paramref name="canClose"/>, awaits it, and (if true) invokes
        /// <paramref name="closeAsync"/>. Concurrent callers await the same Task.
        /// Once closed, further calls complete with true immediately.
        ///
        /// On refusal, the pending state is cleared inside Finish so a follow-up
        /// close() opens a fresh gate.
        /// </summary>
        public Task<bool> Run(Func<Task<bool>> canClose, Func<Task> closeAsync)
        {
            ArgumentNullException.ThrowIfNull(canClose);
            ArgumentNullException.ThrowIfNull(closeAsync);

            // Already closed in this epoch: report success without running canClose again.
            if (_closed) return Task.FromResult(true);
            // A close is in progress: join it rather than starting a second prompt.
            if (_pending != null) return _pending;

            var epoch = Epoch;
            var gate = new TaskCompletionSource<bool>();
            _pending = gate.Task;
            // Discarded on purpose; Finish reports every outcome, exceptions included, through the
            // gate.
            _ = Finish(gate, canClose, closeAsync, epoch);
            return gate.Task;
        }

        /// <summary>
        /// Clear the shared latch and bump the epoch so any in-flight
        /// destructive cleanup closure bails at its next guard check rather
        /// than racing a fresh close sequence on the next window.
        /// </summary>
        public void Reset()
        {
            // Epoch only ever increases, so a captured epoch that differs proves a Reset came in
            // between.
            Epoch++;
            _closed = false;
            _pending = null;
        }

        /// <summary>
        /// Completion latch for the close path: returns true the first time it is
        /// called in the current epoch (caller raises the downstream event),
        /// false for any subsequent caller before the next Reset. Gates the
        /// "Close" invoke so IClose.Close fires at most once per ownership of
        /// the latch. Destructive cleanup stays owned by the gate's Finish task.
        /// </summary>
        public bool TryRaise()
        {
            return TryRaise(Epoch);
        }

        /// <summary>
        /// Epoch-bound completion latch: returns true only if <paramref name="epoch"/>
        /// is still the current epoch AND the latch has not been raised yet. A
        /// caller whose gate captured an older epoch (because an interleaved
        /// <see cref="Reset"/> has happened) returns false rather than firing
        /// Close on the new sequence's behalf.
        /// </summary>
        public bool TryRaise(int epoch)
        {
            // Fails for a stale epoch too, so an old sequence can never mark the new one as
            // closed.
            if (epoch != Epoch || _closed) return false;
            _closed = true;
            return true;
        }

        // Closure body: gates on canClose, then runs the close callback,
        // and finally sets the one-shot latch BEFORE releasing await callers.
        // Any exception is passed on via gate.TrySetException so awaiters
        // observe it instead of hanging forever.
        private async Task Finish(
            TaskCompletionSource<bool> gate,
            Func<Task<bool>> canClose,
            Func<Task> closeAsync,
            int epoch)
        {
            try
            {
                var ok = await canClose();

                if (!ok)
                {
                    // A Reset happened while canClose ran; report refusal and leave the new
                    // sequence's state untouched.
                    if (!IsCurrent(epoch)) { gate.TrySetResult(false); return; }
                    // Another path closed this epoch while canClose ran, so the close counts as
                    // done.
                    if (_closed) { gate.TrySetResult(true); return; }
                    // A gate is single-owner. If a Reset started a fresh sequence
                    // while this canClose was open, leave the fresh pending gate
                    // intact; only clear our own rejected gate.
                    if (ReferenceEquals(_pending, gate.Task))
                        _pending = null;
                    gate.TrySetResult(false);
                    return;
                }

                // Checked again after the await, because Reset may run while canClose is pending.
                if (!IsCurrent(epoch))
                {
                    // A Reset happened while canClose was open; do not start the
                    // captured close against the new window sequence.
                    gate.TrySetResult(false);
                    return;
                }

                // Skipped if TryRaise already latched this epoch, so close work does not run
                // twice.
                if (!_closed)
                    await closeAsync();

                // The close callback also awaits, so the epoch is checked once more before the
                // latch is set.
                if (!IsCurrent(epoch)) { gate.TrySetResult(false); return; }
                // Latched before the gate completes, so an awaiter that calls Run again gets true
                // and not a new prompt.
                _closed = true;

                gate.TrySetResult(true);
            }
            catch (Exception ex)
            {
                // Clears the pending gate only if it is still ours and current, so the next close
                // can retry after the failure.
                if (IsCurrent(epoch) && !_closed && ReferenceEquals(_pending, gate.Task))
                    _pending = null;
                gate.TrySetException(ex);
            }
        }

        private bool IsCurrent(int epoch) => epoch == Epoch;
    }
}
