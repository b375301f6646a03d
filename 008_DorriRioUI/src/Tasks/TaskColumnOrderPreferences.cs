/*
 * Saves and restores each user's task column-order mode in the browser's localStorage under a
 * per-user key. The key hashes a JSON array of company id and user id with SHA-256, so stored keys
 * have fixed length and hold no raw ids. Loading falls back to Original on a missing key, an
 * unrecognized value or a failed JS call, and saving reports such failures as false.
 */
using Cards.Documents;
using Microsoft.JSInterop;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dorririo.UI.Tasks;

/// <summary>
/// Column-order preferences are per user and kept in the browser's local storage,
/// not in a global UI setting or a shared document setting.
/// </summary>
public static class TaskColumnOrderPreferences
{
    /// <summary>
    /// Null when the user id is missing; the JSON array keeps the two ids from running together.
    /// </summary>
    public static string? UserKey(user? account) => string.IsNullOrWhiteSpace(account?.Id)
        ? null
        : JsonSerializer.Serialize(new[] { account.CompanyId, account.Id });

    public static string? StorageKey(string? userKey) => string.IsNullOrWhiteSpace(userKey)
        ? null
        : "dorririo.tasks.columnOrder.v1." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(userKey)));

    public static async Task<TaskColumnOrderMode> LoadAsync(IJSRuntime js, string? userKey)
    {
        string? key = StorageKey(userKey);
        if (key is null)
        {
            return TaskColumnOrderMode.Original;
        }

        try
        {
            string? raw = await js.InvokeAsync<string?>("localStorage.getItem", key);
            // Only the exact name Planner selects it; anything else, including no stored value,
            // means Original.
            return raw == nameof(TaskColumnOrderMode.Planner)
                ? TaskColumnOrderMode.Planner
                : TaskColumnOrderMode.Original;
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or OperationCanceledException)
        {
            return TaskColumnOrderMode.Original;
        }
    }

    public static async Task<bool> SaveAsync(
        IJSRuntime js, string? userKey, TaskColumnOrderMode mode)
    {
        string? key = StorageKey(userKey);
        if (key is null)
        {
            return false;
        }

        try
        {
            await js.InvokeVoidAsync("localStorage.setItem", key, mode.ToString());
            return true;
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or OperationCanceledException)
        {
            return false;
        }
    }
}
