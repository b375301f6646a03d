using Cards.Documents;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cards.Services
{
    /// <summary>
    /// Decides, per changed field, whether the user's local value is kept or the value from the server takes its place.
    /// </summary>
    public interface ISaveConflictChooser
    {
        /// <summary>
        /// Shows one Kept/Replaced choice per conflict. The result maps each Path to True when the
        /// user chose Kept.
        /// </summary>
        Task<IReadOnlyDictionary<string, bool>> Choose(IReadOnlyList<DocumentFieldConflict> conflicts);
    }
}
