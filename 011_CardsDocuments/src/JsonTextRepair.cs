/*
 * Deserializes UTF-8 JSON, and if the first parse throws JsonException, it parses a rewritten text
 * instead. Repair makes a single pass over the text and tracks two things: whether it is inside a
 * string, and whether the previous character was a backslash. Inside strings it escapes raw
 * control characters. Outside strings it keeps whitespace, structural punctuation, number
 * characters and ASCII letters, and turns anything else into one space. String contents are
 * otherwise copied unchanged.
 */
using System;
using System.Text;
using System.Text.Json;

namespace Cards.Documents;

/// <summary>
/// Deserialize, but tolerant of malformed text: a raw control character
/// inside a string is escaped, and every character outside a string that
/// JSON does not allow there becomes one whitespace.</summary>
internal static class JsonTextRepair
{
    public static T Deserialize<T>(ReadOnlySpan<byte> utf8) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(utf8);
        }
        catch (JsonException)
        {
            var text = Encoding.UTF8.GetString(utf8);
            // If the repaired text is still invalid, this second call throws and the exception
            // reaches the caller.
            return JsonSerializer.Deserialize<T>(Repair(text));
        }
    }

    public static string Repair(string json)
    {
        var sb = new StringBuilder(json.Length + 32);
        var inString = false;
        var escaped = false;
        foreach (var c in json)
        {
            if (inString)
            {
                if (escaped)
                {
                    // A control character right after a backslash gets an added backslash and then
                    // its own escape. A backslash followed by a raw newline therefore becomes an
                    // escaped backslash followed by an escaped newline.
                    if (c < 0x20)
                    {
                        sb.Append('\\');
                        AppendEscapedControl(sb, c);
                    }
                    else
                    {
                        sb.Append(c);
                    }

                    escaped = false;
                    continue;
                }

                if (c == '\\')
                {
                    sb.Append(c);
                    escaped = true;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append(c);
                    inString = false;
                    continue;
                }

                if (c < 0x20)
                {
                    AppendEscapedControl(sb, c);
                    continue;
                }

                sb.Append(c);
                continue;
            }

            if (c == '"')
            {
                sb.Append(c);
                inString = true;
                continue;
            }

            // Letters are kept so that true, false and null survive. Other stray characters, such
            // as a semicolon between members, become a space.
            if (IsAllowedOutsideString(c))
            {
                sb.Append(c);
            }
            else
            {
                sb.Append(' ');
            }
        }

        return sb.ToString();
    }

    static bool IsAllowedOutsideString(char c)
    {
        if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
        {
            return true;
        }

        if (c == '{' || c == '}' || c == '[' || c == ']' || c == ',' || c == ':')
        {
            return true;
        }

        if (c == '-' || c == '+' || c == '.' || c == 'e' || c == 'E')
        {
            return true;
        }

        if (c >= '0' && c <= '9')
        {
            return true;
        }

        if (c >= 'a' && c <= 'z')
        {
            return true;
        }

        if (c >= 'A' && c <= 'Z')
        {
            return true;
        }

        return false;
    }

    static void AppendEscapedControl(StringBuilder sb, char c)
    {
        switch (c)
        {
            case '\n': sb.Append("\\n"); break;
            case '\r': sb.Append("\\r"); break;
            case '\t': sb.Append("\\t"); break;
            case '\b': sb.Append("\\b"); break;
            case '\f': sb.Append("\\f"); break;
            default: sb.Append("\\u").Append(((int)c).ToString("X4")); break;
        }
    }
}
