// Stand-in for DevExpress.Blazor's AddDevExpressBlazor (DevExpress Blazor): the stand-in components
// need no services of their own, so the registration adds none. Like the vendor's, it sits in the
// namespace of IServiceCollection, so callers need no using of their own.
namespace Microsoft.Extensions.DependencyInjection;

public static class DevExpressServiceCollectionExtensions
{
    public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services) => services;
}
