/*
 * Code-behind for an authorized snippet-editing page; it loads snippets on start, and selection,
 * creation and saving all act on the injected view model's state.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/bids/snippets")]
public partial class ScopeSnippetsPage : InjectedViewModelComponentBase<ScopeSnippetViewModel>
{
    /// <summary>
    /// Blazor can render once before this await finishes, so markup must cope with snippets not yet
    /// loaded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
    }

    private void Select(scopeSnippet snippet)
    {
        VM.SelectedSnippet = snippet;
    }

    private void NewSnippet()
    {
        VM.NewSnippet();
    }

    /// <summary>
    /// Returning the task lets the event handler await the save before re-rendering.
    /// </summary>
    private Task Save()
    {
        return VM.SaveAsync();
    }
}
