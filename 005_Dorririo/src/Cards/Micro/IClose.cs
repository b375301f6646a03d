/*
 * Contract for screens that can be asked to close or save, and that report their name and unsaved
 * changes.
 */
namespace Cards.Micro
{
    using System;
    using System.Threading.Tasks;

    public interface IClose
    {
        Task<bool> RequestCloseAsync();

        Task<bool> RequestSaveAsync();

        event Action<IClose, bool> Close;

        string DisplayName { get; }

        bool HasChanges { get; }
    }
}
