/*
 * Desktop actions for a SearchWrapper row: open the row, its folder or its takeoff, plus an
 * IsAvailable flag.
 */
using Cards.Documents;

namespace Dorririo.UI.Hosting;

public interface IQuickSearchDesktop
{
    bool IsAvailable { get; }

    Task OpenAsync(SearchWrapper row);
    Task OpenFolderAsync(SearchWrapper row);
    Task OpenTakeoffAsync(SearchWrapper row);
}
