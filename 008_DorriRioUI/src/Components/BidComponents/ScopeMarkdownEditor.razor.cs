/*
 * Wraps a Radzen markdown editor with an optional MudBlazor side bar for editing scope markup. The
 * Markup parameter is fed into the editor, and edits come back through OnValueChanged. That method
 * forwards them to MarkupChanged, or, when read-only, bumps _resetCount so the editor's key
 * changes and Blazor rebuilds it from the unchanged Markup. The snippet menu and the search button
 * both act through the editor reference captured during rendering. Toolbar visibility is read from
 * ShowToolbar once, then toggled locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Radzen;
using Radzen.Blazor;

namespace Dorririo.UI.Components.BidComponents;

/// <summary>
/// Authoring front end for a bid's combined Scope markup: an optional left bar
/// (toolbar toggle, auto scope toggle, snippet menu, search) beside a
/// <see cref="RadzenMarkdownEditor"/>.
/// </summary>
public class ScopeMarkdownEditor : ComponentBase
{
    /// <summary>
    /// Full SVG documents used as icons for the MudBlazor buttons; the snippet and search icons
    /// below hold only inner elements with no outer svg element.
    /// </summary>
    private const string ToolbarIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" transform=\"rotate(40 16 16)\" d=\"M16.833997,0L14.443011,4.8720093 14.504962,12.14502 16.928966,12.127991 19.396001,16.953979 12.118983,17.018005 12.141993,19.437988 9.8739941,32 7.2920315,19.47998 7.2759797,17.054016 0,17.114014 2.3820119,12.247986 4.8080303,12.224976 4.7480328,4.9520264 2.2820363,0.11999512z\" /></svg>";

    private const string AutoScopeIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.675 -1.675 35.126 35.126\"><path fill=\"currentColor\" d=\"M12.695755,12.171105L13.094742,12.571103 18.182754,17.659141 6.7097931,29.331236C5.2127838,30.828256 2.7187652,30.828256 1.122757,29.331236 -0.37425235,27.83522 -0.37425235,25.341211 1.122757,23.744199z M13.393753,6.002665E-11C16.386795,-4.48631E-08 18.082779,1.2970077 18.780777,1.6960131 19.578751,2.1950102 20.377762,2.3940167 21.175796,1.9950113L22.472794,3.2920193 22.87178,3.6910243 26.861771,7.6820547 27.161758,7.9810684C26.562759,8.979078 26.662796,10.276086 27.560745,11.174088 28.158768,11.7721 29.056778,12.07209 29.854752,11.872092 30.453751,11.573093 31.05275,11.6731 31.550796,12.171105 32.149796,12.770109 32.149796,13.668112 31.550796,14.267115L27.260757,18.557144C26.662796,19.155157 25.764786,19.155157 25.165787,18.557144 24.66774,18.058147 24.567764,17.459142 24.866775,16.86014 25.066788,16.062128 24.866775,15.164126 24.168777,14.466122 23.270767,13.568104 21.97377,13.468113 21.07576,14.067117L18.481766,16.661133 13.79274,11.972098 16.386795,9.378083 14.890762,7.8820684C14.890762,7.8820684,16.985794,2.5940153,7.5077667,3.7910316L6.7097931,3.2920193C6.7097931,3.2920191 8.8047638,0.49899698 12.395767,0.099999094 12.695755,-4.48631E-08 13.094742,-4.48631E-08 13.393753,6.002665E-11z\" /></svg>";

    private const string SnippetIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M17,19.22H5V7h7V5H5C3.9,5,3,5.9,3,7v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2v-7h-2V19.22z\"/><path d=\"M19,2h-2v3h-3c0.01,0.01,0,2,0,2h3v2.99c0.01,0.01,2,0,2,0V7h3V5h-3V2z\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"9\"/><polygon points=\"7,12 7,14 15,14 15,12 12,12\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"15\"/></g></g>";

    private const string SearchIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    /// <summary>
    /// Stays null until the first render's reference capture runs, so the methods that use it check
    /// for null first.
    /// </summary>
    private RadzenMarkdownEditor _editor = null!;
    /// <summary>
    /// Local toolbar state that the side-bar button flips; it is passed to the editor's ShowToolbar
    /// on every render.
    /// </summary>
    private bool _showToolbar = true;
    /// <summary>
    /// Set after the first OnParametersSet so that later parent re-renders cannot overwrite the
    /// user's toggle with ShowToolbar.
    /// </summary>
    private bool _toolbarSet;
    /// <summary>
    /// Appended to EditorKey to form the editor's key; only a rejected read-only edit increments
    /// it.
    /// </summary>
    private int _resetCount;

    [Parameter] public string Header { get; set; } = string.Empty;
    [Parameter] public string? Markup { get; set; }
    [Parameter] public EventCallback<string?> MarkupChanged { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    [Parameter] public bool ShowToolbar { get; set; } = true;
    [Parameter] public bool ShowLeftBar { get; set; } = true;
    [Parameter] public bool AutoCombine { get; set; }
    [Parameter] public EventCallback<bool> AutoCombineChanged { get; set; }
    [Parameter] public bool ShowSearch { get; set; }
    [Parameter] public bool ForExclusions { get; set; }
    [Parameter] public string EditorKey { get; set; } = "scope";
    [Parameter] public string? Style { get; set; } =
        "min-height: 280px; height: 400px; width: 100%;";
    /// <summary>
    /// Each snippet's Scope is the inserted markdown and its Name is the menu label.
    /// </summary>
    [Parameter] public IEnumerable<scopeSnippet>? Snippets { get; set; }
    [Parameter] public EventCallback<ScopeMarkdownSearch> SearchRequested { get; set; }

    /// <summary>
    /// Copies ShowToolbar only on the first parameter pass; after that the parameter is ignored.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_toolbarSet) return;
        _showToolbar = ShowToolbar;
        _toolbarSet = true;
    }

    private void ToggleToolbar() => _showToolbar = !_showToolbar;

    /// <summary>
    /// Receives every edit the editor reports.
    /// </summary>
    private Task OnValueChanged(string? value)
    {
        // Read-only edits are not stored. With EditorKey "scope", the key goes from "scope-0" to
        // "scope-1", and the new editor instance shows the unchanged Markup, discarding what was
        // typed.
        if (IsReadOnly)
        {
            _resetCount++;
            return Task.CompletedTask;
        }

        // Stored locally as well, so the next render passes the edited value even if the parent
        // does not re-render with it.
        Markup = value;
        return MarkupChanged.InvokeAsync(value);
    }

    private async Task InsertSnippet(string? markdown)
    {
        // Skips the insert when read-only, when the snippet is null or empty, or when no editor
        // has been captured yet.
        if (IsReadOnly || string.IsNullOrEmpty(markdown) || _editor is null) return;
        await _editor.ExecuteCommandAsync("insertText", markdown);
    }

    private async Task Search()
    {
        // Runs only in Source mode, since the selection offsets are taken against the Markup text;
        // the button's tooltip asks the user to switch to Source.
        if (_editor is null || _editor.CurrentMode != MarkdownEditorMode.Source) return;
        var (start, length) = _editor.Selection;
        // The event is raised only when TryGetSearch accepts the selection, and it carries
        // ForExclusions along with the found text and markdown.
        if (BidScopeMarkdown.TryGetSearch(Markup, start, length, out var text, out var md))
            await SearchRequested.InvokeAsync(new ScopeMarkdownSearch(text, md, ForExclusions));
    }

    /// <summary>
    /// Sequence numbers are fixed literals; the left bar and its optional buttons are wrapped in
    /// conditionals.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "scope-markdown-editor");
        builder.AddAttribute(2, "title", Header);

        // With ShowLeftBar false, only the editor body is rendered.
        if (ShowLeftBar)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "scope-markdown-editor-bar");

            builder.OpenComponent<MudIconButton>(7);
            builder.AddComponentParameter(8, "Icon", ToolbarIcon);
            builder.AddComponentParameter(9, "Size", Size.Small);
            // Highlights the toolbar button while the toolbar is shown.
            builder.AddComponentParameter(10, "Color", _showToolbar ? Color.Primary : Color.Default);
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleToolbar));
            builder.AddComponentParameter(12, "Title", "Toolbar");
            builder.CloseComponent();

            // The auto scope toggle appears only when the parent handles AutoCombineChanged. Its
            // state comes from AutoCombine and changes go straight back to the parent, so this
            // component keeps no copy.
            if (AutoCombineChanged.HasDelegate)
            {
                builder.OpenComponent<MudToggleIconButton>(13);
                builder.AddComponentParameter(14, "Toggled", AutoCombine);
                builder.AddComponentParameter(15, "ToggledChanged", EventCallback.Factory.Create<bool>(this, AutoCombineChanged));
                builder.AddComponentParameter(16, "Icon", AutoScopeIcon);
                builder.AddComponentParameter(17, "ToggledIcon", AutoScopeIcon);
                // The cast to Color? matches a nullable parameter type; a plain Color value would
                // not match it.
                builder.AddComponentParameter(18, "ToggledColor", (Color?)Color.Primary);
                builder.AddComponentParameter(19, "Size", Size.Small);
                builder.AddComponentParameter(20, "Title", "Auto Scope");
                builder.CloseComponent();
            }

            builder.OpenComponent<MudMenu>(21);
            builder.AddComponentParameter(22, "Icon", SnippetIcon);
            builder.AddComponentParameter(23, "Size", Size.Small);
            builder.AddComponentParameter(24, "Dense", true);
            builder.AddComponentParameter(25, "Title", "Insert Scope Snippet");
            // Disabling the whole menu while read-only backs up the per-item Disabled flag and the
            // check in InsertSnippet.
            builder.AddComponentParameter(26, "Disabled", IsReadOnly);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(menu =>
            {
                // A null or empty snippet list shows one disabled "No snippets" item instead of an
                // empty menu.
                if (Snippets == null || !Snippets.Any())
                {
                    menu.OpenComponent<MudMenuItem>(28);
                    menu.AddComponentParameter(29, "Disabled", true);
                    menu.AddAttribute(30, "ChildContent", (RenderFragment)(item => item.AddContent(31, "No snippets")));
                    menu.CloseComponent();
                    return;
                }

                foreach (var snippet in Snippets)
                {
                    // Copied into a local for each iteration so that every item's click handler
                    // inserts its own snippet.
                    var markdown = snippet.Scope;
                    menu.OpenComponent<MudMenuItem>(32);
                    menu.AddComponentParameter(33, "Disabled", IsReadOnly);
                    menu.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertSnippet(markdown)));
                    menu.AddAttribute(35, "ChildContent", (RenderFragment)(item => item.AddContent(36, snippet.Name)));
                    menu.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // Needs both the ShowSearch flag and a parent handler; if either is missing, no search
            // button is shown.
            if (ShowSearch && SearchRequested.HasDelegate)
            {
                builder.OpenComponent<MudIconButton>(37);
                builder.AddComponentParameter(38, "Icon", SearchIcon);
                builder.AddComponentParameter(39, "Size", Size.Small);
                builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Search));
                builder.AddComponentParameter(41, "Title", "Find selected text in the combined scope. Switch the editor to Source so the selection is markdown.");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "scope-markdown-editor-body");

        builder.OpenComponent<RadzenMarkdownEditor>(45);
        builder.AddComponentParameter(46, "Value", Markup);
        // Edits arrive through OnValueChanged, not directly in Markup.
        builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, OnValueChanged));
        builder.AddComponentParameter(48, "ShowToolbar", _showToolbar);
        builder.AddComponentParameter(49, "Style", Style);
        // Changing this key makes Blazor throw away the old editor instance and create a fresh
        // one.
        builder.SetKey($"{EditorKey}-{_resetCount}");
        // Captures the live editor on each render, which InsertSnippet and Search need in order to
        // run commands and read the selection.
        builder.AddComponentReferenceCapture(50, value => _editor = (RadzenMarkdownEditor)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
