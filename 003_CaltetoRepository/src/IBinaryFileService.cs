/*
 * Reads and writes byte arrays by string key, with an existence check.
 */
namespace Calteto.Repository
{
    public interface IBinaryFileService
    {
        public Task<bool> Exists(string key);
        public Task<byte[]> ReadAsync(string key);
        public Task WriteAsync(string key, byte[] data);
    }
}
