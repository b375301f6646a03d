// Stand-in for the program's HTTP API server, written from the client's callers. This file: the SignalR relay
// 005 SignalRService talks to (negotiate -> {Url, AccessToken}; addToGroup / removeFromGroup with {GroupName};
// hub messages documentupdated / documentdeleted carrying the document JSON). After every save or delete the
// document goes to the users who joined one of its sync groups, named as 011 SyncGroupAttribute names them
// ("Group<>ParentId<>CompanyId", and the legacy name without the company). The groups of each document type
// are those its [SyncGroup] attributes declare in 011, copied here as a table (the server references none of
// the program's assemblies).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Dorririo.Api;

[Authorize]
public sealed class SyncHub : Hub;

public sealed class Relay
{
    // docType -> (group, parent id property or null); every one of them is company scoped.
    static readonly Dictionary<string, (string Group, string? Parent)[]> Groups = new()
    {
        ["BidCalculation"] = [("Bids", null)], ["bidLineItem"] = [("Bids", null)], ["bidPin"] = [("Bids", null)],
        ["bidSOV"] = [("Bids", null)], ["bidTemplate"] = [("Bids", null)], ["bidItem"] = [("Bids", null)],
        ["bid"] = [("Bids", null), ("Bids", "bidId")], ["bidNote"] = [("Bids", null), ("Bids", "bidId")],
        ["bidGroupTemplate"] = [("Bids", "bidId")], ["bidItemLink"] = [("Bids", "bidId")], ["bidNest"] = [("Bids", "bidId")],
        ["bidPart"] = [("Bids", "bidId")], ["bidPrice"] = [("Bids", "bidId")], ["oldBidDrawing"] = [("Bids", "bidId")],
        ["CardsNotification"] = [("Notifications", "UserId")], ["ClockOperation"] = [("ClockOperations", null)],
        ["Company"] = [("Companies", null)], ["DocumentGlue"] = [("DocumentGlue", null)],
        ["JobTypes"] = [("Jobs", null)], ["StandardJobRequirements"] = [("Jobs", null)], ["TaskItem"] = [("TaskItems", null)],
        ["Transmittal"] = [("JobInfo", "jobId"), ("Transmittals", null)], ["WeldingProcedure"] = [("WeldingProcedures", null)],
        ["WorkScope"] = [("WorkScopes", null)], ["business"] = [("Businesses", null)], ["customer"] = [("Customers", null)],
        ["vender"] = [("Vendors", null)], ["inventory"] = [("Inventory", null)], ["materialTestReport"] = [("Inventory", null)],
        ["assembly"] = [("JobTakeoff", "jobId")], ["drawing"] = [("JobTakeoff", "jobId")], ["part"] = [("JobTakeoff", "jobId")],
        ["partdef"] = [("JobTakeoff", "jobId")],
        ["billingWorksheet"] = [("Jobs", null), ("JobInfo", "jobId")], ["jobBilling"] = [("Jobs", null), ("JobInfo", "jobId")],
        ["jobNote"] = [("Jobs", null), ("JobInfo", "jobId")], ["jobRequirement"] = [("Jobs", null), ("JobInfo", "jobId")],
        ["jobSubmittal"] = [("Jobs", null), ("JobInfo", "jobId")],
        ["job"] = [("Jobs", null), ("JobInfo", "jobId"), ("JobTakeoff", "jobId")],
        ["jobExtra"] = [("Bids", "bidId"), ("Jobs", null), ("JobInfo", "jobId"), ("JobTakeoff", "jobId")],
        ["jobChangeOrder"] = [("JobInfo", "jobId")], ["jobSOV"] = [("JobInfo", "jobId")], ["sovGroup"] = [("JobInfo", "jobId")],
        ["sovLink"] = [("JobInfo", "jobId")], ["sovNest"] = [("JobInfo", "jobId")], ["sovPart"] = [("JobInfo", "jobId")],
        ["sovPrice"] = [("JobInfo", "jobId")], ["sovScope"] = [("JobInfo", "jobId")], ["jobGroup"] = [("JobGroup", "Id")],
        ["employee"] = [("Timecards", null), ("TimeTickets", null), ("Employees", null)],
        ["template"] = [("Timecards", null), ("TimeTickets", null), ("Employees", null)], ["timecard"] = [("Timecards", null)],
        ["poitem"] = [("PurchaseOrders", "number")], ["purchaseorder"] = [("PurchaseOrders", "number"), ("PurchaseOrders", null)],
        ["shipper"] = [("Shipping", null), ("Shipping", "number")], ["shipperitem"] = [("Shipping", "number")],
        ["workorder"] = [("WorkOrders", null), ("WorkOrders", "number")], ["workorderitem"] = [("WorkOrders", "number")],
    };

    // "company|group name" -> user ids that joined it.
    readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _members = new(StringComparer.Ordinal);
    readonly IHubContext<SyncHub> _hub;

    public Relay(IHubContext<SyncHub> hub, DocumentStore store)
    {
        _hub = hub;
        store.Changed += (company, doc, deleted) => _ = Broadcast(company, doc, deleted);
    }

    public static void Map(WebApplication app, RouteGroupBuilder api)
    {
        app.Services.GetRequiredService<Relay>();
        app.MapHub<SyncHub>("/hub").RequireAuthorization();
        api.MapPost("negotiate", (HttpContext ctx) =>
        {
            var token = ctx.Request.Headers.Authorization.ToString();
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token[7..].Trim();
            return ApiServer.Json(new JsonObject { ["Url"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/hub", ["AccessToken"] = token });
        });
        api.MapPost("addToGroup", async (HttpContext ctx, Relay relay) =>
        {
            if (DocumentStore.Str(await ctx.Body(), "GroupName") is not { Length: > 0 } name) return Results.BadRequest();
            relay._members.GetOrAdd(ctx.Caller().CompanyId + "|" + name, _ => new()).TryAdd(ctx.Caller().UserId, 0);
            return Results.Ok();
        });
        api.MapPost("removeFromGroup", async (HttpContext ctx, Relay relay) =>
        {
            if (DocumentStore.Str(await ctx.Body(), "GroupName") is not { Length: > 0 } name) return Results.BadRequest();
            if (relay._members.TryGetValue(ctx.Caller().CompanyId + "|" + name, out var users)) users.TryRemove(ctx.Caller().UserId, out _);
            return Results.Ok();
        });
    }

    /// <summary>The names a document is broadcast under, as SyncGroupBroadcastNames gives them.</summary>
    public static IEnumerable<string> GroupNames(JsonObject doc)
    {
        var type = DocumentStore.Str(doc, "docType") ?? "";
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (group, parent) in Groups.GetValueOrDefault(type) ?? [])
        {
            var parts = new List<string> { group };
            if (parent is not null && doc[parent] is JsonValue v && DocQuery.Text(v) is { Length: > 0 } id) parts.Add(id);
            if (DocumentStore.Str(doc, "CompanyId") is { Length: > 0 } company) parts.Add(company);
            names.Add(string.Join("<>", parts));
            if (parts.Count == 3) names.Add(parts[0] + "<>" + parts[1]);
        }
        return names;
    }

    async Task Broadcast(string company, JsonObject doc, bool deleted)
    {
        var users = GroupNames(doc).SelectMany(g => _members.TryGetValue(company + "|" + g, out var m) ? m.Keys : []).Distinct().ToList();
        if (users.Count > 0)
            await _hub.Clients.Users(users).SendAsync(deleted ? "documentdeleted" : "documentupdated", doc);
    }
}
