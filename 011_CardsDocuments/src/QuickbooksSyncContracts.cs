/*
 * Data contracts for connecting to an accounting service over OAuth and syncing its invoices. They
 * cover an authorize response with sign-in URL and state, a completion request carrying code,
 * realm and state, a connection status report, a token seeding request, and an invoice sync
 * request with its result. Result properties marked JsonIgnore stay out of System.Text.Json
 * output, so only counts, messages and unmatched invoices are serialized.
 */
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class QuickbooksAuthorizeResponse
{
    /// <summary>
    /// URL for confidential OAuth sign-in (callback on FunctionApp; tokens stay server-side).
    /// </summary>
    public required string AuthorizeUrl { get; set; }
    public required string State { get; set; }
    /// <summary>
    /// Defaults to "sandbox" unless the caller sets another value.
    /// </summary>
    public string Environment { get; set; } = "sandbox";
}

public class QuickbooksConnectionStatus
{
    public bool IsConfigured { get; set; }
    public bool IsConnected { get; set; }
    public string? RealmId { get; set; }
    public string? CompanyName { get; set; }
    public string? ConnectedByEmail { get; set; }
    public DateTimeOffset? ConnectedOn { get; set; }
    public DateTimeOffset? LastSyncAt { get; set; }
    public DateTimeOffset? RefreshTokenExpiresAt { get; set; }
    public DateTimeOffset? RefreshTokenHardExpiresAt { get; set; }
    public bool RefreshTokenHardExpiryWarning { get; set; }
    public bool NeedsReconnect { get; set; }
    public string? ReconnectReason { get; set; }
    /// <summary>
    /// Starts as an empty list, so failures can be added without a null check.
    /// </summary>
    public List<string> SyncFailures { get; set; } = new();
    public string Environment { get; set; } = "sandbox";
    public string RecommendedFlow { get; set; } = "FunctionApp confidential OAuth callback (desktop opens browser; tokens stay server-side).";
}

public class QuickbooksCompleteAuthRequest
{
    public required string Code { get; set; }
    public required string RealmId { get; set; }
    public required string State { get; set; }
}

public class QuickbooksSyncInvoicesRequest
{
    /// <summary>
    /// Both bounds are nullable, so either end of the date range may be left open.
    /// </summary>
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public bool OverwriteExisting { get; set; }
    public int MaxResults { get; set; }
}

public class QuickbooksSyncInvoicesResult
{
    public int Fetched { get; set; }
    public int Imported { get; set; }
    public int Updated { get; set; }
    public int Skipped { get; set; }
    public int Unmatched { get; set; }
    public int Failed { get; set; }
    [JsonIgnore]
    public bool BackfillRan { get; set; }
    /// <summary>
    /// Lists start empty, so the sync can append messages and unmatched invoices without null
    /// checks.
    /// </summary>
    public List<string> Messages { get; set; } = new();
    public List<QuickbooksUnmatchedInvoice> UnmatchedInvoices { get; set; } = new();
    [JsonIgnore]
    public List<string> SavedInvoiceIds { get; set; } = new();
    [JsonIgnore]
    public List<QuickbooksInvoiceFault> FailedAttempts { get; set; } = new();
    [JsonIgnore]
    public List<string> BackfillFailureIds { get; set; } = new();
}

public class QuickbooksInvoiceFault
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string InvoiceId { get; set; } = "";
    public int StatusCode { get; set; }
}

public class QuickbooksUnmatchedInvoice
{
    public string? QuickbooksInvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? CustomerName { get; set; }
    /// <summary>
    /// Not nullable, so an unset amount reads as 0.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime? DateBilled { get; set; }
    public string? Hint { get; set; }
}

public class QuickbooksSeedTokensRequest
{
    public required string RealmId { get; set; }
    public required string RefreshToken { get; set; }
    public string? AccessToken { get; set; }
    public string? CompanyName { get; set; }
    /// <summary>
    /// Lifetimes in seconds; null when the caller does not supply them.
    /// </summary>
    public long? AccessTokenExpiresInSeconds { get; set; }
    public long? RefreshTokenExpiresInSeconds { get; set; }
}
