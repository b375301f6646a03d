using System.Threading.Tasks;
using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.UI.Tasks;

/// <summary>Open / open-folder for task or other glue targets.</summary>
public interface ITaskDocumentActions
{
    Task OpenAsync(Glue glue, ILocator locator);
    Task OpenFolderAsync(Glue glue, ILocator locator);
    /// <summary>
    /// Callers check this before offering the open-folder command for a glue target.
    /// </summary>
    bool CanOpenFolder(Glue glue);
}
