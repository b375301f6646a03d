/*
 * Stores the state of one QuickBooks connection: the realm and company, encrypted tokens with
 * their expiry times, sync and backfill timestamps, who connected it, reconnect flags, refresh
 * lock fields and a list of failed invoices. Each stored property writes through Set. In this
 * class, only DisplayDescription and the null guards on FailedInvoices hold any logic.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class quickbooksConnection : TDocument
{
    string _realmId;
    public string RealmId
    {
        get => _realmId;
        set => Set(ref _realmId, value);
    }

    string _companyName;
    public string CompanyName
    {
        get => _companyName;
        set => Set(ref _companyName, value);
    }

    /// <summary>
    /// The token values are stored as given; no encryption or decryption happens in this class.
    /// </summary>
    string _encryptedRefreshToken;
    public string EncryptedRefreshToken
    {
        get => _encryptedRefreshToken;
        set => Set(ref _encryptedRefreshToken, value);
    }

    string _encryptedAccessToken;
    public string EncryptedAccessToken
    {
        get => _encryptedAccessToken;
        set => Set(ref _encryptedAccessToken, value);
    }

    DateTimeOffset? _accessTokenExpiresAt;
    public DateTimeOffset? AccessTokenExpiresAt
    {
        get => _accessTokenExpiresAt;
        set => Set(ref _accessTokenExpiresAt, value);
    }

    DateTimeOffset? _refreshTokenExpiresAt;
    public DateTimeOffset? RefreshTokenExpiresAt
    {
        get => _refreshTokenExpiresAt;
        set => Set(ref _refreshTokenExpiresAt, value);
    }

    /// <summary>
    /// Three separate expiry times are kept: one for the access token and two for the refresh
    /// token.
    /// </summary>
    DateTimeOffset? _refreshTokenHardExpiresAt;
    public DateTimeOffset? RefreshTokenHardExpiresAt
    {
        get => _refreshTokenHardExpiresAt;
        set => Set(ref _refreshTokenHardExpiresAt, value);
    }

    DateTimeOffset? _connectedOn;
    public DateTimeOffset? ConnectedOn
    {
        get => _connectedOn;
        set => Set(ref _connectedOn, value);
    }

    DateTimeOffset? _lastSyncAt;
    public DateTimeOffset? LastSyncAt
    {
        get => _lastSyncAt;
        set => Set(ref _lastSyncAt, value);
    }

    DateTimeOffset? _balanceBackfilledAt;
    public DateTimeOffset? BalanceBackfilledAt
    {
        get => _balanceBackfilledAt;
        set => Set(ref _balanceBackfilledAt, value);
    }

    string _connectedByUserId;
    public string ConnectedByUserId
    {
        get => _connectedByUserId;
        set => Set(ref _connectedByUserId, value);
    }

    string _connectedByEmail;
    public string ConnectedByEmail
    {
        get => _connectedByEmail;
        set => Set(ref _connectedByEmail, value);
    }

    bool _isConnected;
    public bool IsConnected
    {
        get => _isConnected;
        set => Set(ref _isConnected, value);
    }

    bool _needsReconnect;
    public bool NeedsReconnect
    {
        get => _needsReconnect;
        set => Set(ref _needsReconnect, value);
    }

    string _reconnectReason;
    public string ReconnectReason
    {
        get => _reconnectReason;
        set => Set(ref _reconnectReason, value);
    }

    /// <summary>
    /// The lock time and owner are only stored here; nothing in this class checks or expires them.
    /// </summary>
    DateTimeOffset? _refreshLockUntil;
    public DateTimeOffset? RefreshLockUntil
    {
        get => _refreshLockUntil;
        set => Set(ref _refreshLockUntil, value);
    }

    string _refreshLockOwner;
    public string RefreshLockOwner
    {
        get => _refreshLockOwner;
        set => Set(ref _refreshLockOwner, value);
    }

    List<quickbooksInvoiceFailure> _failedInvoices = new List<quickbooksInvoiceFailure>();
    public List<quickbooksInvoiceFailure> FailedInvoices
    {
        // Null is never returned: the getter recreates the list if the field is null, and the
        // setter replaces null with an empty list.
        get => _failedInvoices ?? (_failedInvoices = new List<quickbooksInvoiceFailure>());
        set => Set(ref _failedInvoices, value ?? new List<quickbooksInvoiceFailure>());
    }

    /// <summary>
    /// A connection with CompanyName "Shop One" shows "QuickBooks (Shop One)". Without a company
    /// name, the RealmId appears instead, and a disconnected record shows the fixed text.
    /// </summary>
    [JsonIgnore]
    public override string DisplayDescription
        => IsConnected ? $"QuickBooks ({CompanyName ?? RealmId})" : "QuickBooks (not connected)";
}

/// <summary>
/// One failed invoice entry: the invoice id, which is empty by default, plus an attempt count and a
/// status code that both start at 0.
/// </summary>
public class quickbooksInvoiceFailure
{
    public string InvoiceId { get; set; } = "";
    public int Attempts { get; set; }
    public int StatusCode { get; set; }
}
