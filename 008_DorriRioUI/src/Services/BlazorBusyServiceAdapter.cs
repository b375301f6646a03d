/*
 * Adapts the Blazor busy service to the view-model busy port by forwarding the flag, change event
 * and While calls; Enter returns a disposable scope that marks busy when created and idle when
 * disposed.
 */
using Calteto.Blazor;
using Dorririo.ViewModels.Abstractions;
namespace Dorririo.UI.Services;

public sealed  class BlazorBusyServiceAdapter : IBusyService
{
    private readonly BusyService _busy;     // Blazor-specific



    public BlazorBusyServiceAdapter(BusyService busy)
    {
        this._busy = busy;
    }

    public bool IsBusy => this._busy.IsBusy;

    public event Action? OnChange
    {
        add => this._busy.OnChange += value;
        remove => this._busy.OnChange -= value;
    }


    public IBusyScope Enter() => new Scope(this._busy);

    public Task While(Func<Task> action) => this._busy.While(action);

    private sealed class Scope : IBusyScope
    {
        private readonly BusyService _busy;

        public Scope(BusyService busy)
        {
            this._busy = busy;
            // Busy is set in the constructor, so the state changes as soon as Enter returns.
            this._busy.SetBusy();
        }

        public bool IsBusy => this._busy.IsBusy;
        public void Dispose()
        {
            this._busy.SetIdle();
        }
    }
}
