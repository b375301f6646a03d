// Stand-in for the program's HTTP API server, written from the client's callers. This file: the named routes
// of 010 (FunctionsService, BidFunctionService, JobFunctionService (FindJobs), UserDataService, NotificationService, SearchService, POService,
// InventoryService, Customer/Vendor/BusinessFunctionService, JobHoursService, JobWIPService,
// ImportBillingService, WeldingFunctionService, JobFunctionService, ShipperService, WorkScopeService,
// AttachmentService, DxReportService, PdfService, ComputerVersionService) and 008 ClockService and
// AutoCompleteService, each answered from the stored documents.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Dorririo.Api;

static class Endpoints
{
    static readonly string[] BidTree = ["bid", "bidPrice", "bidAlternate", "bidGroup", "bidPart", "bidNest", "bidItemLink", "bidLink", "bidNote", "bidDrawing", "bidAssembly"];
    static readonly string[] BidChildren = ["bidPrice", "bidGroup", "bidNest", "bidItemLink", "bidLink", "bidPart", "bidDrawing", "bidAssembly", "bidAlternate"];
    static readonly string[] BidDelete = [.. BidChildren, "bid", "bidPin", "bidNote", "bidSOV", "bidGroupTemplate", "bidTemplate", "bidLineItem"];

    static string S(JsonNode? n, string name) => DocumentStore.Str(n, name) ?? "";
    static bool Is(JsonNode? n, string name) => DocQuery.Bool(n?[name]) == true;
    static JsonArray Arr(IEnumerable<JsonNode> rows) => new(rows.Select(r => (JsonNode?)r).ToArray());
    static string Company(HttpContext ctx) => ctx.Caller().CompanyId;

    public static void Map(RouteGroupBuilder api)
    {
        MapNew(api);
        MapBids(api);
        MapUsers(api);
        MapMaterial(api);
        MapBusinesses(api);
        MapJobs(api);
        MapFiles(api);
        MapClock(api);
    }

    // ---- New skeletons and next numbers ---------------------------------------------------------------------

    /// <summary>A new, unsaved document of the type, stamped the way a save would be.</summary>
    static JsonObject Skeleton(string type, Caller c) => new()
    {
        ["id"] = $"{type}~{Guid.NewGuid()}", ["docType"] = type, ["CompanyId"] = c.CompanyId,
        ["createdBy"] = c.Email, ["createdById"] = c.UserId, ["createdOn"] = DateTime.UtcNow,
    };

    /// <summary>
    /// Takes the next number from the counter document (NextPONumber, NextWONumber, NextShipperNumber hold the last
    /// number given; NextJobNumber/NextBidNumber hold it per year), never below the highest number already stored.
    /// </summary>
    static long NextNumber(DocumentStore store, Caller c, string counterType, long highest, int? year)
    {
        var counter = store.OfType(c.CompanyId, counterType).FirstOrDefault(d => year is null || DocQuery.Num(d["year"]) == year)
            ?? Skeleton(counterType, c);
        var next = Math.Max((long)(DocQuery.Num(counter["number"]) ?? 0), highest) + 1;
        counter["number"] = next;
        if (year is not null) counter["year"] = year;
        store.Save(c.CompanyId, c, counter, true);
        return next;
    }

    static void MapNew(RouteGroupBuilder api)
    {
        // Orders: number is a long, counters hold the last number given.
        foreach (var (route, type, counter) in new[] { ("NewPurchaseOrder", "purchaseorder", "NextPONumber"), ("NewWorkOrder", "workorder", "NextWONumber"), ("NewShipper", "shipper", "NextShipperNumber") })
            api.MapGet(route, (HttpContext ctx, DocumentStore store) =>
            {
                var c = ctx.Caller();
                var highest = store.OfType(c.CompanyId, type).Select(d => (long)(DocQuery.Num(d["number"]) ?? 0)).DefaultIfEmpty(0).Max();
                var doc = Skeleton(type, c);
                doc["number"] = NextNumber(store, c, counter, highest, null);
                return ApiServer.Json(doc);
            });

        // Jobs are numbered yy-NNN (010 JobTester), bids yyNNN, both counted per year.
        api.MapGet("NewJob", (HttpContext ctx, DocumentStore store) => ApiServer.Json(NewYearly(ctx, store, "job", "NextJobNumber", "{0:00}-{1:000}")));
        api.MapGet("NewBid", (HttpContext ctx, DocumentStore store) => ApiServer.Json(NewYearly(ctx, store, "bid", "NextBidNumber", "{0:00}{1:000}")));

        api.MapGet("NewScope", (HttpContext ctx, DocumentStore store) =>
        {
            var c = ctx.Caller();
            var doc = Skeleton("WorkScope", c);
            var highest = store.OfType(c.CompanyId, "WorkScope").Select(w => DocQuery.Num(w["Number"]) ?? 0).DefaultIfEmpty(0).Max();
            doc["Number"] = (highest + 1).ToString(CultureInfo.InvariantCulture);
            doc["CreatedBy"] = new JsonObject { ["Id"] = c.UserId, ["Email"] = c.Email, ["DisplayName"] = c.DisplayName };
            return ApiServer.Json(doc);
        });
    }

    static JsonObject NewYearly(HttpContext ctx, DocumentStore store, string type, string counter, string format)
    {
        var c = ctx.Caller();
        var year = DateTime.Now.Year % 100;
        var prefix = string.Format(CultureInfo.InvariantCulture, format, year, 0)[..^3];
        var highest = store.OfType(c.CompanyId, type).Select(d => S(d, "number"))
            .Where(n => n.StartsWith(prefix, StringComparison.Ordinal) && n.Length >= prefix.Length + 3)
            .Select(n => long.TryParse(new string(n[prefix.Length..].TakeWhile(char.IsDigit).ToArray()), out var v) ? v : 0)
            .DefaultIfEmpty(0).Max();
        var doc = Skeleton(type, c);
        doc["number"] = string.Format(CultureInfo.InvariantCulture, format, year, NextNumber(store, c, counter, highest, year));
        return doc;
    }

    // ---- Bids ------------------------------------------------------------------------------------------------

    static void MapBids(RouteGroupBuilder api)
    {
        // LoadParameters{DocId, TimeStamp, TypeFilter}: the bid and the documents of its tree.
        api.MapPost("LoadBid", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var id = S(p, "DocId");
            var types = (p?["TypeFilter"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() is { Count: > 0 } f ? f : BidTree.ToHashSet<string?>();
            var since = DocQuery.Date(p?["TimeStamp"])?.ToUnixTimeSeconds();
            var rows = store.All(Company(ctx))
                .Where(d => S(d, "id") == id || S(d, "bidId") == id)
                .Where(d => types.Contains(S(d, "docType")))
                .Where(d => since is null || (DocQuery.Num(d["_ts"]) ?? 0) >= since);
            return ApiServer.Json(Arr(rows));
        });

        // The price and everything under it (documents carrying its priceId).
        api.MapPost("LoadBidPrice", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var id = S(p, "DocId");
            var types = (p?["TypeFilter"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() is { Count: > 0 } f ? f : BidChildren.ToHashSet<string?>();
            var rows = store.All(Company(ctx)).Where(d => (S(d, "id") == id || S(d, "priceId") == id) && types.Contains(S(d, "docType")));
            return ApiServer.Json(Arr(rows));
        });

        // Everything below one bid item, following parentId down.
        api.MapPost("GetBidChildren/{id}", (string id, HttpContext ctx, DocumentStore store) =>
        {
            var docs = store.All(Company(ctx)).Where(d => BidChildren.Contains(S(d, "docType"))).ToList();
            var found = new List<JsonObject>();
            var parents = new HashSet<string> { id };
            while (docs.Where(d => parents.Contains(S(d, "parentId")) && !found.Contains(d)).ToList() is { Count: > 0 } level)
            {
                found.AddRange(level);
                parents.UnionWith(level.Select(d => S(d, "id")));
            }
            return ApiServer.Json(Arr(found));
        });

        api.MapPost("LoadBids", async (HttpContext ctx, DocumentStore store) =>
        {
            var ids = (await ctx.Body())?["DocIds"]?.AsArray().Select(DocQuery.Text).ToHashSet() ?? [];
            return ApiServer.Json(Arr(store.OfType(Company(ctx), "bid").Where(b => ids.Contains(S(b, "id")))));
        });

        api.MapPost("BidExists/{number}", (string number, HttpContext ctx, DocumentStore store)
            => store.OfType(Company(ctx), "bid").Any(b => S(b, "number") == number) ? Results.Ok() : Results.NotFound());

        api.MapGet("BidId/{number}", (string number, HttpContext ctx, DocumentStore store)
            => store.OfType(Company(ctx), "bid").FirstOrDefault(b => S(b, "number") == number) is { } bid
                ? Results.Text(S(bid, "id")) : Results.NotFound());

        api.MapGet("BidPins", (HttpContext ctx, DocumentStore store)
            => ApiServer.Json(Arr(store.OfType(Company(ctx), "bidPin").Where(p => S(p, "userId") == ctx.Caller().UserId))));

        api.MapPost("DeleteBid/{id}", (string id, HttpContext ctx, DocumentStore store) =>
        {
            var company = Company(ctx);
            if (store.Get(company, id) is null) return Results.NotFound();
            foreach (var d in store.All(company).Where(d => BidDelete.Contains(S(d, "docType")) && (S(d, "id") == id || S(d, "bidId") == id)))
                store.Delete(company, S(d, "id"));
            return Results.Ok();
        });

        api.MapPost("JobBids", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            string jobId = S(p, "JobId"), jobNo = S(p, "JobNumber");
            var numbers = (p?["BidNumbers"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() ?? [];
            var rows = store.OfType(Company(ctx), "bid").Where(b =>
                (jobId != "" && S(b, "jobId") == jobId) || (jobNo != "" && (S(b, "jobNumber") == jobNo || S(b, "altnumber") == jobNo)) || numbers.Contains(S(b, "number")));
            return ApiServer.Json(Arr(rows));
        });

        // BidQueryParameters: each filled field narrows the bids (text fields by containment, dates by range).
        api.MapPost("FindBids", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var since = DocQuery.Date(p?["Timestamp"])?.ToUnixTimeSeconds();
            var rows = store.OfType(Company(ctx), "bid").Where(b =>
                Has(b, "number", S(p, "Number")) && Has(b, "name", S(p, "Name"))
                && (S(p, "Customer") == "" || Has(b, "customer.name", S(p, "Customer")) || Has(b, "customer.nickname", S(p, "Customer")))
                && (S(p, "Estimator") == "" || Has(b, "estimator.DisplayName", S(p, "Estimator")) || Has(b, "estimator.Email", S(p, "Estimator")))
                && (S(p, "Address") == "" || DocQuery.Path(b, "address")?.ToJsonString().Contains(S(p, "Address"), StringComparison.OrdinalIgnoreCase) == true)
                && InRange(b, "date", p?["Date"]) && InRange(b, "Received", p?["ReceivedDate"])
                && (p?["Status"] is not JsonValue st || DocQuery.Compare(b["Status"], st) == 0)
                && (!Is(p, "Active") || (!Is(b, "Complete") && !Is(b, "Void")))
                && (DocQuery.Num(p?["ActiveDays"]) is not { } days || DocQuery.Date(b["date"] ?? b["createdOn"]) >= DateTimeOffset.Now.AddDays(-(double)days))
                && (since is null || (DocQuery.Num(b["_ts"]) ?? 0) >= since));
            return ApiServer.Json(Arr(rows));
        });
    }

    /// <summary>True when the text is blank or the document's value at the path contains it (any case).</summary>
    static bool Has(JsonNode doc, string path, string text)
        => text == "" || DocQuery.Text(DocQuery.Path(doc, path))?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>011 DateRange on the wire (Start/End and its From/To/Exact forms); an empty range passes.</summary>
    static bool InRange(JsonNode doc, string path, JsonNode? range)
    {
        if (range is not JsonObject r) return true;
        var from = DocQuery.Date(r["From"]) ?? DocQuery.Date(r["Start"]);
        var to = DocQuery.Date(r["To"]) ?? DocQuery.Date(r["End"]);
        if (Is(r, "IsExact") && DocQuery.Date(r["Exact"]) is { } exact) (from, to) = (exact, exact);
        if (from is null && to is null) return true;
        if (DocQuery.Date(DocQuery.Path(doc, path)) is not { } v) return false;
        return (from is null || v.Date >= from.Value.Date) && (to is null || v.Date <= to.Value.Date);
    }

    // ---- Users, company, history, notifications, search ------------------------------------------------------

    /// <summary>The caller's user document, or the test account as 011 TestAuthUser builds it.</summary>
    static JsonObject Me(HttpContext ctx, DocumentStore store)
    {
        var c = ctx.Caller();
        if (store.OfType(c.CompanyId, "user").FirstOrDefault(u => S(u, "id") == c.UserId) is { } stored) return stored;
        var roles = (ctx.RequestServices.GetRequiredService<IConfiguration>()["DORRIRIO_TEST_ROLES"] ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var level = roles.Length == 0 ? "Read" : "Create/Modify";
        return new JsonObject
        {
            ["id"] = c.UserId, ["docType"] = "user", ["CompanyId"] = c.CompanyId, ["Email"] = c.Email, ["username"] = c.Email,
            ["DisplayName"] = c.DisplayName, ["IsActive"] = true, ["UserType"] = 0,
            ["Claims"] = new JsonArray(roles.Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(r => (JsonNode?)new JsonObject { ["Name"] = "Role", ["Value"] = r, ["Level"] = level }).ToArray()),
        };
    }

    static List<JsonObject> Users(HttpContext ctx, DocumentStore store)
    {
        var users = store.OfType(Company(ctx), "user");
        var me = Me(ctx, store);
        if (!users.Any(u => S(u, "id") == S(me, "id"))) users.Insert(0, me);
        return users;
    }

    static JsonNode Link(JsonObject u) => new JsonObject { ["Id"] = S(u, "id"), ["Email"] = u["Email"]?.DeepClone(), ["DisplayName"] = u["DisplayName"]?.DeepClone() };

    static void MapUsers(RouteGroupBuilder api)
    {
        api.MapGet("GetUser", (HttpContext ctx, DocumentStore store) => ApiServer.Json(Me(ctx, store)));
        api.MapGet("GetAllUsers", (HttpContext ctx, DocumentStore store) => ApiServer.Json(Arr(Users(ctx, store))));
        api.MapGet("GetUsers", (HttpContext ctx, DocumentStore store) => ApiServer.Json(Arr(Users(ctx, store).Select(Link))));
        api.MapGet("GetActiveUsers", (HttpContext ctx, DocumentStore store)
            => ApiServer.Json(Arr(Users(ctx, store).Where(u => DocQuery.Bool(u["IsActive"]) != false).Select(Link))));

        api.MapGet("GetCompany", (HttpContext ctx, DocumentStore store) =>
        {
            var c = ctx.Caller();
            var companies = store.OfType(c.CompanyId, "Company");
            var company = companies.FirstOrDefault(d => S(d, "id") == c.CompanyId) ?? companies.FirstOrDefault();
            if (company is null)
            {
                company = Skeleton("Company", c);
                company["id"] = c.CompanyId;
            }
            return ApiServer.Json(company);
        });

        api.MapGet("GetUserRecentHistory", (HttpContext ctx, DocumentStore store) =>
        {
            var c = ctx.Caller();
            var history = store.OfType(c.CompanyId, "UserRecentHistory").FirstOrDefault(h => S(h, "userId") == c.UserId);
            if (history is null)
            {
                history = Skeleton("UserRecentHistory", c);
                history["userId"] = c.UserId;
                history["RecentItems"] = new JsonArray();
            }
            return ApiServer.Json(history);
        });
        // The history always belongs to the caller.
        api.MapPost("SaveUserRecentHistory", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject doc) return ApiServer.Json(JsonValue.Create("The document could not be read."), 400);
            doc["userId"] = ctx.Caller().UserId;
            var (status, body) = store.Save(Company(ctx), ctx.Caller(), doc, false);
            return ApiServer.Json(body, status);
        });

        api.MapGet("GetMyNotifications", (HttpContext ctx, DocumentStore store)
            => ApiServer.Json(Arr(MyNotifications(ctx, store).OrderByDescending(n => DocQuery.Date(n["createdOn"]) ?? DateTimeOffset.MinValue).Take(100))));

        // NotificationReadRequest{Read, Ids}: only the caller's own notifications change.
        api.MapPost("SetNotificationsRead", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var read = Is(p, "Read");
            var ids = (p?["Ids"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() ?? [];
            var saved = new JsonArray();
            foreach (var n in MyNotifications(ctx, store).Where(n => ids.Contains(S(n, "id"))))
            {
                n["Read"] = read;
                if (store.Save(Company(ctx), ctx.Caller(), n, true).Body is { } s) saved.Add(s);
            }
            return ApiServer.Json(saved);
        });

        // SearchQuery{SearchText, ContinuationToken, Types, SearchIds} -> QueryResults{Items, HasMoreResults, ContinuationToken}.
        api.MapPost("HomeSearch", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var types = (p?["Types"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() ?? [];
            var ids = (p?["SearchIds"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() ?? [];
            var words = S(p, "SearchText").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rows = store.All(Company(ctx)).Where(d => types.Contains(S(d, "docType")));
            rows = ids.Count > 0 ? rows.Where(d => ids.Contains(S(d, "id")))
                 : rows.Where(d => words.Length > 0 && words.All(w => SearchText(d).Contains(w, StringComparison.OrdinalIgnoreCase)));
            var all = rows.OrderByDescending(d => DocQuery.Num(d["_ts"]) ?? 0).ToList();
            int start = int.TryParse(S(p, "ContinuationToken"), out var t) ? t : 0;
            bool more = all.Count > start + DocQuery.DefaultPageSize;
            return ApiServer.Json(new JsonObject
            {
                ["Items"] = Arr(all.Skip(start).Take(DocQuery.DefaultPageSize)), ["HasMoreResults"] = more,
                ["ContinuationToken"] = more ? (start + DocQuery.DefaultPageSize).ToString(CultureInfo.InvariantCulture) : null,
            });
        });
    }

    static IEnumerable<JsonObject> MyNotifications(HttpContext ctx, DocumentStore store)
        => store.OfType(Company(ctx), "CardsNotification").Where(n => S(n, "NotifyUserId") == ctx.Caller().UserId || DocumentStore.Str(n["Notify"], "Id") == ctx.Caller().UserId);

    /// <summary>The words a document is found by: its SearchWords when it keeps them, else all its text values.</summary>
    static string SearchText(JsonObject d)
    {
        if (d["SearchWords"] is JsonArray words) return string.Join(' ', words.Select(DocQuery.Text));
        var texts = new List<string>();
        void Walk(JsonNode? n)
        {
            switch (n)
            {
                case JsonObject o: foreach (var (k, v) in o) if (!k.StartsWith('_')) Walk(v); break;
                case JsonArray a: foreach (var v in a) Walk(v); break;
                case JsonValue v when DocQuery.Text(v) is { } s: texts.Add(s); break;
            }
        }
        Walk(d);
        return string.Join(' ', texts);
    }

    // ---- Material: inventory, PO items, POs --------------------------------------------------------------------

    /// <summary>011 MaterialQueryParameters over inventory/poitem documents.</summary>
    static bool MaterialMatches(JsonObject d, JsonNode? p)
    {
        var numbers = (p?["Numbers"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() ?? [];
        return Has(d, "type", S(p, "MaterialType")) && Has(d, "size", S(p, "MaterialSize")) && Has(d, "grade", S(p, "MaterialGrade"))
            && Has(d, "job", S(p, "Job")) && Has(d, "heatnumber", S(p, "HeatNumber"))
            && (S(p, "Number") == "" || DocQuery.Compare(d["number"], JsonValue.Create(S(p, "Number"))) == 0)
            && (numbers.Count == 0 || numbers.Contains(DocQuery.Text(d["number"])))
            && (S(p, "CutFromId") == "" || S(d, "cutFromId") == S(p, "CutFromId"))
            && (S(p, "MainId") == "" || S(d, "mainId") == S(p, "MainId"))
            && InRange(d, "receivedOn", p?["Date"]) && InRange(d, "cutOn", p?["CutDate"]);
    }

    static void MapMaterial(RouteGroupBuilder api)
    {
        // Cut asks for cut pieces; otherwise the stock still on hand (not cut, not scrapped).
        api.MapPost("FindInventory", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var cut = Is(p, "Cut");
            var rows = store.OfType(Company(ctx), "inventory").Where(d => MaterialMatches(d, p))
                .Where(d => cut ? d["cutOn"] is not null || Is(d, "IsCut") : d["cutOn"] is null && !Is(d, "scrapped"));
            return ApiServer.Json(Arr(rows));
        });
        api.MapPost("FindPOItems", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var type = S(p, "DocType") is { Length: > 0 } t ? t : "poitem";
            return ApiServer.Json(Arr(store.OfType(Company(ctx), type).Where(d => MaterialMatches(d, p))));
        });
        api.MapPost("FindShipperItems", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            return ApiServer.Json(Arr(store.OfType(Company(ctx), "shipperitem").Where(d => MaterialMatches(d, p))));
        });
        api.MapPost("GetPO", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            return ApiServer.Json(Arr(store.OfType(Company(ctx), "purchaseorder").Where(d => MaterialMatches(d, p))));
        });
    }

    // ---- Customers, vendors, merge --------------------------------------------------------------------------

    static bool IsCustomer(JsonObject d) => S(d, "docType") == "customer" || (S(d, "docType") == "business" && (Is(d, "IsCustomer") || S(d, "id").StartsWith("customer~")));
    static bool IsVendor(JsonObject d) => S(d, "docType") == "vender" || (S(d, "docType") == "business" && (Is(d, "IsVendor") || S(d, "id").StartsWith("vender~")));

    static void MapBusinesses(RouteGroupBuilder api)
    {
        api.MapGet("GetCustomers", (HttpContext ctx, DocumentStore store) => ApiServer.Json(Arr(store.All(Company(ctx)).Where(IsCustomer))));
        api.MapGet("GetVendors", (HttpContext ctx, DocumentStore store) => ApiServer.Json(Arr(store.All(Company(ctx)).Where(IsVendor))));
        api.MapGet("Customer/{id}", (string id, HttpContext ctx, DocumentStore store)
            => store.Get(Company(ctx), id) is { } d && IsCustomer(d) ? ApiServer.Json(d) : ApiServer.Json(null, 404));
        api.MapGet("Vendor/{id}", (string id, HttpContext ctx, DocumentStore store)
            => store.Get(Company(ctx), id) is { } d && IsVendor(d) ? ApiServer.Json(d) : ApiServer.Json(null, 404));

        // 008 AutoCompleteService: GET ...?search=text, matched by containment, any case.
        JsonNode Record(JsonObject b)
        {
            var a = b["Address"] as JsonObject ?? b["address"] as JsonObject;
            return new JsonObject
            {
                ["Id"] = S(b, "id"), ["Name"] = b["name"]?.DeepClone(), ["Nickname"] = b["nickname"]?.DeepClone(),
                ["address"] = a is null ? null : new JsonObject { ["address1"] = S(a, "address1"), ["address2"] = S(a, "address2"), ["city"] = S(a, "city"), ["state"] = S(a, "state"), ["zip"] = S(a, "zip") },
            };
        }
        IResult Businesses(HttpContext ctx, DocumentStore store, Func<JsonObject, bool> kind, string search)
            => ApiServer.Json(Arr(store.All(Company(ctx)).Where(kind).Where(b => Has(b, "name", search) || Has(b, "nickname", search))
                .OrderBy(b => S(b, "name"), StringComparer.OrdinalIgnoreCase).Select(Record)));
        api.MapGet("autocompletecustomer", (string? search, HttpContext ctx, DocumentStore store) => Businesses(ctx, store, IsCustomer, search ?? ""));
        api.MapGet("autocompletevendor", (string? search, HttpContext ctx, DocumentStore store) => Businesses(ctx, store, IsVendor, search ?? ""));
        api.MapGet("autocompleteuser", (string? search, HttpContext ctx, DocumentStore store)
            => ApiServer.Json(Arr(Users(ctx, store).Where(u => Has(u, "DisplayName", search ?? "") || Has(u, "Email", search ?? "")).Select(Link))));
        // Street addresses already written on stored documents.
        api.MapGet("StreetAutoComplete", (string? search, HttpContext ctx, DocumentStore store) =>
        {
            var found = new List<JsonNode>();
            void Walk(JsonNode? n)
            {
                if (n is JsonObject o)
                {
                    if (o.ContainsKey("address1") && Has(o, "address1", search ?? "") && S(o, "address1") != "")
                    {
                        var a = new JsonObject { ["address1"] = S(o, "address1"), ["address2"] = S(o, "address2"), ["city"] = S(o, "city"), ["state"] = S(o, "state"), ["zip"] = S(o, "zip") };
                        if (!found.Any(f => JsonNode.DeepEquals(f, a))) found.Add(a);
                    }
                    foreach (var (_, v) in o) Walk(v);
                }
                else if (n is JsonArray arr) foreach (var v in arr) Walk(v);
            }
            foreach (var d in store.All(Company(ctx))) Walk(d);
            return ApiServer.Json(Arr(found));
        });

        // BusinessMergeRequest{KeepId, OldId}: the references to the old record move to the kept one
        // (011 BusinessReferences.Fields), its contacts join the kept one, and the old record is deleted.
        api.MapPost("MergeBusiness", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var c = ctx.Caller();
            string keepId = S(p, "KeepId"), oldId = S(p, "OldId");
            JsonObject Fail(int status, string message) => new() { ["Succeeded"] = false, ["Status"] = status, ["Message"] = message, ["Repointed"] = new JsonArray() };
            if (keepId == "" || oldId == "") return ApiServer.Json(Fail(400, "Choose the record to keep and the record to merge."), 400);
            if (keepId == oldId) return ApiServer.Json(Fail(400, "A record cannot be merged into itself."), 400);
            if (store.Get(c.CompanyId, keepId) is not { } keep) return ApiServer.Json(Fail(404, "The record to keep was not found. It may have been deleted."), 404);
            var old = store.Get(c.CompanyId, oldId);
            if (old is null)
                return ApiServer.Json(new JsonObject { ["Succeeded"] = true, ["AlreadyMerged"] = true, ["Keep"] = keep, ["DeletedId"] = oldId, ["Status"] = 200, ["Message"] = "Already merged.", ["Repointed"] = new JsonArray() });

            var repointed = new JsonArray();
            var keepLink = new JsonObject { ["id"] = keepId, ["Id"] = keepId, ["name"] = keep["name"]?.DeepClone(), ["Name"] = keep["name"]?.DeepClone() };
            foreach (var doc in store.All(c.CompanyId).Where(d => S(d, "id") != oldId && S(d, "id") != keepId))
            {
                bool changed = false;
                foreach (var holder in new[] { "customer", "prospect", "vender" })
                    if (doc[holder] is JsonObject link && (S(link, "id") == oldId || S(link, "Id") == oldId))
                    {
                        doc[holder] = holder == "customer" ? keep.DeepClone() : keepLink.DeepClone();
                        changed = true;
                    }
                if (S(doc, "soldtoId") == oldId) { doc["soldtoId"] = keepId; changed = true; }
                if (changed && store.Save(c.CompanyId, c, doc, true).Status == 200)
                    repointed.Add(new JsonObject { ["DocType"] = S(doc, "docType"), ["Id"] = S(doc, "id") });
            }
            foreach (var list in new[] { "Contacts", "communications" })
                if (old[list] is JsonArray items)
                {
                    var into = keep[list] as JsonArray ?? new JsonArray();
                    foreach (var item in items.Where(i => !into.Any(k => JsonNode.DeepEquals(k, i))))
                        into.Add(item!.DeepClone());
                    keep[list] = into;
                }
            var saved = store.Save(c.CompanyId, c, keep, true).Body;
            store.Delete(c.CompanyId, oldId);
            return ApiServer.Json(new JsonObject { ["Succeeded"] = true, ["AlreadyMerged"] = false, ["Keep"] = saved, ["DeletedId"] = oldId, ["Status"] = 200, ["Message"] = $"Merged into {S(keep, "name")}.", ["Repointed"] = repointed });
        });
    }

    // ---- Jobs: hours, WIP, billing import, scopes, welding ----------------------------------------------------

    /// <summary>One job against JobQueryParameters; each filled field narrows (text by containment, any case).</summary>
    static bool JobMatches(JsonObject j, JsonNode? p)
    {
        var status = (long?)DocQuery.Num(j["Status"]);
        if (Is(p, "Active") && status is 4 or 32) return false; // COMPLETED, CANCELED
        if (DocQuery.Num(p?["ActiveYear"]) is { } y)
        {
            var from = new DateTimeOffset(new DateTime((int)y, 1, 1));
            var to = from.AddYears(1);
            DateTimeOffset? date = DocQuery.Date(j["date"]), billed = DocQuery.Date(j["DateBilledComlete"]);
            if (!((date >= from && date < to) || (billed >= from && billed < to) || (date < from && billed is null))) return false;
        }
        if (Is(p, "UnBilled") && (DocQuery.Num(j["ContractAmount"]) ?? 0) - (DocQuery.Num(j["Discount"]) ?? 0) - (DocQuery.Num(j["TotalAmountBilled"]) ?? 0) <= 0) return false;
        foreach (var (flag, field) in new[] { ("Flagged", "IsFlagged"), ("RetentionFlagged", "FlagForRetention"), ("FieldMeasureFlagged", "FlagForFieldMeasure"), ("DetailingFlagged", "FlagForDetailing"), ("RushFlagged", "FlagForRush") })
            if (Is(p, flag) && !Is(j, field)) return false;
        if (DocQuery.Num(p?["Status"]) is { } s && (status is not { } st || (st & (long)s) != (long)s)) return false;
        return Has(j, "customer.Name", S(p, "Customer")) && Has(j, "number", S(p, "Number")) && Has(j, "name", S(p, "Name"))
            && Has(j, "manager.DisplayName", S(p, "Manager"))
            && (S(p, "Address") == "" || new[] { "address.address1", "address.address2", "address.city", "address.zip" }.Any(a => Has(j, a, S(p, "Address"))))
            && InRange(j, "date", p?["Date"]) && InRange(j, "Received", p?["ReceivedDate"]);
    }

    /// <summary>Timecards of a job (or, with extras, of the job and its x-extras) up to a date (none = all).</summary>
    static IEnumerable<JsonObject> Timecards(DocumentStore store, string company, string job, DateTimeOffset? upTo, bool extras)
        => store.OfType(company, "timecard").Where(t => DocQuery.Bool(t["IsDeleted"]) != true)
            .Where(t => S(t, "Job") == job || (extras && S(t, "Job").StartsWith(job, StringComparison.OrdinalIgnoreCase)))
            .Where(t => upTo is null || (DocQuery.Date(t["TimeIn"]) is { } d && d.Date <= upTo.Value.Date));

    static decimal H(JsonObject t, string adjusted, string plain) => DocQuery.Num(t[adjusted]) ?? DocQuery.Num(t[plain]) ?? 0m;

    /// <summary>011 JobHoursSummary: regular, overtime and double time per department.</summary>
    static JsonObject Summary(IEnumerable<JsonObject> cards)
    {
        var byDept = new JsonObject();
        foreach (var g in cards.GroupBy(t => S(t, "Department")))
            byDept[g.Key] = new JsonObject
            {
                ["Reg"] = g.Sum(t => H(t, "AdjustedHours", "Hours")), ["OT"] = g.Sum(t => H(t, "AdjustedOtHours", "OtHours")),
                ["DT"] = g.Sum(t => H(t, "AdjustedDtHours", "DtHours")),
            };
        return new JsonObject { ["HoursByDepartment"] = byDept };
    }

    static void MapJobs(RouteGroupBuilder api)
    {
        // JobQueryParameters, read as 010 JobQueryBuilder.Build reads them (JobQueryBuilderEX), with the manager and
        // flag filters of 011 JobQueryParametersEX.Passes; Pinned narrows nothing (Build ignores it).
        api.MapPost("FindJobs", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var since = DocQuery.Date(p?["Timestamp"])?.ToUnixTimeSeconds();
            var rows = store.OfType(Company(ctx), "job").Where(j => JobMatches(j, p) && (since is null || (DocQuery.Num(j["_ts"]) ?? 0) >= since));
            return ApiServer.Json(Arr(rows));
        });

        // The job and its tree: every document whose jobId is the job's id (JobFunctionService.LoadJob).
        api.MapPost("DeleteJob/{id}", (string id, HttpContext ctx, DocumentStore store) =>
        {
            var company = Company(ctx);
            if (store.Get(company, id) is not { } j || S(j, "docType") != "job") return Results.NotFound();
            foreach (var d in store.All(company).Where(d => S(d, "jobId") == id))
                store.Delete(company, S(d, "id"));
            store.Delete(company, id);
            return Results.Ok();
        });

        api.MapPost("JobHoursSummary", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            return ApiServer.Json(Summary(Timecards(store, Company(ctx), S(p, "JobNumber"), DocQuery.Date(p?["Date"]), false)));
        });
        api.MapPost("ExtrasJobHoursSummary", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var byJob = new JsonObject();
            foreach (var g in Timecards(store, Company(ctx), S(p, "JobNumber"), DocQuery.Date(p?["Date"]), true).GroupBy(t => S(t, "Job")))
                byJob[g.Key] = Summary(g);
            return ApiServer.Json(new JsonObject { ["HoursByJob"] = byJob });
        });
        api.MapPost("MultiJobHoursSummary", async (HttpContext ctx, DocumentStore store) =>
        {
            var byJob = new JsonObject();
            foreach (var p in (await ctx.Body()) as JsonArray ?? [])
                byJob[S(p, "JobNumber")] = Summary(Timecards(store, Company(ctx), S(p, "JobNumber"), DocQuery.Date(p?["Date"]), false));
            return ApiServer.Json(new JsonObject { ["HoursByJob"] = byJob });
        });

        // The client wraps the date in a one-value object (010 x<DateTime>: {"Value": date}); its first date-valued
        // member is taken. Each job: contract, billed to date, shop/field hours and completion by hours.
        api.MapPost("JobWIP", async (HttpContext ctx, DocumentStore store) =>
        {
            var body = await ctx.Body();
            var date = body is JsonObject o ? o.Select(kv => DocQuery.Date(kv.Value)).FirstOrDefault(d => d is not null) : DocQuery.Date(body);
            var at = (date ?? DateTimeOffset.Now).Date;
            var company = Company(ctx);
            var billings = store.OfType(company, "jobBilling");
            var rows = new JsonArray();
            foreach (var job in store.OfType(company, "job").Where(j => S(j, "number") != ""))
            {
                var number = S(job, "number");
                var cards = Timecards(store, company, number, null, true).ToList();
                bool Before(JsonObject t) => DocQuery.Date(t["TimeIn"]) is { } d && d.Date <= at;
                decimal Sum(IEnumerable<JsonObject> ts, string dept) => ts.Where(t => S(t, "Department").Contains(dept, StringComparison.OrdinalIgnoreCase))
                    .Sum(t => H(t, "AdjustedHours", "Hours") + H(t, "AdjustedOtHours", "OtHours") + H(t, "AdjustedDtHours", "DtHours"));
                var contract = (DocQuery.Num(job["ContractAmount"]) ?? 0) + (DocQuery.Num(job["ChangeOrderAmount"]) ?? 0) - (DocQuery.Num(job["Discount"]) ?? 0);
                var billed = billings.Where(b => S(b, "jobId") == S(job, "id") && (DocQuery.Date(b["DateBilled"] ?? b["createdOn"]) is not { } bd || bd.Date <= at))
                    .Sum(b => DocQuery.Num(b["Amount"]) ?? 0);
                var budget = (DocQuery.Num(DocQuery.Path(job, "Calculation.ShopTotalHours")) ?? 0) + (DocQuery.Num(DocQuery.Path(job, "Calculation.FieldTotalHours")) ?? 0);
                var before = cards.Where(Before).ToList();
                var done = Sum(before, "shop") + Sum(before, "field");
                rows.Add(new JsonObject
                {
                    ["JobNo"] = number, ["ContractPrice"] = contract, ["AmountBilled"] = billed,
                    ["ShopHours"] = Sum(cards, "shop"), ["ShopHoursBeforeDate"] = Sum(before, "shop"),
                    ["FieldHours"] = Sum(cards, "field"), ["FieldHoursBeforeDate"] = Sum(before, "field"),
                    ["HasLaborAfterDate"] = cards.Any(t => !Before(t)), ["HasLaborBeforeDate"] = before.Count > 0,
                    ["PercentComplete"] = budget > 0 ? done / budget : 0m,
                });
            }
            return ApiServer.Json(rows);
        });

        // ImportBilling{OverwriteExisting, Billing}: a job's billing is stored once; overwriting keeps its id.
        api.MapPost("ImportBilling", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            if (p?["Billing"] is not JsonObject billing) return Results.BadRequest("No billing was sent.");
            var company = Company(ctx);
            var existing = store.OfType(company, "jobBilling").FirstOrDefault(b => S(b, "jobId") == S(billing, "jobId") && S(b, "id") != S(billing, "id"));
            if (existing is not null && !Is(p, "OverwriteExisting")) return Results.Conflict("This job already has a billing.");
            if (existing is not null) billing["id"] = S(existing, "id");
            billing["docType"] = "jobBilling";
            var (status, body) = store.Save(company, ctx.Caller(), (JsonObject)billing.DeepClone(), true);
            return ApiServer.Json(body, status);
        });

        // The job's work scopes (its children, or glued to it) get job scope numbers 1..n in their present order.
        api.MapGet("UpdateJobScopeNumbers/{jobId}", (string jobId, HttpContext ctx, DocumentStore store) =>
        {
            var c = ctx.Caller();
            var scopes = store.OfType(c.CompanyId, "WorkScope")
                .Where(s => S(s, "parentId") == jobId || ((s["Glue"] as JsonArray) ?? []).Any(g => S(g, "LinkToId") == jobId))
                .OrderBy(s => DocQuery.Num(s["JobScopeNumber"]) ?? decimal.MaxValue).ThenBy(s => DocQuery.Date(s["createdOn"]) ?? DateTimeOffset.MaxValue).ToList();
            var saved = new JsonArray();
            for (int i = 0; i < scopes.Count; i++)
            {
                scopes[i]["JobScopeNumber"] = (i + 1).ToString(CultureInfo.InvariantCulture);
                saved.Add(store.Save(c.CompanyId, c, scopes[i], true).Body);
            }
            return ApiServer.Json(saved);
        });

        // LoadParameters{DocId, TimeStamp}: the procedure and the pins on it.
        api.MapPost("LoadWPS", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var id = S(p, "DocId");
            var since = DocQuery.Date(p?["TimeStamp"])?.ToUnixTimeSeconds();
            var rows = store.All(Company(ctx)).Where(d => (S(d, "docType") == "WeldingProcedure" && S(d, "id") == id) || (S(d, "docType") == "wpsPin" && S(d, "wpsId") == id))
                .Where(d => since is null || (DocQuery.Num(d["_ts"]) ?? 0) >= since);
            return ApiServer.Json(Arr(rows));
        });
        api.MapPost("LoadManyWPS", async (HttpContext ctx, DocumentStore store) =>
        {
            var ids = ((await ctx.Body())?["DocIds"] as JsonArray)?.Select(DocQuery.Text).ToHashSet() ?? [];
            return ApiServer.Json(Arr(store.OfType(Company(ctx), "WeldingProcedure").Where(w => ids.Contains(S(w, "id")))));
        });
        api.MapGet("wpsPins", (HttpContext ctx, DocumentStore store)
            => ApiServer.Json(Arr(store.OfType(Company(ctx), "wpsPin").Where(p => S(p, "userId") == ctx.Caller().UserId))));
        // WeldQueryParameters{Prequalified, Pinned, Process, WeldType, Electrode}.
        api.MapPost("FindWPS", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            var company = Company(ctx);
            var pinned = store.OfType(company, "wpsPin").Where(w => S(w, "userId") == ctx.Caller().UserId && DocQuery.Bool(w["Pinned"]) != false).Select(w => S(w, "wpsId")).ToHashSet();
            var rows = store.OfType(company, "WeldingProcedure").Where(w =>
                (DocQuery.Bool(p?["Prequalified"]) is not { } pq || (DocQuery.Bool(w["Prequalified"]) ?? false) == pq)
                && (DocQuery.Bool(p?["Pinned"]) is not true || pinned.Contains(S(w, "id")))
                && (S(p, "Process") == "" || w.ToJsonString().Contains(S(p, "Process"), StringComparison.OrdinalIgnoreCase))
                && (S(p, "WeldType") == "" || w.ToJsonString().Contains(S(p, "WeldType"), StringComparison.OrdinalIgnoreCase))
                && (S(p, "Electrode") == "" || w.ToJsonString().Contains(S(p, "Electrode"), StringComparison.OrdinalIgnoreCase)));
            return ApiServer.Json(Arr(rows));
        });

        // ComputerVersion{Computer, Version}: one record per computer, kept current.
        api.MapPost("MyVersion", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject v) return Results.BadRequest();
            var c = ctx.Caller();
            var record = store.OfType(c.CompanyId, "ComputerVersion").FirstOrDefault(d => S(d, "Computer") == S(v, "Computer")) ?? Skeleton("ComputerVersion", c);
            record["Computer"] = S(v, "Computer");
            record["Version"] = S(v, "Version");
            record["userId"] = c.UserId;
            record["userName"] = c.Email;
            record["LastUpdated"] = DateTime.UtcNow;
            return store.Save(c.CompanyId, c, record, true).Status == 200 ? Results.Ok() : Results.BadRequest();
        });
    }

    // ---- Bytes: attachments, PDFs, report layouts --------------------------------------------------------------

    static void MapFiles(RouteGroupBuilder api)
    {
        foreach (var (get, save, kind) in new[] { ("GetAttachment", "SaveAttachment", "Attachment"), ("LoadDxReport", "SaveDxReport", "DxReport"), ((string?)null, "SavePDF", "PDF") })
        {
            if (get is not null)
                api.MapGet(get + "/{name}", (string name, HttpContext ctx, DocumentStore store)
                    => store.GetBytes(Company(ctx), $"{kind}/{name}") is { } bytes ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());
            api.MapPost(save + "/{name}", async (string name, HttpContext ctx, DocumentStore store) =>
            {
                using var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                store.PutBytes(Company(ctx), $"{kind}/{name}", ms.ToArray());
                return Results.Ok();
            });
        }
    }

    // ---- 008 ClockService -----------------------------------------------------------------------------------

    static void MapClock(RouteGroupBuilder api)
    {
        // ClockEmployee{id, Number, Name, TemplateId, Codes}: the active employees with their job codes, the codes of
        // their template (and its templates) added after their own, as 011 EmployeeModelEx.GetCodes merges them.
        api.MapGet("GetClockEmployees", (HttpContext ctx, DocumentStore store) =>
        {
            var company = Company(ctx);
            var templates = store.OfType(company, "template").ToDictionary(t => S(t, "id"));
            JsonArray Codes(JsonObject e, HashSet<string> seen, bool fromTemplate)
            {
                var codes = new JsonArray();
                foreach (var jc in (e["Jobcodes"] as JsonArray) ?? [])
                    codes.Add(new JsonObject
                    {
                        ["Code"] = S(jc, "Code"), ["Description"] = jc?["Description"]?.DeepClone(), ["IsClockable"] = jc?["IsClockable"]?.DeepClone(),
                        ["IsJobRequired"] = jc?["JobRequired"]?.DeepClone(), ["FromTemplate"] = fromTemplate,
                        ["IsDefault"] = Is(jc, "IsDefault") || (S(e, "DefaultJobCodeId") != "" && S(e, "DefaultJobCodeId") == S(jc, "Code")),
                    });
                if (templates.TryGetValue(S(e, "TemplateId"), out var t) && seen.Add(S(t, "id")))
                {
                    bool hasDefault = codes.Any(c => Is(c, "IsDefault"));
                    foreach (var tc in Codes(t, seen, true).ToList())
                    {
                        if (codes.Any(c => S(c, "Code") == S(tc, "Code"))) continue;
                        if (hasDefault) tc!["IsDefault"] = false; else hasDefault = Is(tc, "IsDefault");
                        codes.Add(tc!.DeepClone());
                    }
                }
                return codes;
            }
            var rows = store.OfType(company, "employee").Where(e => DocQuery.Bool(e["IsActive"]) != false).Select(e => (JsonNode)new JsonObject
            {
                ["id"] = S(e, "id"), ["Number"] = DocQuery.Num(e["empNo"]) ?? 0,
                ["Name"] = $"{S(e, "FirstName")} {S(e, "LastName")}".Trim(), ["TemplateId"] = e["TemplateId"]?.DeepClone(),
                ["Codes"] = Codes(e, [S(e, "id")], false),
            });
            return ApiServer.Json(Arr(rows));
        });
        api.MapPost("SaveClockOperation", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject op) return Results.BadRequest();
            op["docType"] = "ClockOperation";
            var (status, body) = store.Save(Company(ctx), ctx.Caller(), op, true);
            return ApiServer.Json(body, status);
        });
        api.MapGet("GetLastClockOperation/{employeeId}", (string employeeId, HttpContext ctx, DocumentStore store)
            => store.OfType(Company(ctx), "ClockOperation").Where(o => S(o, "EmployeeId") == employeeId && DocQuery.Bool(o["Void"]) != true)
                .OrderByDescending(o => DocQuery.Date(o["TimeStamp"]) ?? DocQuery.Date(o["createdOn"]) ?? DateTimeOffset.MinValue)
                .FirstOrDefault() is { } last ? ApiServer.Json(last) : Results.NotFound());
    }
}
