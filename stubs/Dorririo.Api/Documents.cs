// Stand-in for the program's HTTP API server, written from the client's callers. This file: the generic
// document routes of 010 BaseHttpService2 / QueryService / LaborService: SaveDocument, ForceSaveDocument,
// QueryItems, TypeQueryItems, LaborQueryItems, DeleteDocument.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Dorririo.Api;

static class Documents
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapPost("SaveDocument", (HttpContext ctx, DocumentStore store) => Save(ctx, store, false));
        api.MapPost("ForceSaveDocument", (HttpContext ctx, DocumentStore store) => Save(ctx, store, true));

        api.MapPost("QueryItems", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject p) return ApiServer.Json(JsonValue.Create("The query could not be read."), 400);
            return ApiServer.Json(new JsonArray(DocQuery.Run(store.All(ctx.Caller().CompanyId), p).Rows.ToArray()));
        });

        api.MapPost("TypeQueryItems", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject p) return ApiServer.Json(JsonValue.Create("The query could not be read."), 400);
            var (rows, more, token) = DocQuery.Run(store.All(ctx.Caller().CompanyId), p);
            if (DocQuery.Bool(p["ReturnAllResults"]) == false)
                return ApiServer.Json(new JsonObject { ["Items"] = new JsonArray(rows.ToArray()), ["HasMoreResults"] = more, ["ContinuationToken"] = token });
            return ApiServer.Json(new JsonArray(rows.ToArray()));
        });

        // The filters address timecard fields; DocType names the row shape wanted (Labor or JobLabor).
        api.MapPost("LaborQueryItems", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject p) return ApiServer.Json(JsonValue.Create("The query could not be read."), 400);
            var full = DocumentStore.Str(p, "DocType") != "JobLabor";
            p["DocType"] = "timecard";
            var rows = DocQuery.Run(store.All(ctx.Caller().CompanyId), p).Rows.OfType<JsonObject>()
                .Where(t => DocQuery.Bool(t["IsDeleted"]) != true)
                .Select(t => (JsonNode)LaborRow(t, full));
            return ApiServer.Json(new JsonArray(rows.ToArray()));
        });

        api.MapPost("DeleteDocument", async (HttpContext ctx, DocumentStore store) =>
        {
            if (await ctx.Body() is not JsonObject doc) return ApiServer.Json(JsonValue.Create("The document could not be read."), 400);
            return store.Delete(ctx.Caller().CompanyId, DocumentStore.Str(doc, "id")) ? Results.Ok() : Results.NotFound();
        });
    }

    public static async Task<IResult> Save(HttpContext ctx, DocumentStore store, bool force)
    {
        if (await ctx.Body() is not JsonObject doc) return ApiServer.Json(JsonValue.Create("The document could not be read."), 400);
        var (status, body) = store.Save(ctx.Caller().CompanyId, ctx.Caller(), doc, force);
        return ApiServer.Json(body, status);
    }

    /// <summary>A timecard as a labor row (011 JobLabor, and Labor's pay fields when asked for them).</summary>
    static JsonObject LaborRow(JsonObject t, bool full)
    {
        decimal Hours(string adjusted, string plain) => DocQuery.Num(t[adjusted]) ?? DocQuery.Num(t[plain]) ?? 0m;
        var row = new JsonObject
        {
            ["Id"] = DocumentStore.Str(t, "id"),
            ["Department"] = t["Department"]?.DeepClone(), ["Code"] = t["Code"]?.DeepClone(), ["Extra"] = t["Extra"]?.DeepClone(),
            ["FirstName"] = t["FirstName"]?.DeepClone(), ["LastName"] = t["LastName"]?.DeepClone(), ["Job"] = t["Job"]?.DeepClone(),
            ["Hours"] = Hours("AdjustedHours", "Hours"), ["OtHours"] = Hours("AdjustedOtHours", "OtHours"), ["DtHours"] = Hours("AdjustedDtHours", "DtHours"),
            ["Subs"] = DocQuery.Num(t["Subs"]) ?? 0m, ["Travel"] = DocQuery.Num(t["Travel"]) ?? 0m,
            ["TimeIn"] = t["TimeIn"]?.DeepClone(), ["TimeOut"] = t["TimeOut"]?.DeepClone() ?? t["TimeIn"]?.DeepClone(),
            ["TnM"] = DocQuery.Bool(t["TnM"]) ?? false,
        };
        if (!full) return row;
        row["Cost"] = Hours("AdjustedCost", "Cost");
        row["OtCost"] = Hours("AdjustedOtCost", "OtCost");
        row["DtCost"] = Hours("AdjustedDtCost", "DtCost");
        row["VacationPay"] = DocQuery.Num(t["VacationPay"]) ?? 0m;
        row["WCPay"] = DocQuery.Num(t["WCPay"]) ?? 0m;
        row["Rate"] = DocQuery.Num(t["Rate"]) ?? 0m;
        row["WCCode"] = t["WCCode"]?.DeepClone();
        row["timecardId"] = DocumentStore.Str(t, "id");
        if (DocQuery.Num(t["PayDate"]) is { } pay && DateTime.TryParseExact(((long)pay).ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var paid))
            row["PayDate"] = paid;
        return row;
    }
}
