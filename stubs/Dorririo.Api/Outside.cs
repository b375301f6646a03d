// Stand-in for the program's HTTP API server, written from the client's callers. This file: PLAIN STAND-INS for
// the outside services the real server relays to and which can't be reached here: Microsoft Graph (Teams
// channels, messages, job folders; e-mail send/search), QuickBooks, the sales-tax lookup, the street-address
// check (VerifyAddress), the contract readers (ExtractJobBillingFromContract, ExtractJobChangeOrderFromContract)
// and the server-side bid report renderer (RenderBidDxReport). Each records what it was sent, per company, and
// answers from that record, QuickBooks from the invoices kept in the store and the sales-tax lookup from the rate
// table shipped beside the server (sales-tax-rates.json): no Microsoft, Intuit, tax or address service is called,
// no team or address register is known, and the rendered "report" is a one-page PDF naming what was asked for.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace Dorririo.Api;

public sealed class OutsideServices
{
    /// <summary>What each company's callers sent, by service: kept in memory for the life of the server.</summary>
    readonly ConcurrentDictionary<string, JsonObject> _state = new();

    JsonObject State(HttpContext ctx) => _state.GetOrAdd(ctx.Caller().CompanyId, _ => new JsonObject
    {
        ["teams"] = new JsonObject(), ["mail"] = new JsonArray(), ["quickbooks"] = new JsonObject(), ["sent"] = new JsonArray(),
    });

    /// <summary>Every request is kept as it came.</summary>
    JsonObject Record(HttpContext ctx, JsonNode? body)
    {
        var state = State(ctx);
        lock (state)
            state["sent"]!.AsArray().Add(new JsonObject { ["path"] = ctx.Request.Path.Value, ["body"] = body?.DeepClone(), ["at"] = DateTime.UtcNow });
        return state;
    }

    static string S(JsonNode? n, string name) => DocumentStore.Str(n, name) ?? "";

    /// <summary>The sales-tax rate table: rows {zip | city and state | state, county, city, rate}.</summary>
    readonly JsonArray _taxRates = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sales-tax-rates.json")),
        documentOptions: new() { CommentHandling = System.Text.Json.JsonCommentHandling.Skip })!.AsArray();

    public void Map(RouteGroupBuilder api)
    {
        MapTeams(api);
        MapMail(api);
        MapQuickbooks(api);

        // address{address1, address2, city, state, zip} -> {rate:{county, city, rate}} from the rate table shipped beside
        // the server (sales-tax-rates.json): the row of the zip, else of the city in its state, else of the state; an
        // address none matches gets 404, which TaxRateService answers as no rate found (null).
        api.MapPost("SalesTax", async (HttpContext ctx) =>
        {
            var a = await ctx.Body();
            Record(ctx, a);
            bool Same(JsonNode? row, string name, string value) => value != "" && string.Equals(S(row, name), value, StringComparison.OrdinalIgnoreCase);
            var zip = S(a, "zip").Trim();
            if (zip.Length > 5) zip = zip[..5];
            var (city, st) = (S(a, "city").Trim(), S(a, "state").Trim());
            var row = _taxRates.FirstOrDefault(r => Same(r, "zip", zip))
                ?? _taxRates.FirstOrDefault(r => S(r, "zip") == "" && Same(r, "city", city) && Same(r, "state", st))
                ?? _taxRates.FirstOrDefault(r => S(r, "zip") == "" && S(r, "city") == "" && Same(r, "state", st));
            return row is null ? Results.NotFound()
                : ApiServer.Json(new JsonObject { ["rate"] = new JsonObject { ["county"] = S(row, "county"), ["city"] = S(row, "city"), ["rate"] = row["rate"]?.DeepClone() } });
        });

        // The contract PDF is recorded; the billing comes back empty for the job, named after the file.
        api.MapPost("ExtractJobBillingFromContract", async (HttpContext ctx) =>
        {
            using var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            var jobId = ctx.Request.Query["jobId"].ToString();
            var fileName = ctx.Request.Query["fileName"].ToString();
            Record(ctx, new JsonObject { ["jobId"] = jobId, ["fileName"] = fileName, ["bytes"] = ms.Length });
            var c = ctx.Caller();
            return ApiServer.Json(new JsonObject
            {
                ["id"] = $"jobBilling~{Guid.NewGuid()}", ["docType"] = "jobBilling", ["CompanyId"] = c.CompanyId, ["jobId"] = jobId,
                ["Name"] = fileName, ["createdBy"] = c.Email, ["createdById"] = c.UserId, ["createdOn"] = DateTime.UtcNow,
            });
        });

        // The change-order reader (ImportChangeOrderService): as above, the change order comes back empty for the job,
        // described by the file name.
        api.MapPost("ExtractJobChangeOrderFromContract", async (HttpContext ctx) =>
        {
            using var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            var jobId = ctx.Request.Query["jobId"].ToString();
            var fileName = ctx.Request.Query["fileName"].ToString();
            Record(ctx, new JsonObject { ["jobId"] = jobId, ["fileName"] = fileName, ["bytes"] = ms.Length });
            var c = ctx.Caller();
            return ApiServer.Json(new JsonObject
            {
                ["id"] = $"jobChangeOrder~{Guid.NewGuid()}", ["docType"] = "jobChangeOrder", ["CompanyId"] = c.CompanyId, ["jobId"] = jobId,
                ["Description"] = fileName, ["createdBy"] = c.Email, ["createdById"] = c.UserId, ["createdOn"] = DateTime.UtcNow,
            });
        });

        // The street-address check (StreetService): no address register is known here, so an address with street,
        // city, state and zip is taken as it was sent, and one lacking any of them can't be verified (404).
        api.MapPost("VerifyAddress", async (HttpContext ctx) =>
        {
            var a = await ctx.Body();
            Record(ctx, a);
            return new[] { "address1", "city", "state", "zip" }.All(f => !string.IsNullOrWhiteSpace(S(a, f))) ? ApiServer.Json(a) : Results.NotFound();
        });

        // RenderBidReportRequest{ReportName, DataSources[{Name, ...}]} -> PDF bytes.
        api.MapPost("RenderBidDxReport", async (HttpContext ctx) =>
        {
            var r = await ctx.Body();
            Record(ctx, r);
            var lines = new List<string> { "Report: " + S(r, "ReportName") };
            lines.AddRange(((r?["DataSources"] as JsonArray) ?? []).Select(d => "Data source: " + S(d, "Name")));
            return Results.Bytes(Pdf(lines), "application/pdf");
        });
    }

    void MapTeams(RouteGroupBuilder api)
    {
        JsonObject Team(HttpContext ctx, string teamId)
        {
            var teams = State(ctx)["teams"]!.AsObject();
            lock (teams)
            {
                if (teams[teamId] is not JsonObject team)
                    teams[teamId] = team = new JsonObject { ["id"] = teamId, ["displayName"] = teamId, ["channels"] = new JsonArray(), ["folders"] = new JsonArray(), ["messages"] = new JsonArray() };
                return team;
            }
        }
        JsonNode ChannelOut(JsonNode? ch) => new JsonObject { ["id"] = S(ch, "id"), ["displayName"] = S(ch, "displayName"), ["webUrl"] = S(ch, "webUrl"), ["description"] = S(ch, "description") };

        // Teams are known once a caller names one.
        api.MapGet("Graph/Teams", (HttpContext ctx) =>
        {
            var teams = State(ctx)["teams"]!.AsObject();
            lock (teams)
                return ApiServer.Json(new JsonArray(teams.Select(t => (JsonNode?)new JsonObject { ["id"] = t.Key, ["displayName"] = S(t.Value, "displayName") }).ToArray()));
        });
        api.MapGet("Graph/Teams/{teamId}", (string teamId, HttpContext ctx) =>
        {
            var t = Team(ctx, teamId);
            return ApiServer.Json(new JsonObject { ["id"] = teamId, ["displayName"] = S(t, "displayName") });
        });
        api.MapGet("Graph/Teams/{teamId}/Channels", (string teamId, HttpContext ctx) =>
        {
            var t = Team(ctx, teamId);
            lock (t) return ApiServer.Json(new JsonArray(t["channels"]!.AsArray().Select(c => (JsonNode?)ChannelOut(c)).ToArray()));
        });
        // {channelName, description} -> {Succeed, Channel, Error}; a name already used is refused, as Teams does.
        api.MapPost("Graph/Teams/{teamId}/Channels", async (string teamId, HttpContext ctx) =>
        {
            var p = await ctx.Body();
            Record(ctx, p);
            var t = Team(ctx, teamId);
            var name = S(p, "channelName").Trim();
            lock (t)
            {
                var channels = t["channels"]!.AsArray();
                if (name == "")
                    return ApiServer.Json(new JsonObject { ["Succeed"] = false, ["Error"] = "A channel name is required." }, 400);
                if (channels.Any(c => string.Equals(S(c, "displayName"), name, StringComparison.OrdinalIgnoreCase)))
                    return ApiServer.Json(new JsonObject { ["Succeed"] = false, ["Error"] = $"Channel name '{name}' is already in use." }, 409);
                var id = $"19:{Guid.NewGuid():N}@thread.tacv2";
                var channel = new JsonObject
                {
                    ["id"] = id, ["displayName"] = name, ["description"] = S(p, "description"),
                    ["webUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/api/Graph/Teams/{Uri.EscapeDataString(teamId)}/Channels/{Uri.EscapeDataString(id)}",
                };
                channels.Add(channel);
                return ApiServer.Json(new JsonObject { ["Succeed"] = true, ["Channel"] = ChannelOut(channel) });
            }
        });
        api.MapPost("Graph/Teams/{teamId}/Channels/{channelId}/Messages", async (string teamId, string channelId, HttpContext ctx) =>
        {
            var p = await ctx.Body();
            Record(ctx, p);
            var t = Team(ctx, teamId);
            lock (t) t["messages"]!.AsArray().Add(new JsonObject { ["channelId"] = channelId, ["body"] = S(p, "body"), ["at"] = DateTime.UtcNow });
            return Results.Ok();
        });
        // {channelId, folders:[{Name, Children}]} -> {success, created, alreadyExisted, warning}.
        api.MapPost("Graph/Teams/{teamId}/Drive/EnsureFolders", async (string teamId, HttpContext ctx) =>
        {
            var p = await ctx.Body();
            Record(ctx, p);
            var t = Team(ctx, teamId);
            var created = new JsonArray();
            var existed = new JsonArray();
            lock (t)
            {
                var known = t["folders"]!.AsArray();
                void Walk(JsonNode? nodes, string under)
                {
                    foreach (var f in (nodes as JsonArray) ?? [])
                    {
                        if (S(f, "Name").Trim() is not { Length: > 0 } name) continue;
                        var path = $"{S(p, "channelId")}/{under}{name}";
                        if (known.Any(k => DocQuery.Text(k) == path)) existed.Add(under + name);
                        else { known.Add(path); created.Add(under + name); }
                        Walk(f?["Children"], under + name + "/");
                    }
                }
                Walk(p?["folders"], "");
            }
            return ApiServer.Json(new JsonObject { ["success"] = true, ["created"] = created, ["alreadyExisted"] = existed, ["warning"] = null });
        });
        // The folder template is the last folder tree ensured on the team.
        api.MapGet("Graph/Teams/{teamId}/Drive/TemplateFolder/{year}", (string teamId, int year, HttpContext ctx) =>
        {
            var sent = State(ctx)["sent"]!.AsArray();
            JsonNode? folders;
            lock (State(ctx))
                folders = sent.LastOrDefault(s => S(s, "path").EndsWith($"/Graph/Teams/{teamId}/Drive/EnsureFolders", StringComparison.Ordinal))?["body"]?["folders"]?.DeepClone();
            return ApiServer.Json(new JsonObject { ["found"] = folders is not null, ["folders"] = folders });
        });
    }

    void MapMail(RouteGroupBuilder api)
    {
        // {subject, body, to[], cc[], html}: kept as the mailbox the search reads.
        api.MapPost("Graph/Email/Send", async (HttpContext ctx) =>
        {
            var p = await ctx.Body();
            var state = Record(ctx, p);
            var c = ctx.Caller();
            var from = new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = c.DisplayName, ["address"] = c.Email } };
            var body = S(p, "body");
            lock (state)
                state["mail"]!.AsArray().Add(new JsonObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"), ["subject"] = S(p, "subject"), ["body"] = body,
                    ["bodyPreview"] = body.Length > 255 ? body[..255] : body, ["sender"] = from, ["from"] = from.DeepClone(),
                    ["to"] = p?["to"]?.DeepClone(), ["cc"] = p?["cc"]?.DeepClone(), ["receivedDateTime"] = DateTimeOffset.UtcNow, ["webLink"] = null,
                });
            return Results.Accepted();
        });
        // {search} -> Graph messages (subject, bodyPreview, webLink, sender, from, receivedDateTime) whose subject or body holds the text.
        api.MapPost("Graph/Email/Search", async (HttpContext ctx) =>
        {
            var p = await ctx.Body();
            var state = Record(ctx, p);
            var text = S(p, "search");
            lock (state)
                return ApiServer.Json(new JsonArray(state["mail"]!.AsArray()
                    .Where(m => text == "" || S(m, "subject").Contains(text, StringComparison.OrdinalIgnoreCase) || S(m, "body").Contains(text, StringComparison.OrdinalIgnoreCase))
                    .Select(m => (JsonNode?)new JsonObject
                    {
                        ["id"] = S(m, "id"), ["subject"] = S(m, "subject"), ["bodyPreview"] = S(m, "bodyPreview"), ["webLink"] = null,
                        ["sender"] = m!["sender"]?.DeepClone(), ["from"] = m["from"]?.DeepClone(), ["receivedDateTime"] = m["receivedDateTime"]?.DeepClone(),
                    }).Reverse().ToArray()));
        });
    }

    /// <summary>
    /// One configured QuickBooks company per DorriRio company, its realm id being the company's id. Its invoices are the
    /// company's "quickbooksInvoice" documents in the store (put there with the --store file), in QuickBooks' names:
    /// {id: "quickbooksInvoice~&lt;QuickBooks invoice id&gt;", docType, DocNumber, SyncToken, TxnDate, DueDate, TotalAmt,
    /// Balance, CustomerRef:{name}}. A sync matches each invoice to the job billing linked to it (QuickbooksInvoiceId),
    /// else to an unlinked one with its number (InvoiceNumber = DocNumber), and writes the invoice's balance on it.
    /// </summary>
    void MapQuickbooks(RouteGroupBuilder api)
    {
        JsonObject Qb(HttpContext ctx) => State(ctx)["quickbooks"]!.AsObject();
        JsonObject Status(JsonObject qb) => new()
        {
            ["IsConfigured"] = true, ["IsConnected"] = qb["RealmId"] is not null, ["RealmId"] = qb["RealmId"]?.DeepClone(),
            ["CompanyName"] = qb["CompanyName"]?.DeepClone(), ["ConnectedByEmail"] = qb["ConnectedByEmail"]?.DeepClone(),
            ["ConnectedOn"] = qb["ConnectedOn"]?.DeepClone(), ["LastSyncAt"] = qb["LastSyncAt"]?.DeepClone(),
            ["NeedsReconnect"] = false, ["SyncFailures"] = new JsonArray(), ["Environment"] = "sandbox",
            ["RecommendedFlow"] = "Stand-in: the authorize address is the consent's redirect; paste it into Complete Auth.",
        };
        JsonObject Connect(HttpContext ctx, JsonObject qb, string realm, string? company)
        {
            qb["RealmId"] = realm;
            qb["CompanyName"] = company;
            qb["ConnectedByEmail"] = ctx.Caller().Email;
            qb["ConnectedOn"] = DateTimeOffset.UtcNow;
            return Status(qb);
        }

        // Consent needs no one here, so the address handed out is the redirect Intuit would send the browser to.
        api.MapGet("Quickbooks/Authorize", (HttpContext ctx) =>
        {
            var qb = Qb(ctx);
            var (state, code) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
            lock (qb) { qb["PendingState"] = state; qb["PendingCode"] = code; }
            return ApiServer.Json(new JsonObject
            {
                ["AuthorizeUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/api/Quickbooks/Callback?code={code}&realmId={Uri.EscapeDataString(ctx.Caller().CompanyId)}&state={state}",
                ["State"] = state, ["Environment"] = "sandbox",
            });
        });
        // The redirect page the browser lands on; like Intuit's, it needs no sign-in.
        api.MapGet("Quickbooks/Callback", () => Results.Text("QuickBooks stand-in: access granted. Paste this page's address into QuickBooks Billing Sync and click Complete Auth."))
            .AllowAnonymous();
        api.MapGet("Quickbooks/Status", (HttpContext ctx) => { var qb = Qb(ctx); lock (qb) return ApiServer.Json(Status(qb)); });
        api.MapPost("Quickbooks/Disconnect", (HttpContext ctx) =>
        {
            var qb = Qb(ctx);
            Record(ctx, null);
            lock (qb) { qb.Remove("RealmId"); qb.Remove("CompanyName"); qb.Remove("ConnectedByEmail"); qb.Remove("ConnectedOn"); return ApiServer.Json(Status(qb)); }
        });
        // {Code, RealmId, State}: accepted only for the code and state Authorize handed out, on the company's realm.
        api.MapPost("Quickbooks/CompleteAuth", async (HttpContext ctx) =>
        {
            var p = await ctx.Body();
            Record(ctx, p);
            var qb = Qb(ctx);
            lock (qb)
            {
                if (S(p, "State") == "" || S(p, "State") != S(qb, "PendingState") || S(p, "Code") != S(qb, "PendingCode") || S(p, "RealmId") != ctx.Caller().CompanyId)
                    return ApiServer.Json(Status(qb), 400);
                qb.Remove("PendingState");
                qb.Remove("PendingCode");
                return ApiServer.Json(Connect(ctx, qb, S(p, "RealmId"), "QuickBooks stand-in"));
            }
        });
        api.MapPost("Quickbooks/SeedTokens", async (HttpContext ctx) =>
        {
            var p = await ctx.Body();
            Record(ctx, p);
            var qb = Qb(ctx);
            lock (qb)
                return S(p, "RealmId") == "" || S(p, "RefreshToken") == "" ? ApiServer.Json(Status(qb), 400) : ApiServer.Json(Connect(ctx, qb, S(p, "RealmId"), DocumentStore.Str(p, "CompanyName")));
        });
        // {FromDate, ToDate, OverwriteExisting, MaxResults}: the company's invoices dated (TxnDate) in the range, oldest
        // first. An invoice first written on a billing counts as imported, a changed one (SyncToken) as updated, an
        // unchanged one as skipped unless OverwriteExisting.
        api.MapPost("Quickbooks/SyncInvoices", async (HttpContext ctx, DocumentStore store) =>
        {
            var p = await ctx.Body();
            Record(ctx, p);
            var qb = Qb(ctx);
            lock (qb)
                if (qb["RealmId"] is null)
                    return ApiServer.Json(new JsonObject { ["Messages"] = new JsonArray("QuickBooks is not connected."), ["UnmatchedInvoices"] = new JsonArray() }, 409);
            var c = ctx.Caller();
            var (from, to) = (DocQuery.Date(p?["FromDate"])?.Date, DocQuery.Date(p?["ToDate"])?.Date);
            var invoices = store.OfType(c.CompanyId, "quickbooksInvoice")
                .Where(i => DocQuery.Date(i["TxnDate"])?.Date is { } d && (from is null || d >= from) && (to is null || d <= to))
                .OrderBy(i => DocQuery.Date(i["TxnDate"])).ToList();
            if ((int)(DocQuery.Num(p?["MaxResults"]) ?? 0) is > 0 and var max) invoices = invoices.Take(max).ToList();
            var billings = store.OfType(c.CompanyId, "jobBilling");
            int imported = 0, updated = 0, skipped = 0, failed = 0;
            var unmatched = new JsonArray();
            foreach (var invoice in invoices)
            {
                var id = S(invoice, "id")[(S(invoice, "id").IndexOf('~') + 1)..];
                var number = S(invoice, "DocNumber").Trim();
                var billing = billings.FirstOrDefault(b => S(b, "QuickbooksInvoiceId") == id)
                    ?? billings.FirstOrDefault(b => S(b, "QuickbooksInvoiceId") == "" && number != "" && string.Equals(S(b, "InvoiceNumber").Trim(), number, StringComparison.OrdinalIgnoreCase));
                if (billing is null)
                {
                    unmatched.Add(new JsonObject
                    {
                        ["QuickbooksInvoiceId"] = id, ["InvoiceNumber"] = number, ["CustomerName"] = DocumentStore.Str(invoice["CustomerRef"], "name"),
                        ["Amount"] = DocQuery.Num(invoice["TotalAmt"]) ?? 0m, ["DateBilled"] = DocQuery.Date(invoice["TxnDate"])?.DateTime,
                        ["Hint"] = $"No job billing has invoice number {number}.",
                    });
                    continue;
                }
                var linked = S(billing, "QuickbooksInvoiceId") == id;
                if (linked && !(DocQuery.Bool(p?["OverwriteExisting"]) ?? false) && S(billing, "QuickbooksSyncToken") == S(invoice, "SyncToken"))
                {
                    skipped++;
                    continue;
                }
                var balance = DocQuery.Num(invoice["Balance"]) ?? 0m;
                billing["QuickbooksInvoiceId"] = id;
                billing["QuickbooksSyncToken"] = S(invoice, "SyncToken");
                billing["Balance"] = balance;
                billing["AmountPaid"] = (DocQuery.Num(invoice["TotalAmt"]) ?? 0m) - balance;
                if (DocQuery.Date(invoice["DueDate"]) is { } due) billing["DueDate"] = due.DateTime;
                if (store.Save(c.CompanyId, c, billing, false).Status != 200) failed++;
                else if (linked) updated++;
                else imported++;
            }
            lock (qb) qb["LastSyncAt"] = DateTimeOffset.UtcNow;
            return ApiServer.Json(new JsonObject
            {
                ["Fetched"] = invoices.Count, ["Imported"] = imported, ["Updated"] = updated, ["Skipped"] = skipped, ["Unmatched"] = unmatched.Count, ["Failed"] = failed,
                ["Messages"] = failed == 0 ? new JsonArray() : new JsonArray($"{failed} billings changed meanwhile and were not written; sync again."),
                ["UnmatchedInvoices"] = unmatched,
            });
        });
    }

    /// <summary>A one-page PDF with the given lines of text (Helvetica, top down).</summary>
    static byte[] Pdf(IEnumerable<string> lines)
    {
        static string Esc(string s) => new(s.Where(ch => ch >= ' ' && ch < 127).SelectMany(ch => ch is '(' or ')' or '\\' ? new[] { '\\', ch } : new[] { ch }).ToArray());
        var text = new StringBuilder("BT /F1 12 Tf 72 760 Td 16 TL\n");
        foreach (var line in lines) text.Append('(').Append(Esc(line)).Append(") Tj T*\n");
        text.Append("ET");
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append(CultureInfo.InvariantCulture, $"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append(CultureInfo.InvariantCulture, $"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append(CultureInfo.InvariantCulture, $"{o:D10} 00000 n \n");
        pdf.Append(CultureInfo.InvariantCulture, $"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
