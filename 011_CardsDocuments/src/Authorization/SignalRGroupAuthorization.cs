/*
 * Decides whether a user may join or leave a SignalR group addressed by a name whose segments are
 * separated by "<>". ResolveAuthorizedGroupName checks the name's shape, kind and company, then
 * rebuilds the name through GroupSync. AuthorizeMembershipAsync adds a read check from
 * MayReadGroupAsync, for joins only. That check maps the group kind to a document type or, for
 * Notifications, to the caller's own id. Every refusal comes back as null rather than as an
 * exception.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;

namespace Cards.Documents.Authorization;

/// <summary>
/// Classifies SignalR group names before any caller may add itself to a name-addressed group. A group name
/// must belong to the caller's company, and joining a read group requires read access to the document type it carries.
/// </summary>
public static class SignalRGroupAuthorization {
    /// <summary>
    /// Maps the group kind, which is the first "&lt;&gt;" segment, to the document type a join
    /// needs read access to. Keys and lookups are ordinal, so "bids" does not match "Bids".
    /// </summary>
    public static IReadOnlyDictionary<string, string> GroupReadDocumentTypes { get; } =
        new Dictionary<string, string>(StringComparer.Ordinal) {
            ["Bids"] = "bid",
            ["Jobs"] = "job",
            ["JobInfo"] = "job",
            ["JobTakeoff"] = "drawing",
            ["JobGroup"] = "jobGroup",
            ["Customers"] = "customer",
            ["Businesses"] = "business",
            ["PurchaseOrders"] = "purchaseorder",
            ["Timecards"] = "timecard",
            ["TimeTickets"] = "TimeTicket",
            ["ClockOperations"] = "ClockOperation",
            ["Shipping"] = "shipper",
            ["Vendors"] = "vender",
            ["Employees"] = "employee",
            ["WorkOrders"] = "workorder",
            ["WeldingProcedures"] = "WeldingProcedure",
            ["Inventory"] = "inventory",
            ["Transmittals"] = "Transmittal",
            ["TaskItems"] = "TaskItem",
            ["WorkScopes"] = "WorkScope",
            ["DocumentGlue"] = "DocumentGlue"
        };

    /// <summary>
    /// Notifications is added because it has no document type here; its join rule is the caller's
    /// own id instead.
    /// </summary>
    private static HashSet<string> BuildKnownGroupKinds() =>
        new(GroupReadDocumentTypes.Keys, StringComparer.Ordinal) { "Notifications" };

    private static readonly HashSet<string> KnownGroupKinds = BuildKnownGroupKinds();

    /// <summary>
    /// Returns the requested name only when it has the form kind&lt;&gt;company or
    /// kind&lt;&gt;id&lt;&gt;company, its last segment equals the caller's company exactly, and
    /// GroupSync rebuilds the same string; otherwise returns null.
    /// </summary>
    public static string? ResolveAuthorizedGroupName(string? requestedFullName, string? companyId) {
        if (string.IsNullOrWhiteSpace(requestedFullName) || string.IsNullOrWhiteSpace(companyId))
            return null;
        var parts = requestedFullName.Split("<>");
        if (parts.Length is not (2 or 3) || !IsKnownGroupKind(parts[0]))
            return null;

        GroupSync candidate = new() { CompanyId = companyId };
        switch (parts.Length) {
            case 2:
                // Example: "Bids<>C1" with company "C1" becomes GroupId "Bids", while "Bids<>C2"
                // is refused here.
                if (!string.Equals(parts[1], companyId, StringComparison.Ordinal)) return null;
                candidate.GroupId = parts[0];
                candidate.IncludeCompanyId = true;
                break;
            case 3:
                if (!string.Equals(parts[2], companyId, StringComparison.Ordinal)) return null;
                candidate.GroupName = parts[0];
                candidate.GroupId = parts[1];
                candidate.IncludeCompanyId = true;
                break;
        }

        // This round trip rejects any name that parses but is not exactly what GroupSync produces
        // from these parts.
        var authorizedGroup = candidate.GetGroup();
        return string.Equals(authorizedGroup, requestedFullName, StringComparison.Ordinal) ? authorizedGroup : null;
    }

    public static async Task<string?> AuthorizeMembershipAsync(user? user, string? requestedFullName, bool add) {
        if (user is null) return null;
        var authorized = ResolveAuthorizedGroupName(requestedFullName, user.CompanyId);
        if (authorized is null) return null;
        // Leaving needs no read check, so a user who has lost read access can still be removed.
        if (!add) return authorized;
        return await MayReadGroupAsync(user, authorized) ? authorized : null;
    }

    private static bool IsKnownGroupKind(string kind) => !string.IsNullOrEmpty(kind) && KnownGroupKinds.Contains(kind);

    private static async Task<bool> MayReadGroupAsync(user user, string authorizedGroup) {
        var parts = authorizedGroup.Split("<>");
        if (parts.Length is not (2 or 3)) return false;
        var kind = parts[0];
        // Notifications has no entry in GroupReadDocumentTypes, so it must be handled before the
        // lookup below. Only the three-part form whose middle segment is the user's own id passes.
        if (string.Equals(kind, "Notifications", StringComparison.Ordinal))
            return parts.Length == 3 && !string.IsNullOrEmpty(parts[1]) && userEX.IsAuthenticated(user) &&
                   string.Equals(parts[1], user.Id, StringComparison.Ordinal);

        if (!GroupReadDocumentTypes.TryGetValue(kind, out var documentType))
            return false;

        return await CardsAuthorization.LoadAuthorized(user, documentType, false);
    }
}
