/*
 * Code-behind for a labor tab that re-renders whenever the shared job view model reports a change
 * and defines five column totals: three hour sums shown with two decimals and two money sums shown
 * as currency. It subscribes to the model's change event in OnInitialized and unsubscribes in
 * Dispose.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Components.JobComponents;

public partial class JobLaborTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Each definition sums its column and writes the result into "Total {value}", so hours of 12.5
    /// and 3.25 show as "Total 15.75".
    /// </summary>
    private readonly AggregateDefinition<JobLabor> _sumHours =
        new() { NumberFormat = "N2", Type = AggregateType.Sum, DisplayFormat = "Total {value}" };
    private readonly AggregateDefinition<JobLabor> _sumOtHours =
        new() { NumberFormat = "N2", Type = AggregateType.Sum, DisplayFormat = "Total {value}" };
    private readonly AggregateDefinition<JobLabor> _sumDtHours =
        new() { NumberFormat = "N2", Type = AggregateType.Sum, DisplayFormat = "Total {value}" };
    /// <summary>
    /// "C" formats the sum as currency in the current culture, unlike the "N2" hour totals above.
    /// </summary>
    private readonly AggregateDefinition<JobLabor> _sumTravel =
        new() { NumberFormat = "C", Type = AggregateType.Sum, DisplayFormat = "Total {value}" };
    private readonly AggregateDefinition<JobLabor> _sumSubs =
        new() { NumberFormat = "C", Type = AggregateType.Sum, DisplayFormat = "Total {value}" };

    [CascadingParameter]
    public required JobInfoViewModel VM { get; set; }

    protected override void OnInitialized()
    {
        VM.OnChange += OnVMChanged;
    }

    private void OnVMChanged()
    {
        // InvokeAsync puts the re-render on the renderer's context, since the event may fire
        // outside it.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Detaching the handler stops the view model from keeping this disposed component alive.
        VM.OnChange -= OnVMChanged;
    }
}
