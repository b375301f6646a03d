namespace Cards.Services;

/// <summary>Joins an HTTP API base URL with a relative path.</summary>
public static class ApiUrl
{
    /// <summary>Combine joins a base URL and a path exactly once with a single
    /// slash between them, whatever slashes either end arrives with.</summary>
    public static string Combine(string baseUrl, string path)
    {
        var root = (baseUrl ?? "").TrimEnd('/');
        var tail = (path ?? "").TrimStart('/');
        // With either side empty the other is returned without an added slash, e.g. ("a/", "/b")
        // gives "a/b" and ("", "/b") gives "b".
        if (root.Length == 0) return tail;
        if (tail.Length == 0) return root;
        return root + "/" + tail;
    }
}
