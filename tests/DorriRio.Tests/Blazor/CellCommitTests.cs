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

        await MudDataGridCellCommit.CommitAsync<string>(null, "row 2");
        Assert.Equal("row 1", committed);
    }
}
