using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace Cards.Documents;

/// <summary>
/// Owner-only access for employees' <see cref="RemoteTimeTicket"/> documents,
/// plus the server-side decisions made when one is about to be written.
///
/// <para>
/// The owner is stamped from the authenticated identity and the role is checked on every verb,
/// so only the author of a ticket can see or change it.
/// </para>
/// </summary>
public static class RemoteTimeTicketAccess
{
    /// <summary>Property that holds a ticket's owner.</summary>
    public const string OwnerProperty = "OwnerUserId";

    /// <summary>The claim level that may create or modify a Remote Time Ticket.</summary>
    public const string RequiredLevel = Level.CreateModify;

    /// <summary>True when <paramref name="documentType"/> is <see cref="RemoteTimeTicket"/>.</summary>
    public static bool Governs(Type documentType)
        => documentType == typeof(RemoteTimeTicket);

    /// <summary>
    /// True when <paramref name="docType"/> names a <see cref="RemoteTimeTicket"/>.
    /// </summary>
    public static bool IsDocType(string docType)
        => string.Equals(docType, "RemoteTimeTicket", StringComparison.Ordinal);

    /// <summary>
    /// True when <paramref name="u"/> is an active, real user holding the RemoteTimeTickets role
    /// at the required level.
    /// <para>
    /// Deliberately <b>not</b> <see cref="CardsAuthorization.IsEditAuthorized"/>: the claim is read
    /// directly, with no bypass.
    /// </para>
    /// </summary>
    /// <param name="u">The user to test.</param>
    public static bool HasPermission(user u)
    {
        // Inactive, null or non-real users are refused before any claims are read.
        if (u is null || !u.IsActive || !userEX.IsReal(u))
        {
            return false;
        }

        // All three parts must match exactly and case-sensitively; a Create-only or Modify-only
        // level does not qualify, only Create/Modify.
        return userEX.GetClaims(u).Any(c =>
            ClaimNames.Role.Equals(c.Name, StringComparison.Ordinal)
            && "RemoteTimeTickets".Equals(c.Value, StringComparison.Ordinal)
            && RequiredLevel.Equals(c.Level, StringComparison.Ordinal));
    }

    /// <summary>
    /// Whether <paramref name="u"/> may see a Remote Time Ticket whose owner
    /// is <paramref name="ownerUserId"/>: they hold the role and are the author.
    /// </summary>
    /// <param name="u">The user to test.</param>
    /// <param name="ownerUserId">The ticket's owner.</param>
    public static bool CanRead(user u, string ownerUserId)
        => HasPermission(u)
        && !string.IsNullOrEmpty(ownerUserId)
        && ownerUserId == u.Id;

    /// <summary>
    /// Whether <paramref name="u"/> may create or modify a Remote Time Ticket owned by
    /// <paramref name="ownerUserId"/>. A new document has no owner until the server stamps one, so it
    /// is accepted only when the caller holds the role.
    /// </summary>
    /// <param name="u">The user to test.</param>
    /// <param name="ownerUserId">The proposed owner, or empty for a new document.</param>
    public static bool CanWrite(user u, string ownerUserId)
        => HasPermission(u)
        && (string.IsNullOrEmpty(ownerUserId) || ownerUserId == u.Id);

    /// <summary>
    /// Stamp the verified owner onto <paramref name="ticket"/>, overwriting whatever the client claimed.
    /// Ownership is decided from the authenticated identity and never from a field the client may supply.
    /// </summary>
    /// <param name="u">The authenticated author.</param>
    /// <param name="ticket">The ticket about to be persisted.</param>
    public static void Stamp(user u, RemoteTimeTicket ticket)
    {
        // Throws rather than returning, so callers must check permission before stamping.
        ArgumentNullException.ThrowIfNull(u);
        ArgumentNullException.ThrowIfNull(ticket);

        // Overwrites whatever the client sent, so ownership always comes from the authenticated
        // user.
        ticket.OwnerUserId = u.Id;
        // A user with no EmployeeId stamps an empty id, which ContentError then compares entries
        // against.
        ticket.OwnerEmployeeId = u.EmployeeId ?? string.Empty;
    }

    /// <summary>
    /// Validate and stamp a ticket about to be written.
    /// </summary>
    /// <param name="u">The authenticated author.</param>
    /// <param name="ticket">The incoming ticket.</param>
    /// <param name="storedOwnerUserId">
    /// The owner of the stored document being replaced, or <c>null</c> when this is not an update
    /// (create).
    /// </param>
    /// <returns>
    /// <c>true</c> when the write may proceed and <paramref name="ticket"/> now carries the owner;
    /// <c>false</c> when the caller must not write it (no role, or the document is not theirs).
    /// </returns>
    public static bool PrepareWrite(user u, RemoteTimeTicket ticket, string storedOwnerUserId)
    {
        // Role check first; a caller without the role is refused even on a create.
        if (u is null || ticket is null || !HasPermission(u))
        {
            return false;
        }

        // An update is allowed only over the caller's own stored ticket; an empty stored owner
        // (never stamped) also fails here.
        if (storedOwnerUserId is not null && storedOwnerUserId != u.Id)
        {
            return false;
        }

        // The client-sent owner must be empty or the caller; a ticket claiming another owner is
        // refused even though Stamp would overwrite it.
        if (!CanWrite(u, ticket.OwnerUserId))
        {
            return false;
        }

        // Stamping happens only after every check passes, so a refused ticket is left unchanged.
        Stamp(u, ticket);
        return true;
    }

    /// <summary>
    /// Interpret the repository's read of an existing stored ticket for a write decision.
    /// <c>404</c> identifies a create; every other outcome is weighed rather than trusted.
    /// </summary>
    /// <param name="status">The repository's HTTP status.</param>
    /// <param name="content">The response body, or <see langword="null"/> when there is none.</param>
    public static StoredRemoteTicket ReadStored(HttpStatusCode status, Stream content)
    {
        // Only 404 means create; treating other failures as create would let a write replace a
        // ticket whose owner was never checked.
        if (status == HttpStatusCode.NotFound)
        {
            // The only status that establishes "no stored document": this really is a create.
            return StoredRemoteTicket.New;
        }

        // Any non-2xx other than 404 fails closed; IsTransient decides between retry and final
        // refusal.
        if ((int)status < 200 || (int)status > 299)
        {
            return StoredRemoteTicket.Unreadable(
                $"the stored ticket could not be read (status {(int)status})",
                transient: IsTransient(status));
        }

        // A success with no body cannot prove an owner, so it is refused for good.
        if (content is null)
        {
            return StoredRemoteTicket.Unreadable("the stored ticket had no content", transient: false);
        }

        try
        {
            using JsonDocument doc = JsonDocument.Parse(content);
            // A JSON array or scalar at the root has no owner property to read.
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                return StoredRemoteTicket.Unreadable("the stored document is not an object", transient: false);
            }

            string docType = DocTypeOf(doc);
            // An id that resolves to some other document type must not be overwritten through the
            // ticket path.
            if (!IsDocType(docType))
            {
                return StoredRemoteTicket.Unreadable(
                    $"the stored document is a {(docType.Length == 0 ? "document with no docType" : docType)}, " +
                    "not a RemoteTimeTicket",
                    transient: false);
            }

            // A missing owner becomes empty, not null, so it reads as an existing, unstamped
            // document and cannot be mistaken for a create.
            return StoredRemoteTicket.Owned(OwnerOf(doc) ?? string.Empty, ETagOf(doc));
        }
        catch (JsonException)
        {
            // Only JsonException is caught; other stream failures propagate to the caller.
            return StoredRemoteTicket.Unreadable(
                "the stored document is not valid JSON",
                transient: false);
        }
    }

    /// <summary>
    /// Whether a read-failure status should be reported as a <b>transient</b> denial (503, retry)
    /// rather than a final one (403).
    /// <para>
    /// A real outage must not masquerade as "you do not own this" to a legitimate author.
    /// </para>
    /// </summary>
    /// <param name="status">The status to classify.</param>
    public static bool IsTransient(HttpStatusCode status)
        => status is HttpStatusCode.RequestTimeout
            or HttpStatusCode.TooManyRequests
            or >= HttpStatusCode.InternalServerError;

    /// <summary>
    /// The complete server-side decision for a ticket write: prepare it (role, ownership, stamping),
    /// check its content, and name the refusal that fits each reason.
    /// </summary>
    /// <param name="u">The authenticated author.</param>
    /// <param name="ticket">The incoming ticket.</param>
    /// <param name="stored">What is already stored under the ticket's identity.</param>
    /// <returns>The verdict.</returns>
    public static RemoteWriteDecision Decide(user u, RemoteTimeTicket ticket, StoredRemoteTicket stored)
    {
        // Only ticket is checked here; a null user reaches PrepareWrite and is refused there.
        ArgumentNullException.ThrowIfNull(ticket);

        // A transient (5xx/timeout) read refuses retriably. It must not masquerade as
        // "you do not own this" - a real outage would be reported to a legitimate author as a
        // permanent 403 on their ticket.
        if (!stored.IsReadable)
        {
            // The storage failure is handled before ownership, so an outage answers 503 and not
            // the 403 for a ticket that is not yours.
            return stored.Transient
                ? RemoteWriteDecision.Refuse(
                    HttpStatusCode.ServiceUnavailable,
                    $"Time ticket not saved: {stored.Reason}. Try again.")
                : RemoteWriteDecision.Refuse(
                    HttpStatusCode.Forbidden,
                    $"Time ticket not saved: {stored.Reason}.");
        }

        // Passes the stored owner, which is null for a create, so PrepareWrite can tell create
        // from update.
        if (!PrepareWrite(u, ticket, stored.OwnerUserId))
        {
            return RemoteWriteDecision.Refuse(
                HttpStatusCode.Forbidden,
                "Time ticket not saved: it is not yours.");
        }

        // Content is checked after stamping, so OwnerEmployeeId is the server's value when entries
        // are compared.
        string contentError = ContentError(ticket);
        if (contentError is not null)
        {
            return RemoteWriteDecision.Refuse(
                HttpStatusCode.BadRequest,
                $"Time ticket not saved: {contentError}.");
        }

        return RemoteWriteDecision.Allow;
    }

    /// <summary>
    /// Decide whether <paramref name="u"/> may delete the stored ticket described by
    /// <paramref name="stored"/>.
    /// </summary>
    /// <param name="u">The authenticated requester.</param>
    /// <param name="stored">What is stored under the ticket's identity.</param>
    public static RemoteWriteDecision DecideDelete(user u, StoredRemoteTicket stored)
    {
        // The role is checked before the storage read result, so a user without the role learns
        // nothing about whether the ticket exists.
        if (!HasPermission(u))
        {
            return RemoteWriteDecision.Refuse(
                HttpStatusCode.Forbidden,
                "Time ticket not deleted: you do not have the Remote Time Ticket permission.");
        }

        if (!stored.IsReadable)
        {
            return stored.Transient
                ? RemoteWriteDecision.Refuse(
                    HttpStatusCode.ServiceUnavailable,
                    $"Time ticket not deleted: {stored.Reason}. Try again.")
                : RemoteWriteDecision.Refuse(
                    HttpStatusCode.Forbidden,
                    $"Time ticket not deleted: {stored.Reason}.");
        }

        // Deleting a missing ticket succeeds, so a repeated delete is not an error.
        if (stored.IsNew)
        {
            // No document exists, so there is nothing to protect.
            return RemoteWriteDecision.Allow;
        }

        // Reuse the same read predicate: write does NOT imply read.
        if (!CanRead(u, stored.OwnerUserId))
        {
            // An unstamped stored ticket (empty owner) fails CanRead, so it cannot be deleted
            // here.
            return RemoteWriteDecision.Refuse(
                HttpStatusCode.Forbidden,
                "Time ticket not deleted: it is not yours.");
        }

        return RemoteWriteDecision.Allow;
    }

    /// <summary>
    /// What is wrong with a ticket's content, or <c>null</c> when the content itself is sound.
    /// Ownership is not judged here.
    /// </summary>
    /// <param name="ticket">The ticket as it would be written.</param>
    public static string ContentError(RemoteTimeTicket ticket)
    {
        ArgumentNullException.ThrowIfNull(ticket);

        // Week rules run first; their message wins over an entry mismatch.
        string weekError = TimeTicketWeek.Validate(ticket);
        if (weekError is not null)
        {
            return weekError;
        }

        string owner = ticket.OwnerEmployeeId ?? string.Empty;
        // Iterates a snapshot copy of the entries.
        foreach (TimeTicketEnrty entry in ticket.EmployeeTickets.ToList())
        {
            // Null entries are skipped rather than rejected.
            if (entry is null)
            {
                continue;
            }

            // Every entry is the author's own time, so the whole document carries one identity.
            if (!string.Equals(entry.EmployeeId ?? string.Empty, owner, StringComparison.Ordinal))
            {
                // Null and empty EmployeeId compare equal, so with no owner employee id, entries
                // with no id pass.
                return "every entry must be your own time";
            }
        }

        return null;
    }

    /// <summary>
    /// Whether a serialized Remote Time Ticket belongs to <paramref name="u"/>. A document without
    /// a docType is accepted when its owner matches.
    /// </summary>
    public static bool OwnsJson(user u, JsonDocument doc)
    {
        // Ownership is checked first; a document with no string OwnerUserId never passes.
        if (!CanRead(u, OwnerOf(doc)))
        {
            return false;
        }

        string docType = DocTypeOf(doc);
        // A document whose docType names another type is rejected even when the owner matches.
        return IsDocType(docType) || docType.Length == 0;
    }

    /// <summary>Read <c>OwnerUserId</c> from a serialized document, or <c>null</c> when it is absent.</summary>
    public static string OwnerOf(JsonDocument doc)
    {
        // A null document yields no owner, which CanRead then refuses.
        if (doc is null)
        {
            return null;
        }

        // A non-string owner, such as a number, counts as absent.
        return doc.RootElement.TryGetProperty(OwnerProperty, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    /// <summary>
    /// Assumes a non-null document; only reached after a successful parse.
    /// </summary>
    private static string ETagOf(JsonDocument doc)
        => doc.RootElement.TryGetProperty("_etag", out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// A missing, non-string or null docType comes back as empty, never null, so callers can test
    /// Length.
    /// </summary>
    private static string DocTypeOf(JsonDocument doc)
        => doc is not null
            && doc.RootElement.TryGetProperty("docType", out JsonElement value)
            && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? string.Empty
            : string.Empty;

    /// <summary>
    /// Keep only the serialized rows whose owner is <paramref name="u"/>. A row with no recognisable
    /// owner is dropped, because "readable" has to be proven rather than assumed.
    /// </summary>
    /// <param name="u">The requesting user.</param>
    /// <param name="items">The serialized result set.</param>
    public static IList<JsonDocument> OwnedOnly(user u, IList<JsonDocument> items)
    {
        // An empty input list is returned as is; null becomes a new empty list.
        if (items is null || items.Count == 0)
        {
            return items ?? new List<JsonDocument>();
        }

        return items.Where(doc => OwnsJson(u, doc)).ToList();
    }

    /// <summary>
    /// Confine a query to the requester's own Remote Time Tickets and report whether the query is
    /// enforceable. A non-ticket query is passed through untouched.
    /// </summary>
    /// <param name="u">The requesting user.</param>
    /// <param name="parameters">The query about to be executed.</param>
    /// <returns>
    /// <c>true</c> when the query does not ask for a Remote Time Ticket or has been constrained to the
    /// caller's own tickets. <c>false</c> when it is a ticket query the server cannot safely
    /// constrain - the caller must refuse it rather than run it unconfined.
    /// </returns>
    public static bool TryConstrainQuery(user u, DynamicQueryParameters parameters)
    {
        // Queries for other document types are not touched; the ordinal match means a different
        // casing is not treated as a ticket query.
        if (parameters is null || !IsDocType(parameters.DocType))
        {
            return true;
        }

        // A caller may discover that a ticket exists only if the server lets them ask this question
        // about their own. Without permission or identity there is nothing safe to ask.
        if (!HasPermission(u) || string.IsNullOrEmpty(u.Id))
        {
            return false;
        }

        // An OR group cannot be tightened by appending an AND predicate: the last union group would
        // still match outside the caller's ticket. Refuse any join until the grid can be bounded exactly.
        if (parameters.Joins?.Count > 0)
        {
            // Refused outright rather than rewritten, since no single appended filter could bound
            // every join.
            return false;
        }

        // Any OR term could widen past the owner filter, so such queries are refused.
        if (parameters.PropertiesAndValues?.Any(p => p.OperationType == OperationType.Or) == true)
        {
            return false;
        }

        // Any caller-supplied OwnerUserId predicate is stripped and replaced with one derived
        // from the authenticated identity.
        parameters.PropertiesAndValues ??= new List<QueryPropertyValue>();
        // Removing first keeps a client filter such as OwnerUserId equal to another id from being
        // combined with the server's.
        parameters.PropertiesAndValues.RemoveAll(
            p => OwnerProperty.Equals(p.PropertyName, StringComparison.Ordinal));
        // The owner filter is appended with Equals against the authenticated id only.
        parameters.AddString(OwnerProperty, u.Id, OperationType.Equals);

        // A projected query must still return OwnerUserId, or OwnedOnly would drop every row; an
        // empty selection already returns all fields.
        if (parameters.SelectProperties?.Count > 0
            && !parameters.SelectProperties.Contains(OwnerProperty))
        {
            parameters.SelectProperties.Add(OwnerProperty);
        }

        return true;
    }
}

/// <summary>
/// What the repository said when asked for the currently stored version of a ticket being saved.
/// Exists because every member is load-bearing and they must travel together: a bare
/// <c>string OwnerUserId</c> cannot say whether it is empty because this is a create or because the
/// read failed, and collapsing those two is exactly the fault this type exists to prevent.
/// </summary>
public readonly record struct StoredRemoteTicket(bool IsReadable, string OwnerUserId, string Reason, bool Transient)
{
    /// <summary>
    /// Whether the stored state could be determined. <c>false</c> covers every failed read,
    /// and the save must then fail closed.
    /// </summary>
    public bool IsReadable { get; init; } = IsReadable;

    /// <summary>
    /// The stored owner. <c>null</c> when no document exists or <see cref="IsReadable"/> is <c>false</c>,
    /// and distinct from empty besides: empty means the document exists but was never stamped.
    /// </summary>
    public string OwnerUserId { get; init; } = OwnerUserId;

    /// <summary>Why the read did not yield a document. <c>null</c> when <see cref="IsReadable"/>.</summary>
    public string Reason { get; init; } = Reason;

    /// <summary>Whether the read failure was transient (5xx/timeout) rather than a final forbidden.</summary>
    public bool Transient { get; init; } = Transient;

    /// <summary>The stored optimistic-concurrency token, when one was read.</summary>
    public string ETag { get; init; }

    /// <summary>True when no document exists, which is the only state that genuinely means "create".</summary>
    public bool IsNew => IsReadable && OwnerUserId is null;

    /// <summary>A verified, ownerless create.</summary>
    public static StoredRemoteTicket New
    {
        // OwnerUserId null with IsReadable true is exactly what IsNew tests.
        get => new() { IsReadable = true, OwnerUserId = null, Reason = null, Transient = false };
    }

    /// <summary>A stored document with a known owner.</summary>
    public static StoredRemoteTicket Owned(string ownerUserId, string etag = null)
        => new() { IsReadable = true, OwnerUserId = ownerUserId ?? string.Empty, Reason = null, Transient = false, ETag = etag };

    /// <summary>
    /// The document could not be inspected. <paramref name="transient"/> separates a retryable outage
    /// from a stored document with no recognisable owner, which can never be written over and there-
    /// fore surfaces as a final denial.
    /// </summary>
    public static StoredRemoteTicket Unreadable(string reason, bool transient)
        => new() { IsReadable = false, OwnerUserId = null, Reason = reason, Transient = transient, ETag = null };
}

/// <summary>
/// The verdict of the server-side validation for a Remote Time Ticket about to be written.
/// </summary>
public readonly record struct RemoteWriteDecision(bool Allowed, System.Net.HttpStatusCode Status, string Message)
{
    /// <summary>Whether the write may proceed.</summary>
    public bool Allowed { get; init; } = Allowed;

    /// <summary>The HTTP status to answer with when it may not, so the user sees a real message.</summary>
    public System.Net.HttpStatusCode Status { get; init; } = Status;

    /// <summary>The human-readable reason.</summary>
    public string Message { get; init; } = Message;

    /// <summary>The verdict that lets the write through unchanged.</summary>
    public static RemoteWriteDecision Allow => new()
    {
        Allowed = true,
        Status = System.Net.HttpStatusCode.OK,
        Message = null,
    };

    /// <summary>A refusal carrying the <paramref name="status"/> and <paramref name="message"/> to report.</summary>
    public static RemoteWriteDecision Refuse(System.Net.HttpStatusCode status, string message)
        => new() { Allowed = false, Status = status, Message = message };
}
