/*
 * Checks two ways an edit is saved. MudDataGridCellCommit.CommitAsync hands an item to a
 * MudDataGrid's CommittedItemChanges callback, and grid.CommitAsync calls it as an extension.
 * CellContext.HandleValueChanged converts typed text to the bound property's type before setting
 * it.
 */
using Calteto.Blazor;
using MudBlazor;

namespace DorriRio.Tests.Blazor;

public class CellCommitTests
{
    [Fact]
    public async Task Commit_reaches_the_grids_committed_item_changes()
    {
        string? committed = null;
        var grid = new MudDataGrid<string>
        {
            CommittedItemChanges = s => { committed = s; return Task.FromResult(DataGridEditFormAction.Close); }
        };

        await grid.CommitAsync("row 1");
        Assert.Equal("row 1", committed);

        // With a null grid the commit reaches no callback, so committed keeps "row 1".
        await MudDataGridCellCommit.CommitAsync<string>(null, "row 2");
        Assert.Equal("row 1", committed);
    }

    public class Line { public decimal? Price { get; set; } }

    /// <summary>
    /// A minimal row that carries the item a cell edits; Grid and WidthPanel are left unset.
    /// </summary>
    class Row(object item) : IViewRow
    {
        public TEditGrid Grid { get; set; } = null!;
        public TWidthPanel WidthPanel { get; set; } = null!;
        public object Item { get; set; } = item;
        public void AddCell(ITCell cell) { }
    }

    [Fact]
    public void Text_typed_into_an_empty_nullable_cell_is_converted_and_saved()
    {
        var line = new Line();
        var context = new CellContext(new TCell { Row = new Row(line) }, new TEditColumn { Property = "Price" });

        // The text "12" lands in a nullable decimal that is still null, and is stored as 12m.
        context.HandleValueChanged((object)"12");
        Assert.Equal(12m, line.Price);
    }
}
