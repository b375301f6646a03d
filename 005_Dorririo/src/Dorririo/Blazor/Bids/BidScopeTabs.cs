/*
 * Shows one scope item's text in three tabs, Bid, Pre-bid and Post-bid, each with its own markdown
 * editor. ForExclusions switches every tab from the scope fields to the exclusion fields. Each
 * edit runs through Set, which stores the text on the item and then has the view model recalculate
 * scopes for it. Editors are read-only unless the view model may save, and nothing renders until
 * an item is given.
 */
using System;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Dorririo.UI.Components.BidComponents;
using DorriRio.Bids;
using Calteto.Repository;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// The bid page's scope (or, with ForExclusions, exclusions) of the current item in its Bid,
/// Pre-bid and Post-bid tabs, as the classic editor's BidScopeTabs shows them; an edit
/// recombines the scopes above it.
/// </summary>
public class BidScopeTabs : ComponentBase
{
    [CascadingParameter]
    public required BidsViewModel VM { get; set; }

    [Parameter] public IJobScope? Item { get; set; }

    [Parameter] public bool ForExclusions { get; set; }

    private void Set(Action set)
    {
        set();
        // Runs after the store so the recalculation reads the new text; an item that is not an
        // ICalculation is passed as null.
        VM.FastRecalculateScopes(Item as ICalculation);
    }

    private void Editor(RenderTreeBuilder builder, string header, string? markup, Action<string?> set)
    {
        builder.OpenComponent<ScopeMarkdownEditor>(0);
        builder.AddComponentParameter(1, "Header", header);
        builder.AddComponentParameter(2, "Markup", markup ?? string.Empty);
        // Wraps the field's setter so every editor change goes through Set and its recalculation.
        builder.AddComponentParameter(3, "MarkupChanged", EventCallback.Factory.Create<string?>(this, v => Set(() => set(v))));
        builder.AddComponentParameter(4, "IsReadOnly", !VM.MaySave);
        builder.AddComponentParameter(5, "ForExclusions", ForExclusions);
        // Builds a key per mode, tab and item, for example "scope-Pre Scope-42" for Id "42", or
        // "none" when the item has no IHaveId. Switching item or mode therefore gives the editor a
        // different key.
        builder.AddComponentParameter(6, "EditorKey", (ForExclusions ? "exclusions-" : "scope-") + header + "-" + ((Item as IHaveId)?.Id ?? "none"));
        builder.CloseComponent();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Item is not { } scope)
            return;
        var name = ForExclusions ? "Exclusions" : "Scope";
        builder.OpenComponent<MudTabs>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(0);
            tabs.AddComponentParameter(1, "Text", "Bid");
            // Text cleared to null in the editor is stored as an empty string, never null; the
            // other two tabs do the same.
            tabs.AddComponentParameter(2, "ChildContent", (RenderFragment)(b => Editor(b, name,
                ForExclusions ? scope.Exclusions : scope.Scope,
                v => { if (ForExclusions) scope.Exclusions = v ?? string.Empty; else scope.Scope = v ?? string.Empty; })));
            tabs.CloseComponent();
            tabs.OpenComponent<MudTabPanel>(3);
            tabs.AddComponentParameter(4, "Text", "Pre-bid");
            tabs.AddComponentParameter(5, "ChildContent", (RenderFragment)(b => Editor(b, "Pre " + name,
                ForExclusions ? scope.PreExclusions : scope.PreScope,
                v => { if (ForExclusions) scope.PreExclusions = v ?? string.Empty; else scope.PreScope = v ?? string.Empty; })));
            tabs.CloseComponent();
            tabs.OpenComponent<MudTabPanel>(6);
            tabs.AddComponentParameter(7, "Text", "Post-bid");
            tabs.AddComponentParameter(8, "ChildContent", (RenderFragment)(b => Editor(b, "Post " + name,
                ForExclusions ? scope.PostExclusions : scope.PostScope,
                v => { if (ForExclusions) scope.PostExclusions = v ?? string.Empty; else scope.PostScope = v ?? string.Empty; })));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
