/*
 * Loads and saves QuickSearchSettings asynchronously, as a pair of tasks.
 */
using System.Threading.Tasks;

namespace Dorririo.UI.Shell;

public interface IQuickSearchSettingsStore
{
    Task<QuickSearchSettings> LoadAsync();
    Task SaveAsync(QuickSearchSettings settings);
}
