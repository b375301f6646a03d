/*
 * Checks the save guard for editable grids and the row-selection class helpers. A page cascades
 * one SylanexOpenEdits to each grid's registration component. Before a save, BeforeSave asks every
 * registered grid to resolve, then calls the browser's commitFocusedEdit script, then commits each
 * grid and fails if any edit is still open. bUnit's JS interop records each script call, so its
 * invocation count shows whether the script ran.
 */
using Bunit;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DorriRio.Tests.UI;

public class GridCommitTests
{
    private const string CommitFocusedEdit = "dorririoDataGridEdit.commitFocusedEdit";

    /// <summary>
    /// A grid fake: settles is what ResolveForSaveAsync answers, and commitCloses decides whether a
    /// commit clears HasOpenEdit, which starts out true.
    /// </summary>
    private sealed class Grid(bool settles, bool commitCloses) : ISylanexEditGrid
    {
        public int Commits { get; private set; }
        public bool CanEdit => true;
        public bool HasOpenEdit { get; private set; } = true;

        public Task CommitEditAsync()
        {
            Commits++;
            if (commitCloses) HasOpenEdit = false;
            return Task.CompletedTask;
        }

        public Task<bool> ResolveForSaveAsync() => Task.FromResult(settles);
    }

    /// <summary>The open-edit registry a page cascades, with each grid registered as the grids do it.</summary>
    private static SylanexOpenEdits Registered(BunitContext context, params ISylanexEditGrid[] grids)
    {
        // Every render shares this one registry, so all the given grids end up in the instance
        // that BeforeSave reads.
        var edits = new SylanexOpenEdits();
        foreach (var grid in grids)
            context.Render<CascadingValue<SylanexOpenEdits>>(p => p
                .Add(c => c.Value, edits)
                .AddChildContent<SylanexOpenEditsRegistration>(r => r.Add(x => x.Grid, grid)));
        return edits;
    }

    [Fact]
    public async Task A_save_pushes_the_focused_cell_and_commits_every_open_edit_only_when_all_settle()
    {
        using var context = new BunitContext();
        // The script call is set up to succeed, and its Invocations list counts how many saves
        // reached the browser.
        var focused = context.JSInterop.SetupVoid(CommitFocusedEdit);
        focused.SetVoidResult();
        var js = context.JSInterop.JSRuntime;

        var grid = new Grid(settles: true, commitCloses: true);
        Assert.True(await FocusedInputCommit.BeforeSave(js, Registered(context, grid)));
        Assert.Equal(1, grid.Commits);
        Assert.Single(focused.Invocations);

        // A grid that cannot settle refuses the save before anything is pushed or committed.
        var stuck = new Grid(settles: false, commitCloses: true);
        // The count stays at one because the refusing grid stops the save before the script call
        // and before any commit.
        Assert.False(await FocusedInputCommit.BeforeSave(js, Registered(context, stuck)));
        Assert.Equal(0, stuck.Commits);
        Assert.Single(focused.Invocations);

        // An edit still open after its commit (its value failed validation) fails the save.
        var invalid = new Grid(settles: true, commitCloses: false);
        // This grid settles and is committed, but HasOpenEdit stays true, which makes BeforeSave
        // return false.
        Assert.False(await FocusedInputCommit.BeforeSave(js, Registered(context, invalid)));
    }

    [Fact]
    public async Task A_focused_commit_the_browser_cannot_run_is_a_failure()
    {
        using var context = new BunitContext();
        // The script call throws JSException, which CommitFocused reports as the Failed outcome.
        context.JSInterop.SetupVoid(CommitFocusedEdit).SetException(new JSException("no grid script"));

        Assert.Equal(FocusedCommitOutcome.Failed,
            await FocusedInputCommit.CommitFocused(context.JSInterop.JSRuntime, TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public void Selected_rows_and_only_they_get_the_selected_row_class()
    {
        // Rows in the selection get SelectedRowClass and the others an empty string. A null
        // selection marks no row.
        var many = MudDataGridSelection.MultiRowClassFunc<string>(["a", "c"]);
        Assert.Equal(MudDataGridSelection.SelectedRowClass, many("c", 2));
        Assert.Equal(string.Empty, many("b", 1));
        Assert.Equal(string.Empty, MudDataGridSelection.MultiRowClassFunc<string>(null)("a", 0));

        var one = MudDataGridSelection.SingleRowClassFunc("b");
        Assert.Equal(MudDataGridSelection.SelectedRowClass, one("b", 1));
        Assert.Equal(string.Empty, one("a", 0));
    }
}
