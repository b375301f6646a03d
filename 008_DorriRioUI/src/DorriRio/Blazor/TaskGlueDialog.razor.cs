/*
 * Hosts a MudBlazor dialog that edits which items a task is glued to, holding every add and remove
 * in a TaskLinkDraft until Done applies the draft to the task. A search panel resolved from the
 * task's locator supplies the hits. Change events from the panel and from its settings re-render
 * the dialog and reset the keyboard highlight. Keys in the search box run searches, move the
 * highlight, stage hits and clear the box, and a handler on the whole body turns Escape into
 * Cancel. Cancel and opening a link both check the draft first, and backdrop clicking is reset
 * from the draft after each staged change. The render tree is built by hand in the Render methods.
 */
using Cards.Documents;
using Cards.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Tasks;
using System.ComponentModel;
using Calteto.Blazor;
using Calteto.Repository;
using IDialogService = MudBlazor.IDialogService;

namespace DorriRio.Blazor;

/// <summary>
/// Per-task linked items editor. The task's links are staged in
/// <see cref="TaskLinkDraft"/> until you click Done. One search box is
/// the primary add path: type a number, press Enter, then click Add
/// (or use ↑↓ + Enter). The type chips below it are the optional
/// second line. Escape clears an active search first. Cancel asks
/// before discarding staged Add or Remove changes, then rolls the
/// draft back.
/// </summary>
public class TaskGlueDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// SVG markup passed as the Icon parameter of the per-row Open button.
    /// </summary>
    private const string OpenIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";

    /// <summary>
    /// SVG markup for the per-row Folder button, shown only when Actions reports the link can open
    /// a folder.
    /// </summary>
    private const string FolderIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M9.17 6l2 2H20v10H4V6h5.17M10 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2h-8l-2-2z\"/>";

    /// <summary>
    /// Starts from the task editor's options and turns off backdrop click, Escape closing and the
    /// close button, so Cancel is the only way to discard. SyncBackdrop later rebuilds these
    /// options with BackdropClick set from the draft.
    /// </summary>
    public static DialogOptions Options() =>
        TaskEditorDialog.Options() with { MaxWidth = MaxWidth.Large, BackdropClick = false, CloseOnEscapeKey = false, CloseButton = false };

    /// <summary>
    /// The task whose links are edited; its Locator resolves the panel, the actions and the
    /// repository used here.
    /// </summary>
    [Parameter, EditorRequired]
    public required ITaskRow Item { get; set; }

    /// <summary>Optional parent document, passed to the search panel.</summary>
    [Parameter]
    public IDocument? ParentDocument { get; set; }

    /// <summary>
    /// Null when the component is rendered outside a MudDialog; Cancel, Done and SyncBackdrop then
    /// skip the dialog calls.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    [Inject]
    private IDialogService Dialogs { get; set; } = default!;

    /// <summary>
    /// Null when the locator has no search factory; the whole Add section is then not rendered and
    /// the search handlers return early.
    /// </summary>
    private ITaskGlueSearch? Panel;
    private ITaskDocumentActions? Actions;
    /// <summary>
    /// Live text of the search box, updated on every input event; it does not search by itself.
    /// </summary>
    private string _query = string.Empty;
    /// <summary>
    /// Trimmed text of the last submitted search. Enter compares the box against it to decide
    /// between searching again and staging the highlighted hit.
    /// </summary>
    private string _searched = string.Empty;
    /// <summary>
    /// Index into Hits of the highlighted result, or -1 for none. Keyboard arrows and mouse hover
    /// both write it.
    /// </summary>
    private int _hi = -1;
    /// <summary>
    /// Set while the discard prompt is open, so a second Escape or Cancel click does not open
    /// another prompt.
    /// </summary>
    private bool _confirming;
    /// <summary>
    /// Captured from the search input at render time; used to put focus back there after each
    /// staging action.
    /// </summary>
    private ElementReference _input;

    /// <summary>
    /// Holds every staged add and remove. The task's own glue list is not touched until Apply runs
    /// in Done or in OpenLink.
    /// </summary>
    private readonly TaskLinkDraft _draft = new();

    /// <summary>
    /// The panel currently subscribed to, kept so Hook can detect a repeat and Dispose can
    /// unsubscribe.
    /// </summary>
    private INotifyPropertyChanged? _panelHook;
    private INotifyPropertyChanged? _settingsHook;

    /// <summary>
    /// Used for every glue name lookup and by the target loader.
    /// </summary>
    private ILocator Locator => Item.Locator;

    /// <summary>
    /// A null glue list on the task is read as no links.
    /// </summary>
    private IEnumerable<Glue> Links => Item.Glue ?? [];

    /// <summary>
    /// One row in the glued-to list, before or after an edit.
    /// </summary>
    private enum LinkState
    {
        /// <summary>Existing link; not changed in this editor.</summary>
        Kept,

        /// <summary>Existing link staged to remove.</summary>
        Removed,

        /// <summary>Added in this editor before Done.</summary>
        Added
    }

    /// <summary>
    /// For an existing link Glue is set and Hit is null; for a pending add Hit is set and Glue is
    /// null. StageRemove and Undo branch on which one is present.
    /// </summary>
    private sealed record LinkRow(string Number, string Name, LinkState State, Glue? Glue, SearchWrapper? Hit);

    /// <summary>
    /// Search hits grouped by kind.
    /// </summary>
    private IReadOnlyList<TaskGlueSearch.ResultGroup> Groups =>
        TaskGlueSearch.Group(Panel?.SearchItems?.OfType<SearchWrapper>());

    /// <summary>
    /// Flattens the groups in group-then-row order. That is the order RenderResults numbers rows
    /// in, so _hi indexes the same hit on screen and on the keyboard.
    /// </summary>
    private IReadOnlyList<SearchWrapper> Hits => [.. Groups.SelectMany(x => x.Rows)];

    /// <summary>
    /// Current links (minus pending removes) plus pending adds.
    /// </summary>
    private List<LinkRow> Rows
    {
        get
        {
            // Staged removals stay in the list, marked Removed, so they can be undone from their
            // row.
            var rows = Links.Select(g =>
            {
                var number = g.GlueNumber(Locator);
                var name = g.GlueLinkName(Locator);
                return new LinkRow(number, name, _draft.IsPendingRemove(g) ? LinkState.Removed : LinkState.Kept, g, null);
            }).ToList();

            // Pending adds come after all existing links and use the hit description as the name,
            // or an empty name when it is null.
            rows.AddRange(_draft.PendingAdds.Select(h =>
                new LinkRow(h.Number, h.Description ?? string.Empty, LinkState.Added, null, h)));

            return rows;
        }
    }

    /// <summary>
    /// What will change when Done is clicked (draft only).
    /// </summary>
    private string ChangeText
    {
        get
        {
            // Example: two staged adds and one staged remove give "2 to add · 1 to remove when you
            // click Done". With nothing staged the text is empty.
            var parts = new List<string>();
            if (_draft.PendingAdds.Count > 0)
            {
                parts.Add($"{_draft.PendingAdds.Count} to add");
            }

            if (_draft.PendingRemoves.Count > 0)
            {
                parts.Add($"{_draft.PendingRemoves.Count} to remove");
            }

            return parts.Count == 0 ? string.Empty : string.Join(" · ", parts) + " when you click Done";
        }
    }

    private string OnTypesText
    {
        get
        {
            // Without settings there are no chips, so the no-match message falls back to a generic
            // phrase.
            if (Panel?.Settings == null)
            {
                return "the selected types";
            }

            // Lists the labels of the enabled chips for the no-match message, for example "Jobs,
            // Bids".
            var on = Types(Panel).Where(x => x.On).Select(x => x.Label).ToList();
            return on.Count == 0 ? "no types (none selected)" : string.Join(", ", on);
        }
    }

    /// <summary>
    /// An empty header becomes "Other", "Jobs" stays as it is, and "Bid" becomes "Bids".
    /// </summary>
    private static string Plural(string header) => header.Length == 0 ? "Other" : header.EndsWith('s') ? header : header + "s";

    private static string RowClass(LinkRow r) => r.State switch
    {
        LinkState.Removed => "tasks-gl-link tasks-gl-removed",
        LinkState.Added => "tasks-gl-link tasks-gl-added",
        _ => "tasks-gl-link",
    };

    /// <summary>
    /// Search types as chips that write <see cref="ITaskSearchFlags"/>
    /// the panel already uses.
    /// </summary>
    private static IEnumerable<TypeToggle> Types(ITaskGlueSearch p)
    {
        // Each chip reads its current flag and captures a setter on the same settings object. A
        // type appears only when the panel reports it can search that type.
        var s = p.Settings;
        if (s == null) yield break;
        if (p.CanSearchJobs) yield return new("Jobs", s.SearchJobs, v => s.SearchJobs = v);
        if (p.CanSearchBids) yield return new("Bids", s.SearchBids, v => s.SearchBids = v);
        if (p.CanSearchScopes) yield return new("Scopes", s.SearchScopes, v => s.SearchScopes = v);
        if (p.CanSearchPOs) yield return new("Purchase Orders", s.SearchPOs, v => s.SearchPOs = v);
        if (p.CanSearchShippers) yield return new("Shippers", s.SearchShippers, v => s.SearchShippers = v);
        if (p.CanSearchWOs) yield return new("Work Orders", s.SearchWOs, v => s.SearchWOs = v);
        if (p.CanSearchSubmittals) yield return new("Submittals", s.SearchSubmittals, v => s.SearchSubmittals = v);
    }

    /// <summary>One search type filter, bridged to panel settings.</summary>
    private sealed record TypeToggle(string Label, bool On, Action<bool> Set);

    /// <summary>Same target (by reference, or the same target id).</summary>
    private static bool SameTarget(SearchWrapper a, SearchWrapper b) =>
        ReferenceEquals(a, b) || (!string.IsNullOrEmpty(a.Id) && a.Id == b.Id);

    /// <summary>True when this hit is already glued (list or pending add).</summary>
    private bool IsGlued(SearchWrapper h) =>
        _draft.PendingAdds.Any(a => SameTarget(a, h)) ||
        (!string.IsNullOrEmpty(h.Id) && Links.Any(g => g.LinkToId == h.Id && !_draft.IsPendingRemove(g)));

    protected override async Task OnInitializedAsync()
    {
        // Hooks are attached before OpenFor, so property changes raised while the panel opens
        // reach OnChanged.
        Panel = Item.Locator.Resolve<ITaskGlueSearchFactory>()?.Create();
        Actions = Item.Locator.Resolve<ITaskDocumentActions>();
        if (Panel != null)
        {
            Hook(Panel);
            if (Panel.Settings is INotifyPropertyChanged settings)
            {
                HookSettings(settings);
            }

            // Seeds both the box and the last-searched text from the panel. When that seeded
            // search already has hits, the first Enter stages the highlighted hit instead of
            // searching again.
            Panel.OpenFor(Item.Glue, ParentDocument);
            _query = Panel.SearchText ?? string.Empty;
            _searched = _query;
        }

        await ResolveShownGlueAsync();
    }

    /// <summary>
    /// Link rows still show target ids until target caches are
    /// loaded. Resolve only what this dialog lists, then re-read titles.
    /// </summary>
    private async Task ResolveShownGlueAsync()
    {
        try
        {
            // Only the targets of this task's links are requested. Any failure except
            // OutOfMemoryException is written to the console and swallowed, and the names are
            // still published below.
            await GlueTargetLoader.LoadMissing(Locator, Locator.Repository(null), Links.Select(glue => glue.LinkToId));
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Console.WriteLine("Task glue resolve failed: " + ex.Message);
        }

        // Runs even after a failed load, so links whose targets did load still get their names.
        foreach (var glue in Links)
        {
            glue.PublishLoadedName(Locator);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is set only once, and only when the search input exists, since the input is
        // rendered only with a panel.
        if (!firstRender || Panel == null)
        {
            return;
        }

        // Yields once so the focus call runs after the current render step has finished.
        await Task.Yield();
        await ElementFocus.TryAsync(() => _input.FocusAsync().AsTask());
    }

    /// <summary>One panel subscription (replaces if Panel is swapped).</summary>
    private void Hook(INotifyPropertyChanged panel)
    {
        // A repeat of the same object does nothing; otherwise the old subscription is dropped
        // first, so OnChanged is attached at most once per source.
        if (ReferenceEquals(_panelHook, panel))
        {
            return;
        }

        if (_panelHook != null)
        {
            _panelHook.PropertyChanged -= OnChanged;
        }

        _panelHook = panel;
        panel.PropertyChanged += OnChanged;
    }

    /// <summary>
    /// Same single-subscription rule as Hook, for the settings object that the chips write to.
    /// </summary>
    private void HookSettings(INotifyPropertyChanged settings)
    {
        if (ReferenceEquals(_settingsHook, settings))
        {
            return;
        }

        if (_settingsHook != null)
        {
            _settingsHook.PropertyChanged -= OnChanged;
        }

        _settingsHook = settings;
        settings.PropertyChanged += OnChanged;
    }

    private void OnChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A new result list, or a change with no property name, moves the highlight to the first
        // hit, or to -1 when there are none. Other property changes only re-render.
        if (e.PropertyName is nameof(ITaskGlueSearch.SearchItems) or null)
        {
            _hi = Hits.Count > 0 ? 0 : -1;
        }

        // Goes through InvokeAsync because the panel or settings may raise the event outside the
        // component's dispatcher.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>Typing does not search; only Enter, Find, or chips do.</summary>
    private void OnInput(ChangeEventArgs e) => _query = e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Search box: Enter runs or stages the highlighted hit; Up/Down move it.
    /// </summary>
    private void OnQueryKey(KeyboardEventArgs e)
    {
        // Hits is computed once here, so the arrow arithmetic and the Enter checks see the same
        // list.
        var hits = Hits;
        switch (e.Key)
        {
            case "ArrowDown" when hits.Count > 0:
                // Wraps forward: with three hits, -1 goes to 0 and 2 goes to 0.
                _hi = (_hi + 1) % hits.Count;
                break;
            case "ArrowUp" when hits.Count > 0:
                // Wraps backward: with three hits, -1 or 0 goes to 2, and 2 goes to 1.
                _hi = (_hi <= 0 ? hits.Count : _hi) - 1;
                break;
            case "Enter" or "NumpadEnter":
                // A changed query or an empty result list runs a search. For example, the box "
                // 123 " after a search for "123" counts as unchanged, so Enter stages the
                // highlighted hit.
                if (_query.Trim() != _searched || hits.Count == 0)
                {
                    RunSearch();
                }
                else if (_hi >= 0 && _hi < hits.Count && !IsGlued(hits[_hi]))
                {
                    StageAdd(hits[_hi]);
                }
                break;
            case "Escape":
                // The first Escape clears the box and the results; only when both are already
                // empty does Escape cancel the dialog. The input stops keydown propagation, so the
                // body handler does not also see this key.
                if (_query.Length > 0 || _searched.Length > 0)
                {
                    ClearQuery();
                }
                else
                {
                    _ = Cancel();
                }
                break;
        }
    }

    /// <summary>
    /// Dialog-wide Escape: not shadowed when focus is in a nested control.
    /// </summary>
    private void OnDialogKey(KeyboardEventArgs e)
    {
        // Catches Escape from any control in the body except the search input, which stops its own
        // keydown propagation.
        if (e.Key == "Escape")
        {
            _ = Cancel();
        }
    }

    /// <summary>Run the panel search; clears the hit highlight.</summary>
    private void RunSearch()
    {
        if (Panel == null)
        {
            return;
        }

        // Trimmed before it is stored, so it compares equal in OnQueryKey. The highlight is reset,
        // and OnChanged sets it again when the new items arrive.
        _searched = _query.Trim();
        _hi = -1;
        Panel.SearchText = _searched;
    }

    /// <summary>
    /// Escape before a second Esc leaves the dialog: clear the box and
    /// all hits from the last run.
    /// </summary>
    private void ClearQuery()
    {
        _query = string.Empty;
        _searched = string.Empty;
        _hi = -1;
        // Clears the panel results as well as the local text, so RenderResults shows the hint
        // again.
        Panel?.ClearSearch();
        _ = ElementFocus.TryAsync(() => _input.FocusAsync().AsTask());
    }

    /// <summary>
    /// Type filter chip: flip the flag, then re-run if a search is active.
    /// </summary>
    private void ToggleType(TypeToggle t)
    {
        // With no active search the flag just changes. Otherwise the current query is assigned
        // again after an empty value, so the panel sees SearchText change even though the query is
        // the same.
        t.Set(!t.On);
        if (_searched.Length > 0 && Panel != null)
        {
            var q = _searched;
            Panel.SearchText = string.Empty;
            Panel.SearchText = q;
        }
    }

    /// <summary>
    /// Stage a hit as an add, or undo a staged removal of the same target.
    /// </summary>
    private void StageAdd(SearchWrapper hit)
    {
        // A hit whose target is staged for removal cancels that removal instead of adding a
        // duplicate link to the same target.
        var draft = string.IsNullOrEmpty(hit.Id)
            ? null
            : _draft.PendingRemoves.FirstOrDefault(g => g.LinkToId == hit.Id);

        if (draft != null)
        {
            _draft.UndoRemove(draft);
        }
        else
        {
            _draft.StageAdd(hit, Item.Glue);
        }

        // Both calls are started without awaiting. The backdrop option follows the draft after the
        // change, and focus returns to the box for the next search.
        _ = SyncBackdrop();
        _ = ElementFocus.TryAsync(() => _input.FocusAsync().AsTask());
    }

    /// <summary>
    /// Undo an unsaved add, or mark a saved link for removal on Done.
    /// </summary>
    private void StageRemove(LinkRow row)
    {
        // An Added row is taken out of the draft; an existing row is staged for removal and stays
        // listed as Removed.
        if (row.State == LinkState.Added && row.Hit != null)
        {
            _draft.UndoAdd(row.Hit);
        }
        else if (row.Glue != null)
        {
            _draft.StageRemove(row.Glue);
        }

        _ = SyncBackdrop();
        _ = ElementFocus.TryAsync(() => _input.FocusAsync().AsTask());
    }

    /// <summary>
    /// Undo a staged removal for a link that is still in the current glue list.
    /// </summary>
    private void Undo(LinkRow row)
    {
        // Only existing links can be in the remove list, so a row without Glue changes nothing,
        // but the backdrop sync and refocus still run.
        if (row.Glue != null)
        {
            _draft.UndoRemove(row.Glue);
        }

        _ = SyncBackdrop();
        _ = ElementFocus.TryAsync(() => _input.FocusAsync().AsTask());
    }

    /// <summary>
    /// Ask before discarding staged changes, then roll back the draft and close.
    /// </summary>
    private async Task Cancel()
    {
        // A second call while the prompt is open returns at once and does nothing.
        if (_confirming)
        {
            return;
        }

        // With nothing staged the dialog closes without asking.
        if (_draft.HasChanges)
        {
            _confirming = true;
            try
            {
                var ok = await Dialogs.ShowMessageBoxAsync("Unsaved changes", "Discard unsaved changes?", yesText: "Discard", cancelText: "Keep editing");
                // Both "Keep editing" and closing the message box without a choice keep the dialog
                // open; only an explicit true discards.
                if (ok != true)
                {
                    return;
                }
            }
            finally
            {
                // Reset in finally, so a failed prompt does not block later Cancel calls.
                _confirming = false;
            }
        }

        _draft.Clear();
        MudDialog?.Cancel();
    }

    /// <summary>
    /// Apply the whole draft onto the task's glue list and close with
    /// the change count (for Done).
    /// </summary>
    private void Done()
    {
        // For a completed task Done does nothing and the dialog stays open.
        if (TaskCompletedGate.IsCompleted(Item))
        {
            return;
        }

        // The count is taken before Apply, so the dialog result reports the changes as they were
        // staged.
        var changed = _draft.PendingAdds.Count + _draft.PendingRemoves.Count;
        _draft.Apply(Item, Locator);
        MudDialog?.Close(DialogResult.Ok(changed));
    }

    /// <summary>Update backdrop click from whether anything is staged.</summary>
    private async Task SyncBackdrop()
    {
        if (MudDialog == null)
        {
            return;
        }

        // Starts from Options(), so only BackdropClick differs from the opening options.
        await MudDialog.SetOptionsAsync(Options() with { BackdropClick = TaskLinkDraft.AllowBackdrop(_draft.HasChanges) });
    }

    /// <summary>
    /// Open a linked item. With staged changes, ask whether to apply them first so the open row is not a surprise.
    /// </summary>
    private async Task OpenLink(Glue glue)
    {
        // Stays null when nothing is staged, and OpenWithDraft then decides on that basis alone.
        bool? choice = null;

        if (_draft.HasChanges)
        {
            choice = await Dialogs.ShowMessageBoxAsync(
                "Unsaved links",
                "Apply the staged links before opening this one?",
                yesText: "Apply",
                noText: "Discard",
                cancelText: "Stay");
        }

        switch (TaskLinkDraft.OpenWithDraft(_draft.HasChanges, choice))
        {
            case TaskLinkDraft.LinkOpen.Stay:
                return;
            case TaskLinkDraft.LinkOpen.ApplyThenOpen:
                // Applying is blocked for a completed task, and the link is then not opened
                // either.
                if (TaskCompletedGate.IsCompleted(Item))
                {
                    return;
                }

                _draft.Apply(Item, Locator);
                break;
            case TaskLinkDraft.LinkOpen.DiscardThenOpen:
                _draft.Clear();
                break;
        }

        // Without resolved actions the draft choice above still takes effect, but nothing is
        // opened.
        if (Actions != null)
        {
            await Actions.OpenAsync(glue, Item.Locator);
        }
    }

    /// <summary>Open the folder for the link.</summary>
    private void OpenFolder(Glue glue) => Actions?.OpenFolderAsync(glue, Item.Locator);

    /// <summary>Unsubscribe from panel and settings events.</summary>
    public void Dispose()
    {
        // Detaches both handlers, so the panel and settings stop calling OnChanged after the
        // dialog is gone.
        if (_panelHook != null)
        {
            _panelHook.PropertyChanged -= OnChanged;
        }

        if (_settingsHook != null)
        {
            _settingsHook.PropertyChanged -= OnChanged;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "tasks-editor-dialog tasks-gl-dialog");
        builder.AddComponentParameter(2, "ContentClass", "tasks-gl-body");
        // Keeps MudDialog from moving focus itself, so the first-render focus on the search input
        // stays.
        builder.AddComponentParameter(3, "DefaultFocus", (DefaultFocus?)DefaultFocus.None);
        builder.AddComponentParameter(4, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddComponentParameter(5, "DialogContent", (RenderFragment)RenderBody);
        builder.AddComponentParameter(6, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder b)
    {
        b.AddMarkupContent(0, "<div class=\"tasks-dlg-title\">Glue</div>");
        b.OpenElement(1, "div");
        b.AddAttribute(2, "class", "tasks-dlg-meta");
        b.AddContent(3, Item.Description);
        b.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "tasks-gl");
        // Dialog-wide Escape handler placed on the body wrapper so it catches keys from nested
        // controls.
        b.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDialogKey));
        b.AddMarkupContent(3, "<h3 class=\"tasks-group-title\">Glued to</h3>");
        b.AddContent(4, RenderLinks);

        // Without a panel only the links list is rendered.
        if (Panel is { } panel)
        {
            b.AddContent(5, x => RenderSearch(x, panel));
        }

        b.CloseElement();
    }

    private void RenderLinks(RenderTreeBuilder b)
    {
        var rows = Rows;
        // With no existing links and no pending adds, a placeholder replaces the list.
        if (rows.Count == 0)
        {
            b.AddMarkupContent(0, "<div class=\"tasks-empty\">Not glued to anything yet. Search below to add a job or bid.</div>");
            return;
        }

        b.OpenElement(1, "ul");
        b.AddAttribute(2, "class", "tasks-gl-links");
        foreach (var row in rows)
        {
            b.AddContent(3, x => RenderLink(x, row));
        }

        b.CloseElement();
    }

    private void RenderLink(RenderTreeBuilder b, LinkRow r)
    {
        b.OpenElement(0, "li");
        b.AddAttribute(1, "class", RowClass(r));

        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "tasks-gl-num");
        b.AddContent(4, r.Number);
        b.CloseElement();

        if (r.Name.Length > 0)
        {
            b.AddMarkupContent(5, "<span class=\"tasks-gl-sep\">·</span>");
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", "tasks-gl-name");
            b.AddAttribute(8, "title", r.Name);
            b.AddContent(9, r.Name);
            b.CloseElement();
        }

        if (r.State == LinkState.Added)
        {
            b.AddMarkupContent(10, "<span class=\"tasks-gl-tag\">new</span>");
        }
        else if (r.State == LinkState.Removed)
        {
            b.AddMarkupContent(11, "<span class=\"tasks-gl-tag tasks-gl-tag-warn\">will be removed</span>");
        }

        b.OpenElement(12, "span");
        b.AddAttribute(13, "class", "tasks-gl-tools");
        // Open and Folder are offered only for unchanged existing links, not for pending adds or
        // rows staged for removal.
        if (r.State == LinkState.Kept && r.Glue is { } glue)
        {
            b.OpenComponent<MudIconButton>(14);
            b.AddComponentParameter(15, "Icon", OpenIcon);
            b.AddComponentParameter(16, "Size", Size.Small);
            b.AddComponentParameter(17, "title", "Open");
            b.AddComponentParameter(18, "aria-label", "Open " + r.Number);
            b.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenLink(glue)));
            b.CloseComponent();

            if (Actions?.CanOpenFolder(glue) ?? false)
            {
                b.OpenComponent<MudIconButton>(20);
                b.AddComponentParameter(21, "Icon", FolderIcon);
                b.AddComponentParameter(22, "Size", Size.Small);
                b.AddComponentParameter(23, "title", "Folder");
                b.AddComponentParameter(24, "aria-label", "Open folder for " + r.Number);
                b.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFolder(glue)));
                b.CloseComponent();
            }
        }

        b.CloseElement();

        // A removed row offers Undo. Every other row offers ×, which for an Added row drops the
        // add and for a Kept row stages its removal.
        if (r.State == LinkState.Removed)
        {
            b.OpenComponent<MudButton>(26);
            b.AddComponentParameter(27, "Variant", Variant.Text);
            b.AddComponentParameter(28, "Size", Size.Small);
            b.AddComponentParameter(29, "Class", "tasks-link-btn tasks-gl-undo");
            b.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Undo(r)));
            b.AddComponentParameter(31, "ChildContent", (RenderFragment)(x => x.AddContent(0, "Undo")));
            b.CloseComponent();
        }
        else
        {
            b.OpenElement(32, "button");
            b.AddAttribute(33, "type", "button");
            b.AddAttribute(34, "class", "tasks-gl-remove");
            b.AddAttribute(35, "title", "Remove");
            b.AddAttribute(36, "aria-label", "Remove " + r.Number);
            b.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StageRemove(r)));
            b.AddContent(38, "×");
            b.CloseElement();
        }

        b.CloseElement();
    }

    private void RenderSearch(RenderTreeBuilder b, ITaskGlueSearch panel)
    {
        b.AddMarkupContent(0, "<h3 class=\"tasks-group-title tasks-gl-add-title\">Add</h3>");

        b.OpenElement(1, "div");
        b.AddAttribute(2, "class", "tasks-gl-searchrow");

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "tasks-sb tasks-gl-box");

        b.OpenElement(5, "input");
        b.AddAttribute(6, "class", "tasks-sb-input");
        b.AddAttribute(7, "type", "text");
        b.AddAttribute(8, "autocomplete", "off");
        b.AddAttribute(9, "placeholder", "Job or bid number or name, then Enter");
        // The value is written from _query on each render, while oninput keeps _query current.
        b.AddAttribute(10, "value", _query);
        b.AddAttribute(11, "role", "combobox");
        b.AddAttribute(12, "aria-autocomplete", "list");
        b.AddAttribute(13, "aria-controls", "tasks-gl-results");
        b.AddAttribute(14, "aria-expanded", Hits.Count > 0 ? "true" : "false");
        b.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        b.AddAttribute(16, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnQueryKey));
        // Stops keydown from bubbling to the body handler, so Escape here first clears the box
        // instead of cancelling the dialog.
        b.AddEventStopPropagationAttribute(17, "onkeydown", true);
        b.AddElementReferenceCapture(18, r => _input = r);
        b.CloseElement();

        // The clear button appears only while the box has text.
        if (_query.Length > 0)
        {
            b.OpenElement(19, "button");
            b.AddAttribute(20, "type", "button");
            b.AddAttribute(21, "class", "tasks-sb-cancel");
            b.AddAttribute(22, "title", "Clear search (Esc)");
            b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearQuery));
            b.AddContent(24, "×");
            b.CloseElement();
        }

        b.CloseElement();

        b.OpenComponent<MudButton>(25);
        b.AddComponentParameter(26, "Variant", Variant.Filled);
        b.AddComponentParameter(27, "Class", "tasks-primary");
        b.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RunSearch));
        b.AddComponentParameter(29, "ChildContent", (RenderFragment)(x => x.AddContent(0, "Find")));
        b.CloseComponent();

        b.CloseElement();

        // Chips are shown only when the panel has settings; their clicks flip flags through
        // ToggleType.
        if (panel.Settings != null)
        {
            b.OpenElement(30, "div");
            b.AddAttribute(31, "class", "tasks-gl-types");
            b.AddAttribute(32, "role", "group");
            b.AddAttribute(33, "aria-label", "Search in");
            b.AddMarkupContent(34, "<span class=\"tasks-gl-types-label\">Search in</span>");
            foreach (var toggle in Types(panel))
            {
                b.OpenComponent<MudChip<string>>(35);
                b.AddComponentParameter(36, "Text", toggle.Label);
                b.AddComponentParameter(37, "Size", (Size?)Size.Small);
                b.AddComponentParameter(38, "Variant", (Variant?)Variant.Outlined);
                b.AddComponentParameter(39, "Class", toggle.On ? "tasks-chip tasks-gl-type tasks-gl-type-on" : "tasks-chip tasks-gl-type");
                b.AddComponentParameter(40, "aria-pressed", toggle.On ? "true" : "false");
                b.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleType(toggle)));
                b.CloseComponent();
            }

            b.CloseElement();
        }

        // The progress bar is shown while the panel reports a search in flight.
        if (panel.IsBusy)
        {
            b.OpenComponent<MudProgressLinear>(42);
            b.AddComponentParameter(43, "Indeterminate", true);
            b.AddComponentParameter(44, "Class", "my-1");
            b.CloseComponent();
        }

        b.OpenElement(45, "div");
        b.AddAttribute(46, "class", "tasks-gl-results");
        b.AddAttribute(47, "id", "tasks-gl-results");
        b.AddAttribute(48, "role", "listbox");
        b.AddAttribute(49, "aria-label", "Search results");
        b.AddContent(50, x => RenderResults(x, panel));
        b.CloseElement();
    }

    private void RenderResults(RenderTreeBuilder b, ITaskGlueSearch panel)
    {
        // Before any search a usage hint is shown instead of results.
        if (_searched.Length == 0)
        {
            b.AddMarkupContent(0, "<div class=\"tasks-empty\">Type a number or name and press Enter. ↑↓ pick a result, Enter adds it.</div>");
            return;
        }

        // The no-match message is held back while busy, so it does not flash before the results
        // arrive.
        if (!panel.IsBusy && Hits.Count == 0)
        {
            b.OpenElement(1, "div");
            b.AddAttribute(2, "class", "tasks-empty");
            b.AddContent(3, "No matches for “");
            b.AddContent(4, _searched);
            b.AddContent(5, "” in ");
            b.AddContent(6, OnTypesText);
            b.AddContent(7, ". Check the number, or turn on more types above.");
            b.CloseElement();
            return;
        }

        // A running index across all groups, matching the flat order of Hits, so hover and arrow
        // keys set the same _hi.
        var next = 0;
        foreach (var group in Groups)
        {
            b.OpenElement(8, "div");
            b.AddAttribute(9, "class", "tasks-gl-group");
            b.AddContent(10, Plural(group.Header));
            b.AddContent(11, " ");
            b.OpenElement(12, "span");
            b.AddAttribute(13, "class", "tasks-gl-count");
            b.AddContent(14, group.Rows.Count);
            b.CloseElement();
            b.CloseElement();

            foreach (var hit in group.Rows)
            {
                var index = next++;
                var glued = IsGlued(hit);

                b.OpenElement(15, "div");
                b.AddAttribute(16, "class", index == _hi ? "tasks-gl-hit tasks-gl-hit-on" : "tasks-gl-hit");
                b.AddAttribute(17, "role", "option");
                b.AddAttribute(18, "aria-selected", index == _hi ? "true" : "false");
                // Hovering a row moves the keyboard highlight to it, so Enter then adds the
                // hovered hit.
                b.AddAttribute(19, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => _hi = index));

                b.OpenElement(20, "span");
                b.AddAttribute(21, "class", "tasks-gl-num");
                b.AddContent(22, hit.Number);
                b.CloseElement();

                b.OpenElement(23, "span");
                b.AddAttribute(24, "class", "tasks-gl-stack");
                b.OpenElement(25, "span");
                b.AddContent(26, hit.Description);
                b.CloseElement();
                if (!string.IsNullOrWhiteSpace(hit.Address))
                {
                    b.OpenElement(27, "span");
                    b.AddAttribute(28, "class", "tasks-gl-sub");
                    b.AddContent(29, hit.Address);
                    b.CloseElement();
                }

                b.CloseElement();

                b.OpenElement(30, "span");
                b.AddAttribute(31, "class", "tasks-gl-stack tasks-gl-extra");
                b.OpenElement(32, "span");
                b.AddContent(33, hit.ExtraInfo);
                b.CloseElement();
                if (!string.IsNullOrWhiteSpace(hit.Contact))
                {
                    b.OpenElement(34, "span");
                    b.AddAttribute(35, "class", "tasks-gl-sub");
                    b.AddContent(36, hit.Contact);
                    b.CloseElement();
                }

                b.CloseElement();

                // Already glued or pending targets show a label instead of Add, which stops
                // duplicate adds.
                if (glued)
                {
                    b.AddMarkupContent(37, "<span class=\"tasks-gl-done\">Glued</span>");
                }
                else
                {
                    b.OpenComponent<MudButton>(38);
                    b.AddComponentParameter(39, "Variant", Variant.Outlined);
                    b.AddComponentParameter(40, "Size", Size.Small);
                    b.AddComponentParameter(41, "Class", "tasks-gl-addbtn");
                    b.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StageAdd(hit)));
                    b.AddComponentParameter(43, "ChildContent", (RenderFragment)(x => x.AddContent(0, "Add")));
                    b.CloseComponent();
                }

                b.CloseElement();
            }
        }
    }

    private void RenderActions(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "tasks-dlg-actions");

        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "tasks-note");
        b.AddAttribute(4, "aria-live", "polite");
        // A polite live region, so screen readers announce the staged-change summary as it
        // updates.
        b.AddContent(5, ChangeText);
        b.CloseElement();

        b.OpenComponent<MudButton>(6);
        b.AddComponentParameter(7, "Variant", Variant.Text);
        b.AddComponentParameter(8, "Class", "tasks-cancel");
        b.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        b.AddComponentParameter(10, "ChildContent", (RenderFragment)(x => x.AddContent(0, "Cancel")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(11);
        b.AddComponentParameter(12, "Variant", Variant.Filled);
        b.AddComponentParameter(13, "Class", "tasks-primary tasks-done");
        // Done applies the draft and closes with the change count, unless the task is completed.
        b.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Done));
        b.AddComponentParameter(15, "ChildContent", (RenderFragment)(x => x.AddContent(0, "Done")));
        b.CloseComponent();

        b.CloseElement();
    }
}
