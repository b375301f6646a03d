/*
 * Works with prospect subtypes: loads one by id, caches all of them, and exposes an Initializing
 * task.
 */
using Cards.Documents;
using System.Threading.Tasks;

namespace Cards.Services
{
    public interface IProspectService<T> where T : prospect
    {
        Task<T> Load(string id);

        Task LoadAllIntoCache();

        Task Initializing { get; }
    }
}
