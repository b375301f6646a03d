// Stand-in for the program's HTTP API server, written from the client's callers. This file: DynamicQueryParameters
// (011, as the client posts it) run over stored documents the way the Cosmos query the program's builder writes
// (011 Cards.Builder.DynamicQueryBuilderEX) would: docType, filters with implicit ands, brackets, And/Or, joins,
// Timestamp as changed-since, ORDER BY, OFFSET/LIMIT, projections, and paging with a continuation token.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dorririo.Api;

/// <summary>
/// Filters, sorts, pages and projects stored JSON documents in memory to answer a posted query, so
/// results follow Cosmos semantics only as far as the code below copies them.
/// </summary>
public static class DocQuery
{
    // OperationType numbers as the client sends them (011 OperationType).
    const int EqualsOp = 0, NotEquals = 1, GT = 2, GTE = 3, LT = 4, LTE = 5, Contains = 6, ContainsCS = 7,
        NotContains = 8, NotContainsCS = 9, IsDefined = 10, NotDefined = 11, IsNull = 12, NotNull = 13,
        IsObject = 14, NotObject = 15, IsPrimitive = 16, NotPrimitive = 17, IsNumber = 18, NotNumber = 19,
        IsArray = 20, NotArray = 21, IsBool = 22, NotBool = 23, IsString = 24, NotString = 25,
        ArrayContains = 26, NotArrayContains = 27, Between = 28, Open = 29, Close = 30, And = 31, Or = 32,
        StartsWith = 33, StartsWithCS = 34, EndsWith = 35, EndsWithCS = 36;
    // PropertyType numbers (011 PropertyType).
    const int TypeDate = 3, TypeArray = 4, TypeName = 6;

    public const int DefaultPageSize = 100;

    /// <summary>Runs the query; the result is all rows, or (when ReturnAllResults is false) one page.</summary>
    public static (List<JsonNode> Rows, bool HasMore, string? Token) Run(IEnumerable<JsonObject> docs, JsonObject p)
    {
        var docType = DocumentStore.Str(p, "DocType");
        var filters = (p["PropertiesAndValues"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new();
        var joins = (p["Joins"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new();
        long? since = Date(p["Timestamp"]) is { } ts ? ts.ToUnixTimeSeconds() : null;

        var rows = docs.Where(d => string.IsNullOrEmpty(docType) || DocumentStore.Str(d, "docType") == docType)
            .Where(d => since is null || (Num(d["_ts"]) ?? 0) >= since)
            .Where(d => Bindings(d, joins).Any(env => Matches(filters, env)))
            .ToList();

        foreach (var order in ((p["OrderBy"] as JsonArray)?.OfType<JsonObject>() ?? []).Reverse())
        {
            var path = DocumentStore.Str(order, "property") ?? "";
            var desc = Num(order["sort"]) == 1;
            rows = (desc ? rows.OrderByDescending(d => Path(d, path), Comparer)
                         : rows.OrderBy(d => Path(d, path), Comparer)).ToList();
        }

        int take = (int)(Num(p["Take"]) ?? 0), skip = (int)(Num(p["Skip"]) ?? 0);
        bool all = p["ReturnAllResults"] is not JsonValue rv || !rv.TryGetValue<bool>(out var b) || b;
        bool hasMore = false;
        string? token = null;
        if (all)
        {
            if (skip > 0 || take > 0)
                rows = rows.Skip(skip).Take(take).ToList();
        }
        else
        {
            int start = int.TryParse(DocumentStore.Str(p, "ContinuationToken"), out var t) ? t : skip;
            int size = take > 0 ? take : DefaultPageSize;
            hasMore = rows.Count > start + size;
            // The continuation token is only the next row offset written as a decimal string,
            // whereas Cosmos hands out opaque tokens.
            token = hasMore ? (start + size).ToString(CultureInfo.InvariantCulture) : null;
            rows = rows.Skip(start).Take(size).ToList();
        }

        var select = (p["SelectProperties"] as JsonArray)?.Select(DocQuery.Text).Where(s => !string.IsNullOrEmpty(s)).ToList();
        List<JsonNode> result = select is { Count: > 0 }
            ? rows.Select(d => (JsonNode)Project(d, select!)).ToList()
            : rows.Select(d => (JsonNode)d).ToList();
        return (result, hasMore, token);
    }

    /// <summary>SELECT r.a, r.b.c: each selected path under its last name; undefined ones are left out.</summary>
    static JsonObject Project(JsonObject doc, List<string?> paths)
    {
        var row = new JsonObject();
        foreach (var path in paths)
            if (Path(doc, path!) is { } v)
                row[path!.Split('.')[^1]] = v.DeepClone();
        return row;
    }

    /// <summary>One binding per combination of joined array elements (JOIN c IN r.Glue ...); without joins, r alone.</summary>
    static IEnumerable<Dictionary<string, JsonNode?>> Bindings(JsonObject doc, List<JsonObject> joins)
    {
        IEnumerable<Dictionary<string, JsonNode?>> envs = [new() { ["r"] = doc }];
        foreach (var j in joins)
        {
            var alias = DocumentStore.Str(j, "ValueDesig") ?? "r";
            var from = DocumentStore.Str(j, "PropertyDesig") ?? "r";
            var path = DocumentStore.Str(j, "Value") ?? DocumentStore.Str(j, "PropertyName") ?? "";
            envs = envs.SelectMany(env => (env.GetValueOrDefault(from) is { } src && Path(src, path) is JsonArray arr ? arr : new JsonArray())
                .Select(el => new Dictionary<string, JsonNode?>(env) { [alias] = el }));
        }
        return envs;
    }

    /// <summary>
    /// The filter list as the builder reads it: an And goes between two neighbours that both allow one,
    /// brackets group, and binds tighter than or.
    /// </summary>
    public static bool Matches(List<JsonObject> items, Dictionary<string, JsonNode?> env)
    {
        if (items.Count == 0) return true;
        var tokens = new List<JsonObject>();
        JsonObject? prev = null;
        foreach (var item in items)
        {
            if (Andable(item) && AndablePrev(prev))
                tokens.Add(new JsonObject { ["OperationType"] = And });
            tokens.Add(item);
            prev = item;
        }
        int pos = 0;
        return Expr(tokens, ref pos, env);
    }

    static int Op(JsonObject? q) => (int)(Num(q?["OperationType"]) ?? 0);
    static bool Andable(JsonObject q) => Op(q) is not (And or Or or Close);
    static bool AndablePrev(JsonObject? q) => q is not null && Op(q) is not (And or Or or Open);

    static bool Expr(List<JsonObject> t, ref int pos, Dictionary<string, JsonNode?> env)
    {
        bool result = Term(t, ref pos, env);
        while (pos < t.Count && Op(t[pos]) == Or)
        {
            pos++;
            result |= Term(t, ref pos, env);
        }
        return result;
    }

    static bool Term(List<JsonObject> t, ref int pos, Dictionary<string, JsonNode?> env)
    {
        bool result = Factor(t, ref pos, env);
        while (pos < t.Count && Op(t[pos]) == And)
        {
            pos++;
            result &= Factor(t, ref pos, env);
        }
        return result;
    }

    static bool Factor(List<JsonObject> t, ref int pos, Dictionary<string, JsonNode?> env)
    {
        if (pos >= t.Count) return true;
        var q = t[pos];
        if (Op(q) == Open)
        {
            pos++;
            if (pos < t.Count && Op(t[pos]) == Close) { pos++; return true; }
            bool inner = Expr(t, ref pos, env);
            if (pos < t.Count && Op(t[pos]) == Close) pos++;
            return inner;
        }
        if (Op(q) is Close or And or Or) return true;
        pos++;
        return Condition(q, env);
    }

    /// <summary>One condition against the document (or a joined element), with Cosmos' undefined rules.</summary>
    static bool Condition(JsonObject q, Dictionary<string, JsonNode?> env)
    {
        int op = Op(q);
        int ptype = (int)(Num(q["PropertyType"]) ?? 0);
        var name = DocumentStore.Str(q, "PropertyName") ?? "";
        if (name == "_type") name = "docType";
        var target = env.GetValueOrDefault(DocumentStore.Str(q, "PropertyDesig") ?? "r");
        bool defined = TryPath(target, name, out var v);
        JsonNode? value = q["Value"];
        if (ptype == TypeName)
            value = env.GetValueOrDefault(DocumentStore.Str(q, "ValueDesig") ?? "r") is { } vt && value is JsonValue nv && nv.TryGetValue<string>(out var vn) ? Path(vt, vn) : null;
        var values = (q["Values"] as JsonArray)?.ToList() ?? (value as JsonArray)?.ToList() ?? new List<JsonNode?>();

        switch (op)
        {
            case IsDefined: return defined;
            case NotDefined: return !defined;
            case IsNull: return defined && v is null;
            case NotNull: return !(defined && v is null);
            case IsObject: return v is JsonObject;
            case NotObject: return defined && v is not JsonObject;
            case IsArray: return v is JsonArray;
            case NotArray: return defined && v is not JsonArray;
            case IsPrimitive: return defined && v is null or JsonValue;
            case NotPrimitive: return v is JsonObject or JsonArray;
            case IsNumber: return Kind(v) == JsonValueKind.Number;
            case NotNumber: return defined && Kind(v) != JsonValueKind.Number;
            case IsBool: return Kind(v) is JsonValueKind.True or JsonValueKind.False;
            case NotBool: return defined && Kind(v) is not (JsonValueKind.True or JsonValueKind.False);
            case IsString: return Kind(v) == JsonValueKind.String;
            case NotString: return defined && Kind(v) != JsonValueKind.String;
        }
        if (!defined) return false;
        switch (op)
        {
            case EqualsOp: return Compare(v, value, ptype) == 0;
            case NotEquals: return Compare(v, value, ptype) is { } c && c != 0;
            case GT: return Compare(v, value, ptype) > 0;
            case GTE: return Compare(v, value, ptype) >= 0;
            case LT: return Compare(v, value, ptype) < 0;
            case LTE: return Compare(v, value, ptype) <= 0;
            case Between:
                return values.Count == 2 && Compare(v, values[0], ptype) >= 0 && Compare(v, values[1], ptype) <= 0;
            case ArrayContains:
            case NotArrayContains:
                bool has = ptype == TypeArray
                    ? values.Any(x => Compare(v, x, ptype) == 0)
                    : v is JsonArray arr && arr.Any(x => Compare(x, value, ptype) == 0 || (x is JsonObject && JsonNode.DeepEquals(x, value)));
                return op == ArrayContains ? has : (ptype == TypeArray || v is JsonArray) && !has;
        }
        if (Kind(v) != JsonValueKind.String || Text(value) is not { } s) return false;
        var text = Text(v)!;
        return op switch
        {
            Contains => text.Contains(s, StringComparison.OrdinalIgnoreCase),
            ContainsCS => text.Contains(s, StringComparison.Ordinal),
            NotContains => !text.Contains(s, StringComparison.OrdinalIgnoreCase),
            NotContainsCS => !text.Contains(s, StringComparison.Ordinal),
            StartsWith => text.StartsWith(s, StringComparison.OrdinalIgnoreCase),
            StartsWithCS => text.StartsWith(s, StringComparison.Ordinal),
            EndsWith => text.EndsWith(s, StringComparison.OrdinalIgnoreCase),
            EndsWithCS => text.EndsWith(s, StringComparison.Ordinal),
            _ => false, // arithmetic items (37-40) are not conditions
        };
    }

    /// <summary>
    /// Compares a stored value with a sent one. The client sends most values as text ("True", "12", dates in
    /// its culture), so text is read as the stored value's kind; null when the two can't be compared.
    /// </summary>
    public static int? Compare(JsonNode? stored, JsonNode? sent, int ptype = 0)
    {
        if (stored is null || sent is null)
            return stored is null && sent is null ? 0 : null;
        var kind = Kind(stored);
        if (ptype == TypeDate || (kind == JsonValueKind.String && Kind(sent) == JsonValueKind.String && LooksLikeDate(Text(sent))))
        {
            if (Date(stored) is { } a && Date(sent) is { } b) return a.CompareTo(b);
        }
        switch (kind)
        {
            case JsonValueKind.Number:
                return Num(sent) is { } n ? Num(stored)!.Value.CompareTo(n) : null;
            case JsonValueKind.True:
            case JsonValueKind.False:
                return Bool(sent) is { } bo ? (kind == JsonValueKind.True).CompareTo(bo) : null;
            case JsonValueKind.String:
                return Text(sent) is { } s ? Math.Sign(string.CompareOrdinal(Text(stored), s)) : null;
        }
        return JsonNode.DeepEquals(stored, sent) ? 0 : null;
    }

    static bool LooksLikeDate(string? s) => s is { Length: >= 8 } && (s.Contains('/') || (s.Length >= 10 && s[4] == '-' && s[7] == '-')) && Date(JsonValue.Create(s)) is not null;

    /// <summary>Orders values the way Cosmos does across kinds: undefined, null, false, true, numbers, strings.</summary>
    public static readonly IComparer<JsonNode?> Comparer = Comparer<JsonNode?>.Create((a, b) =>
    {
        // Path gives null for both a missing property and a JSON null, so both rank 0 here and
        // tie, whereas Cosmos sorts undefined before null.
        int Rank(JsonNode? n) => n is null ? 0 : Kind(n) switch
        {
            JsonValueKind.False => 1, JsonValueKind.True => 2, JsonValueKind.Number => 3, JsonValueKind.String => 4, _ => 5
        };
        int ra = Rank(a), rb = Rank(b);
        if (ra != rb) return ra.CompareTo(rb);
        return ra switch
        {
            3 => Num(a)!.Value.CompareTo(Num(b)!.Value),
            4 => string.CompareOrdinal(Text(a), Text(b)),
            _ => 0,
        };
    });

    public static JsonNode? Path(JsonNode? node, string path) => TryPath(node, path, out var v) ? v : null;

    /// <summary>Walks a dotted path (customer.Id); false when a step is undefined.</summary>
    public static bool TryPath(JsonNode? node, string path, out JsonNode? value)
    {
        value = node;
        if (string.IsNullOrEmpty(path)) return node is not null;
        // Cosmos property paths are case-sensitive, but each step here falls back to a
        // case-insensitive key match, so a query can match documents the real service would not.
        foreach (var step in path.Split('.'))
        {
            if (value is JsonObject o && o.TryGetPropertyValue(step, out var next)) value = next;
            // A C# name sent for a renamed JSON one ("Id" for "id") still finds it.
            else if (value is JsonObject oi && oi.FirstOrDefault(kv => string.Equals(kv.Key, step, StringComparison.OrdinalIgnoreCase)) is { Key: not null } kv) value = kv.Value;
            else if (value is JsonArray a && int.TryParse(step, out var i) && i >= 0 && i < a.Count) value = a[i];
            else { value = null; return false; }
        }
        return true;
    }

    public static JsonValueKind Kind(JsonNode? n) => n?.GetValueKind() ?? JsonValueKind.Null;

    public static string? Text(JsonNode? n) => n switch
    {
        JsonValue v when v.GetValueKind() == JsonValueKind.String => v.TryGetValue<string>(out var s) ? s : JsonSerializer.Deserialize<string>(v.ToJsonString()),
        JsonValue v => v.ToJsonString(),
        _ => null,
    };

    public static decimal? Num(JsonNode? n)
    {
        if (n is not JsonValue v) return null;
        if (v.GetValueKind() == JsonValueKind.Number) return decimal.TryParse(v.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        // The client formats numbers it sends as text in its own culture.
        if (v.GetValueKind() == JsonValueKind.String && (decimal.TryParse(Text(v), NumberStyles.Float, CultureInfo.InvariantCulture, out var s)
            || decimal.TryParse(Text(v), NumberStyles.Float, CultureInfo.CurrentCulture, out s))) return s;
        return null;
    }

    public static bool? Bool(JsonNode? n) => Kind(n) switch
    {
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.String when bool.TryParse(Text(n), out var b) => b,
        _ => null,
    };

    static readonly CultureInfo[] DateCultures = [CultureInfo.InvariantCulture, CultureInfo.CurrentCulture, CultureInfo.GetCultureInfo("en-US")];

    /// <summary>Reads ISO dates, the client's culture form (M/d/yyyy h:mm:ss tt) and Unix seconds.</summary>
    public static DateTimeOffset? Date(JsonNode? n)
    {
        if (Kind(n) == JsonValueKind.Number && Num(n) is { } secs && secs > 100000000 && secs < 10000000000)
            return DateTimeOffset.FromUnixTimeSeconds((long)secs);
        if (Kind(n) != JsonValueKind.String) return null;
        var s = Text(n)!;
        foreach (var c in DateCultures)
            if (DateTimeOffset.TryParse(s, c, DateTimeStyles.AssumeLocal, out var d)) return d;
        return null;
    }
}
