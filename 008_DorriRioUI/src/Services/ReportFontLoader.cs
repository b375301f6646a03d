/*
 * Completes immediately without loading any fonts or using the given client.
 */
namespace Dorririo.UI.Services;

public static class ReportFontLoader
{
    public static Task EnsureDefaultFontsAsync(HttpClient httpClient)
    {
        // Nothing is loaded here.
        return Task.CompletedTask;
    }
}
