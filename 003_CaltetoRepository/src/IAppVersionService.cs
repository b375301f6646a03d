/*
 * Exposes the application's version as a read-only string.
 */
namespace Calteto.Repository
{
    public interface IAppVersionService
    {
        string Version { get; }
    }
}
