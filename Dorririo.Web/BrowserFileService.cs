// The web start's IFileService (003), which the clock's offline cache (008 LocalClockOperationService) keeps its
// unsent punches in: the desktop keeps them in files on the computer, the web app in the browser's localStorage.
using System.Text.Json;
using Calteto.Repository;
using Microsoft.JSInterop;

namespace Dorririo.Web;

public sealed class BrowserFileService(IJSRuntime js) : IFileService
{
    const string Prefix = "dorririo.files.";

    public async Task<bool> Exists(string key) => await Read(key) is not null;

    public async Task<List<T>> ReadAsync<T>(string key) =>
        await Read(key) is { } json ? JsonSerializer.Deserialize<List<T>>(json) ?? [] : [];

    public async Task WriteAsync<T>(string key, List<T> data) =>
        await js.InvokeVoidAsync("localStorage.setItem", Prefix + key, JsonSerializer.Serialize(data));

    // A page rendered on the server before the browser connects has no storage to read yet: nothing is stored.
    async Task<string?> Read(string key)
    {
        try { return await js.InvokeAsync<string?>("localStorage.getItem", Prefix + key); }
        catch (InvalidOperationException) { return null; }
    }
}
