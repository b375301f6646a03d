/*
 * Shared color strings: one compile-time constant and one read-only static property.
 */
namespace Calteto.Blazor
{
    public static class SylanexColors
    {
        public const string Blue = "#2735F5";

        public static string AppBar { get; } = "#424242";
    }
}
