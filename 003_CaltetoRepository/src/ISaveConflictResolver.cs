/*
 * Contract for building a retry document from two conflicting versions and noting saves.
 */
using Calteto.Documents;

namespace Calteto.Repository
{
    public interface ISaveConflictResolver
    {
        Task<IDocument?> PrepareRetry(IDocument mine, IDocument theirs);

        void NoteSaved(IDocument mine);
    }
}
