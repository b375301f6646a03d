/*
 * Contract for loading T items asynchronously, by one id or many.
 */
namespace Calteto.Documents
{
    public interface IDataGetter<T> 
    {
        Task<T> LoadAsync(string id);
        Task<IEnumerable<T>> LoadAsync(IEnumerable<string> ids);
    }
}
