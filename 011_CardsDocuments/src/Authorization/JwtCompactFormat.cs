namespace Cards.Documents.Authorization;

/// <summary>
/// Cheap structural check for a JWT. It catches the cases where the access token is still an
/// empty string, HTML, or otherwise not a compact JWT before an Authorization header is set.
/// It cannot tell a token that would fail validation from one that would succeed; that is the API's job.
/// </summary>
public static class JwtCompactFormat {
    public static bool IsWellFormed(string? value) {
        if (string.IsNullOrWhiteSpace(value)) return false;
        var candidate = value.Trim();
        // The check also accepts a value that still carries the "Bearer " prefix.
        if (candidate.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) {
            candidate = candidate["Bearer ".Length..].Trim();
        }
        var segments = candidate.Split('.');
        // Three segments is a JWS and five is a JWE. An empty segment, as in "a..c", is rejected.
        return segments.Length is 3 or 5 && segments.All(segment => segment.Length > 0);
    }
}
