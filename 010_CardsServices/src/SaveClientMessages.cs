/*
 * Turns failed save responses into one-line texts for users. Failure shows the server's own text
 * only for a 400 whose body, after unwrapping a JSON string, is short, single-line, not JSON and
 * not exception output. In every other case it gives a generic message naming the document type.
 * Precondition does the same for conflict responses, passing through two known sentences
 * unchanged.
 */
using System;
using System.Net;
using System.Text.Json;

namespace Cards.Services;

public static class SaveClientMessages
{
    public const int MaxGuardReasonLength = 160;

    public static string Failure(HttpStatusCode code, string responseBody, string documentType)
    {
        if (code == HttpStatusCode.BadRequest)
        {
            // Example: a 400 whose body is "Name is required" in JSON quotes unwraps to Name is
            // required, passes every check and is shown as is. A 500 never looks at the body.
            var guard = ServerMessage(responseBody);
            if (guard != null) return guard;
        }
        return $"{documentType}: Error saving your changes";
    }

    public static string RaygunFailure(HttpStatusCode code, string responseBody, string documentType)
        => $"{Failure(code, responseBody, documentType)} (HTTP {(int)code})";

    public static string Precondition(string responseBody, string documentType)
    {
        var decodedReason = UnwrapJsonString(responseBody)?.Trim();
        if (string.Equals(decodedReason, "This document already exists. Reload it before saving again.", StringComparison.Ordinal) ||
            string.Equals(decodedReason, "This document was changed before you. Reload it and redo your changes.", StringComparison.Ordinal))
            return decodedReason;

        // A body starting with '{' is taken as the current document, giving e.g. Job was changed
        // before you. Redo your changes. A null or blank documentType becomes Document.
        return LooksLikeDocument(responseBody)
            ? $"{(string.IsNullOrWhiteSpace(documentType) ? "Document" : documentType)} was changed before you. Redo your changes"
            : "This document was changed before you. Reload it and redo your changes.";
    }

    public static bool LooksLikeDocument(string body)
    {
        var trimmed = body?.Trim();
        // Null, blank and one-character bodies give false.
        return trimmed is { Length: >= 2 } && trimmed[0] == '{';
    }

    static string? ServerMessage(string body)
    {
        var text = UnwrapJsonString(body)?.Trim();
        // Null, empty, or longer than 160 characters after trimming means the server text is not
        // used.
        if (string.IsNullOrEmpty(text) || text.Length > MaxGuardReasonLength)
            return null;

        var first = text[0];
        if (first == '[' || first == '{')
            return null;

        if (text.Contains('\r') || text.Contains('\n'))
            return null;

        // Rejects text that looks like a .NET exception message or a stack-trace line.
        if (IsExceptionText(text))
            return null;

        return text;
    }

    static bool IsExceptionText(string text)
        => text.Contains("Exception", StringComparison.Ordinal) ||
           text.Contains("Object reference", StringComparison.Ordinal) ||
           text.Contains("   at ", StringComparison.Ordinal);

    static string? UnwrapJsonString(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
            return body;

        var trimmed = body.Trim();
        // Only a body wrapped in double quotes is decoded; anything else comes back as given.
        // Deserialize turns escapes such as \n into real characters, which the line-break check in
        // ServerMessage then catches.
        if (trimmed.Length < 2 || trimmed[0] != '"' || trimmed[^1] != '"')
            return body;

        try
        {
            return JsonSerializer.Deserialize<string>(trimmed) ?? body;
        }
        catch (JsonException)
        {
            return body;
        }
    }
}
