// Stand-in for DevExpress.Blazor's AddDevExpressBlazor (DevExpress Blazor): the stand-in components
// need no services of their own, so the registration adds none.
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.Blazor;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddDevExpressBlazor(this IServiceCollection services) => services;
}
