/*
 * Loads the scope-manager view model when the component initializes, then forwards Save to its
 * save.
 */
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

public partial class MyScopesPage : InjectedViewModelComponentBase<MyScopeManagerViewModel>
{
    /// <summary>
    /// The fully qualified Task is the same type as the imported Task.
    /// </summary>
    protected override async System.Threading.Tasks.Task OnInitializedAsync() { await VM.LoadAsync(); }
    private Task Save() => VM.SaveAsync();
    /// <summary>
    /// Refresh repeats the startup load.
    /// </summary>
    private Task Refresh() => VM.LoadAsync();
}
