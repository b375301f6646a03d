/*
 * Plain data shapes for JSON returned by the backend's Graph endpoints and user lookups: teams,
 * channels, messages with sender addresses, attachments and users. Each property binds to a fixed
 * camelCase JSON name. Every property is nullable, so a field missing from a response stays null
 * instead of failing deserialization.
 */
using System.Text.Json.Serialization;

namespace Cards.Graph.Models;

public class Team
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }
}

public class Channel
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("webUrl")]
    public string? WebUrl { get; set; }
}

public class EmailAddress
{

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("address")]
    public string? Address { get; set; }
}

/// <summary>
/// Wraps an address object one level deep, matching the nested shape used by the message sender and
/// from fields.
/// </summary>
public class Recipient
{
    [JsonPropertyName("emailAddress")]
    public EmailAddress? EmailAddress { get; set; }
}

public class Message
{
    [JsonPropertyName("subject")]
    public string? Subject { get; set; }

    [JsonPropertyName("bodyPreview")]
    public string? BodyPreview { get; set; }

    [JsonPropertyName("webLink")]
    public string? WebLink { get; set; }

    [JsonPropertyName("sender")]
    public Recipient? Sender { get; set; }

    [JsonPropertyName("from")]
    public Recipient? From { get; set; }

    /// <summary>
    /// Read as a date-time with offset; a value in another format makes the whole deserialization
    /// throw.
    /// </summary>
    [JsonPropertyName("receivedDateTime")]
    public DateTimeOffset? ReceivedDateTime { get; set; }
}

public class Attachment
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("contentType")]
    public string? ContentType { get; set; }

    /// <summary>
    /// Nullable, so a missing size stays distinct from zero.
    /// </summary>
    [JsonPropertyName("size")]
    public int? Size { get; set; }
}

public class User
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("mail")]
    public string? Mail { get; set; }

    [JsonPropertyName("userPrincipalName")]
    public string? UserPrincipalName { get; set; }
}
