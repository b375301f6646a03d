using Microsoft.Identity.Client;
using System.Security.Cryptography;
using Calteto.Services;

namespace Cards.Graph;

/// <summary>
/// Persists one MSAL token cache to a file encrypted for the current Windows user.
/// </summary>
public class TokenCacheHelperV3
{
    private readonly object FileLock = new object();
    private string _key;
    private string _cacheFilePath;

    /// <summary>
    /// Hooks the token cache up to an encrypted cache file for the given key
    /// </summary>
    public void EnableSerialization(ITokenCache tokenCache, string key)
    {
        // A blank key falls back to "default", so blank keys all share one cache file.
        _key = string.IsNullOrWhiteSpace(key) ? "default" : key;
        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
        _cacheFilePath = ResolveCacheFilePath(_key);

        var cacheDirectory = Path.GetDirectoryName(_cacheFilePath);
        if (!string.IsNullOrEmpty(cacheDirectory))
        {
            Directory.CreateDirectory(cacheDirectory);
        }
    }

    public static string ResolveCacheFilePath(string key)
    {
        var fileKey = string.IsNullOrWhiteSpace(key) ? "default" : key;
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Dorririo");

        // Example: key "alice" gives LocalApplicationData/Dorririo/alice.msalcache.bin3.
        return Path.Combine(directory, $"{fileKey}.msalcache.bin3");
    }

    public string CacheFilePath => _cacheFilePath;

    /// <summary>
    /// Reads the cache file content and initializes the memory cache
    /// </summary>
    /// <param name="args"></param>
    void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        // The lock is per instance; helpers for the same key do not lock against each other.
        lock (FileLock)
        {
            try
            {
                if (File.Exists(CacheFilePath))
                {
                    byte[] isProtected = File.ReadAllBytes(CacheFilePath);
                    // CurrentUser scope means only the same Windows user can decrypt the file.
                    var cacheData = ProtectedData.Unprotect(isProtected, null, DataProtectionScope.CurrentUser);

                    if (cacheData != null)
                        args.TokenCache.DeserializeMsalV3(cacheData);
                }
            }
            catch (Exception)
            {
                // Any read or decrypt failure deletes the file, and MSAL carries on with an empty
                // cache.
                TryDeleteCacheFile();
            }
        }
    }

    /// <summary>
    /// Updates the cache file content, if the Cache state has changed
    /// </summary>
    /// <param name="args"></param>
    void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // Writes only when MSAL reports a change, which avoids rewriting the file on every read.
        if (args.HasStateChanged)
        {
            lock (FileLock)
            {
                try
                {
                    var cacheDirectory = Path.GetDirectoryName(CacheFilePath);
                    if (!string.IsNullOrEmpty(cacheDirectory))
                    {
                        // The directory is created again in case it was removed after setup.
                        Directory.CreateDirectory(cacheDirectory);
                    }

                    var cacheData = ProtectedData.Protect(
                        args.TokenCache.SerializeMsalV3(),
                        null,
                        DataProtectionScope.CurrentUser);
                    File.WriteAllBytes(CacheFilePath, cacheData);
                }
                catch (Exception ex)
                {
                    // The report task is not awaited; cleanup runs straight away.
                    ErrorServiceFactory.Current.SendAsync(ex);
                    TryDeleteCacheFile();
                }
            }
        }
    }

    /// <summary>
    /// Removes a corrupt/unreadable cache so MSAL can start fresh without
    /// repeating the same failure on every acquisition call.
    /// </summary>
    private void TryDeleteCacheFile()
    {
        try
        {
            if (File.Exists(CacheFilePath))
            {
                File.Delete(CacheFilePath);
            }
        }
        catch
        {
            // Best-effort cleanup only.
        }
    }
}
