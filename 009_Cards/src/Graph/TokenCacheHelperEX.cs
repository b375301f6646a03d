/*
 * Each SetupCache call wires a new encrypted-file helper to the given token cache and keeps it in
 * a static list that only grows.
 */
using Microsoft.Identity.Client;

namespace Cards.Graph;

public static class TokenCacheHelperEX
{
    static List<TokenCacheHelperV3> caches = new();

    public static void SetupCache(this ITokenCache tokenCache,
        string key)
    {
        var cache = new TokenCacheHelperV3();
        cache.EnableSerialization(tokenCache, key);
        caches.Add(cache);
    }
}
