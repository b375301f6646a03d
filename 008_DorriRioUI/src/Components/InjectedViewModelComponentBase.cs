using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dorririo.UI.Components;

public abstract class InjectedViewModelComponentBase<TVm> : ViewModelComponentBase<TVm>
    where TVm : class
{
    [Microsoft.AspNetCore.Components.Inject]
    public IServiceProvider Services { get; set; }

    /// <summary>
    /// Resolves the view model from the service provider when none was
    /// supplied as a parameter.
    /// </summary>
    protected override void OnInitialized()
    {
        // A VM passed as a parameter takes priority; an unregistered TVm makes GetRequiredService
        // throw at initialization.
        VM ??= Services.GetRequiredService<TVm>();
        // Runs after the fallback resolution so the base Bind sees the resolved VM.
        base.OnInitialized();
    }
}
