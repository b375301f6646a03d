/*
 * Contract for something that tracks unsaved changes and can save, or try to save.
 */
namespace DorriRio
{
    using System.Threading.Tasks;

    public interface ISave
    {
        bool NeedsSaving { get; }

        Task Save();

        Task<bool> TrySave();

        bool AskToSave { get; set; }
    }
}
