/*
 * Contract exposing a .NET IServiceProvider for resolving services on demand.
 */
namespace Calteto.Repository
{
    public interface IServiceProviderAccessor
    {
        IServiceProvider GetServiceProvider();
    }
}
