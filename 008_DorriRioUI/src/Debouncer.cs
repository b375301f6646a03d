using System;
using System.Threading;
using System.Threading.Tasks;
using Calteto.Services;

namespace Dorririo.UI;

/// <summary>
/// Runs only the last action handed to Run within the delay window; each call cancels the pending
/// wait and starts a new one.
/// </summary>
public sealed class Debouncer : IDisposable
{
    private readonly TimeSpan _delay;
    private readonly object _gate = new();
    private CancellationTokenSource? _cts;
    private int _disposed;

    public Debouncer(TimeSpan delay)
    {
        // A zero delay is accepted and still defers the action to a later continuation.
        if (delay < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(delay));
        _delay = delay;
    }

    /// <summary>
    /// Schedule <paramref name="action"/> after the delay, cancelling any pending one.
    /// Safe to call from any number of handlers; only the last one fires.
    /// </summary>
    public void Run(Func<Task> action)
    {
        if (action is null)
            throw new ArgumentNullException(nameof(action));
        // Checked outside the lock so calls after Dispose skip locking, then checked again inside
        // because Dispose may win the race in between.
        if (Volatile.Read(ref _disposed) == 1)
            return;

        CancellationToken token;
        lock (_gate)
        {
            if (Volatile.Read(ref _disposed) == 1)
                return;
            // Cancelling the old source wakes its pending Task.Delay, which then ends in the
            // filtered catch instead of running.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            token = _cts.Token;
        }

        // Discarded on purpose; WaitAndRunAsync catches everything itself, so nothing needs to
        // observe this task.
        _ = WaitAndRunAsync(action, token);
    }

    private async Task WaitAndRunAsync(Func<Task> action, CancellationToken token)
    {
        try
        {
            await Task.Delay(_delay, token).ConfigureAwait(false);
            // The delay can finish just as a newer call or Dispose cancels; this check keeps a
            // superseded action from running.
            if (token.IsCancellationRequested
                || Volatile.Read(ref _disposed) == 1)
                return;

            await action().ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Superseded by a newer call; expected.
        }
        catch (Exception ex)
        {
            // Nobody awaits this task: log and report rather than leave
            // the exception unobserved.
            Console.WriteLine($"Debounced action failed: {ex}");
            ErrorServiceFactory.Current?.SendAsync(ex);
        }
    }

    public void Dispose()
    {
        // Set before taking the lock so a waiter that already passed its delay sees the flag and
        // skips the action.
        Volatile.Write(ref _disposed, 1);
        lock (_gate)
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
    }
}
