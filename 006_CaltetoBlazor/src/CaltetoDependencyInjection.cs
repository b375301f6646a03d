/*
 * Registers the JS interop, keyboard and clipboard services as scoped, while TryAdd leaves any
 * clipboard registration already present in place.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Calteto.Blazor;

public static class CaltetoDependencyInjection
{
    public static void AddCaltetoServices(this IServiceCollection col)
    {
        col.AddScoped<CaltetoJsInterop>();
        col.AddScoped<JSKeyboardService>();
        col.TryAddScoped<ClipboardService>();

    }
}
