/*
 * Reads and writes typed lists by string key, with an existence check.
 */
namespace Calteto.Repository
{
    public interface IFileService
    {
        public Task<bool> Exists(string key);
        public Task<List<T>> ReadAsync<T>(string key);
        public Task WriteAsync<T>(string key, List<T> data);
    }
}
