/*
 * Stores one AI assistant connection owned by a user: a token hash, a label and timestamps, with
 * derived checks for revocation, usability and ownership.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Cards.Documents;

[CardsAuthMatchUser("createdById")]
public class mcpConnector : TDocument
{
    [JsonIgnore]
    public override string DisplayDescription
        => !string.IsNullOrWhiteSpace(Label) ? Label : "AI assistant connection";

    string _tokenHash;
    public string TokenHash
    {
        get => _tokenHash;
        set => Set(ref _tokenHash, value);
    }

    string _label;
    public string Label
    {
        get => _label;
        set => Set(ref _label, value);
    }

    DateTimeOffset? _expiresOn;
    public DateTimeOffset? ExpiresOn
    {
        get => _expiresOn;
        set => Set(ref _expiresOn, value);
    }

    DateTimeOffset? _lastUsedOn;
    public DateTimeOffset? LastUsedOn
    {
        get => _lastUsedOn;
        set => Set(ref _lastUsedOn, value);
    }

    DateTimeOffset? _revokedOn;
    public DateTimeOffset? RevokedOn
    {
        get => _revokedOn;
        set => Set(ref _revokedOn, value);
    }

    int? _oauthGeneration;
    public int? OAuthGeneration
    {
        get => _oauthGeneration;
        set => Set(ref _oauthGeneration, value);
    }

    /// <summary>
    /// Any revocation date counts as revoked, whether it is past or future.
    /// </summary>
    [JsonIgnore]
    public bool IsRevoked => RevokedOn.HasValue;

    /// <summary>
    /// An unrevoked record with an expiry is usable while that expiry is later than the current UTC
    /// time. An unrevoked record without an expiry is usable. A revoked record is never usable.
    /// </summary>
    [JsonIgnore]
    public bool IsUsable => !IsRevoked && ExpiresOn is { } e ? e > DateTimeOffset.UtcNow : !IsRevoked;

    public bool BelongsTo(user owner)
    {
        // Ownership needs an active owner and a non-blank creator and company on this record. Both
        // ids must then match exactly under ordinal comparison.
        if (owner is null || !owner.IsActive)
            return false;
        if (string.IsNullOrWhiteSpace(createdById) || string.IsNullOrWhiteSpace(CompanyId))
            return false;
        return string.Equals(owner.Id, createdById, StringComparison.Ordinal)
            && string.Equals(owner.CompanyId, CompanyId, StringComparison.Ordinal);
    }
}
