using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Calteto.Repository;


namespace DorriRio.Shell
{
    /// <summary>
    /// Runs work on the WPF UI thread. With no current application dispatcher, callbacks run inline
    /// on the caller's thread.
    /// </summary>
    public class LocalDispatcher : IDispatcher
    {
        // Invoke the callback on the UI thread synchronously and don't return until it is done
        public void Invoke(Action callback)
        {
            // A null callback does nothing rather than throwing.
            if (callback == null)
                return;

            Dispatcher? dispatcher = Application.Current?.Dispatcher;

            // No application/dispatcher (e.g. tests or during shutdown): nothing to marshal to.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                callback();
            }
            else
            {
                // Once shutdown has begun, the call is dropped rather than queued.
                if (dispatcher.HasShutdownStarted)
                    return;

                // Can't use async on Dispatch because caller expects known state
                try
                {
                    dispatcher.Invoke(callback);
                }
                 // might be shutting down the application on a different thread
                catch (TaskCanceledException) when (dispatcher.HasShutdownStarted)
                { }
            }
        }

        public Task InvokeAsync(Func<Task> callback)
        {
            if (callback == null)
                return Task.CompletedTask;

            Dispatcher? dispatcher = Application.Current?.Dispatcher;

            // The async continuation relies on a synchronization context that
            // marshals back to the UI.  When there is no application/dispatcher
            // (e.g. tests or during shutdown), just run the callback inline.
            if (dispatcher == null || dispatcher.CheckAccess())
                return callback();

            // Dispatcher.InvokeAsync yields a Task<Task>. Unwrap makes the returned task finish
            // when the callback's own task finishes, not when it starts.
            return dispatcher.InvokeAsync(callback).Task.Unwrap();
        }
    }
}
