using System;
using System.Threading.Tasks;

namespace Dorririo.ViewModels.Abstractions
{
    /// <summary>
    /// Minimal busy-state abstraction for ViewModels. Exposes a synchronous flag and an event
    /// that fires when the busy flag changes.
    /// </summary>
    public interface IBusyService
    {
        /// <summary>True while any enter/exit scopes are active.</summary>
        bool IsBusy { get; }

        /// <summary>Enter a busy scope; disposing the returned scope exits the busy state.</summary>
        IBusyScope Enter();

        /// <summary>Awaits an action while the service is marked busy.</summary>
        Task While(Func<Task> action);

        /// <summary>Raised whenever the IsBusy flag toggles.</summary>
        event Action OnChange;
    }

    /// <summary>
    /// Small disposable token returned by <see cref="IBusyService.Enter"/>.
    /// </summary>
    public interface IBusyScope : IDisposable
    {
        /// <summary>
        /// Implementations decide whether this reports the scope's own state or the service-wide
        /// flag.
        /// </summary>
        bool IsBusy { get; }
    }
}
