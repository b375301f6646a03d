using Calteto.Blazor;

namespace DorriRio.Tests.Blazor;

public class RowSelectionTests
{
    private static readonly string[] Rows = ["a", "b", "c", "d", "e"];

    [Fact]
    public void Click_replaces_ctrl_toggles_and_shift_selects_the_inclusive_range()
    {
        var sel = DataGridRowSelection.Apply<string>(null, "b", ctrl: false);
        sel = DataGridRowSelection.Apply(sel, "d", ctrl: false);
        Assert.Equal(["d"], sel);

        sel = DataGridRowSelection.Apply(sel, "a", ctrl: true);
        sel = DataGridRowSelection.Apply(sel, "d", ctrl: true);
        Assert.Equal(["a"], sel);

        // Item above the anchor: the range still runs between them, both ends included.
        Assert.Equal(["b", "c", "d"], DataGridRowSelection.ApplyRange(sel, Rows, "d", "b", ctrl: false).Order());
        Assert.Equal(["a", "c", "d"], DataGridRowSelection.ApplyRange(sel, Rows, "c", "d", ctrl: true).Order());

        // An anchor that is no longer listed falls back to a plain click.
        Assert.Equal(["c"], DataGridRowSelection.ApplyRange(sel, Rows, "x", "c", ctrl: false));
    }

    [Fact]
    public void Delete_plan_is_the_selection_or_the_current_row_and_only_what_is_still_shown()
    {
        Assert.Equal(["c"], DataGridRowSelection.ForDelete([], "c"));
        Assert.Empty(DataGridRowSelection.ForDelete<string>(null, null));
        Assert.Equal(["a", "e"], DataGridRowSelection.ForDelete(["a", "x", "e"], "c", Rows).Order());

        // After a delete, the selection keeps only the rows that are still there.
        Assert.Equal(["a"], DataGridRowSelection.KeepRemaining(["a", "x"], Rows));
        Assert.Equal(["a", "x"], DataGridRowSelection.KeepRemaining(["a", "x"], null).Order());
    }
}
