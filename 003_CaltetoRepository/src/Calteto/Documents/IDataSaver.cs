/*
 * Saves one or many items and deletes one; a batch save passes SaveResult updates to a callback.
 */
namespace Calteto.Documents
{
    public interface IDataSaver<T>
    {
        Task<SaveResult<T>> SaveDoc(T item);
        Task<MultiSaveResult<T>> Save(IEnumerable<T> item, Action<SaveResult<T>> statusUpdate);
        Task<DeleteResult<T>> DeleteDoc(T item);
    }
}
