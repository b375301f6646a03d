// Stand-in for the program's HTTP API server, written from the client's callers (010 BaseHttpService2 and
// the services built on it). This file: the document store, Cosmos-style, kept per company in memory and,
// when a file is named ("store" setting), in one JSON file so a run can be looked at.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dorririo.Api;

/// <summary>Documents per company, as raw JSON so fields the server does not know round-trip.</summary>
public sealed class DocumentStore
{
    readonly Dictionary<string, Dictionary<string, JsonObject>> _companies = new(StringComparer.Ordinal);
    // Attachments, PDFs and report layouts: bytes per company and key ("Attachment/<id>", "PDF/<name>", ...).
    readonly Dictionary<string, byte[]> _blobs = new(StringComparer.Ordinal);
    const string BlobsKey = "$blobs";
    readonly object _gate = new();
    readonly string? _file;

    /// <summary>Raised after a save (deleted=false) or a delete (deleted=true), with a copy of the document.</summary>
    public event Action<string, JsonObject, bool>? Changed;

    public DocumentStore(string? file)
    {
        _file = string.IsNullOrWhiteSpace(file) ? null : file;
        if (_file is not null && File.Exists(_file))
        {
            var root = JsonNode.Parse(File.ReadAllText(_file))?.AsObject() ?? new JsonObject();
            foreach (var (key, data) in root[BlobsKey]?.AsObject() ?? new JsonObject())
                _blobs[key] = Convert.FromBase64String(data!.GetValue<string>());
            foreach (var (company, docs) in root)
            {
                if (company == BlobsKey) continue;
                var map = Company(company);
                foreach (var d in docs?.AsArray() ?? new JsonArray())
                    if (d is JsonObject o && Str(o, "id") is { } id)
                        map[id] = (JsonObject)o.DeepClone();
            }
        }
    }

    Dictionary<string, JsonObject> Company(string company)
    {
        if (!_companies.TryGetValue(company, out var map))
            _companies[company] = map = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
        return map;
    }

    /// <summary>Copies of every document of the company.</summary>
    public List<JsonObject> All(string company)
    {
        lock (_gate)
            return Company(company).Values.Select(d => (JsonObject)d.DeepClone()).ToList();
    }

    /// <summary>Copies of the company's documents of one docType.</summary>
    public List<JsonObject> OfType(string company, params string[] types)
        => All(company).Where(d => types.Contains(Str(d, "docType"))).ToList();

    public JsonObject? Get(string company, string? id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        lock (_gate)
            return Company(company).TryGetValue(id, out var d) ? (JsonObject)d.DeepClone() : null;
    }

    /// <summary>
    /// Saves a document: 400 with a reason when it can't be stored, 412 with the stored document when the
    /// caller's _etag is stale (unless forced), else 200 with the stored copy carrying a new _etag and _ts.
    /// </summary>
    public (int Status, JsonNode? Body) Save(string company, Caller caller, JsonObject doc, bool force)
    {
        var id = Str(doc, "id");
        var type = Str(doc, "docType");
        if (string.IsNullOrEmpty(type) && id is not null && id.IndexOf('~') > 0)
            type = id[..id.IndexOf('~')];
        if (string.IsNullOrEmpty(type))
            return (400, JsonValue.Create("The document has no docType."));
        if (string.IsNullOrEmpty(id))
            id = $"{type}~{Guid.NewGuid()}";
        doc["id"] = id;
        doc["docType"] = type;

        JsonObject saved;
        lock (_gate)
        {
            var map = Company(company);
            if (map.TryGetValue(id, out var current) && !force)
            {
                var etag = Str(doc, "_etag");
                if (string.IsNullOrEmpty(etag))
                    return (412, JsonValue.Create("This document already exists. Reload it before saving again."));
                if (etag != Str(current, "_etag"))
                    return (412, current.DeepClone());
            }
            if (current is not null)
            {
                foreach (var keep in new[] { "createdOn", "createdBy", "createdById" })
                    if (doc[keep] is null && current[keep] is { } v) doc[keep] = v.DeepClone();
            }
            doc["CompanyId"] = company;
            if (string.IsNullOrEmpty(Str(doc, "createdById")))
            {
                doc["createdBy"] = caller.Email;
                doc["createdById"] = caller.UserId;
            }
            if (doc["createdOn"] is null)
                doc["createdOn"] = DateTime.UtcNow;
            doc["_etag"] = $"\"{Guid.NewGuid():N}\"";
            doc["_ts"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Kept as parsed JSON, so every value reads back the way a client's would.
            saved = JsonNode.Parse(doc.ToJsonString(ApiServer.Plain))!.AsObject();
            map[id] = (JsonObject)saved.DeepClone();
            Persist();
        }
        Changed?.Invoke(company, (JsonObject)saved.DeepClone(), false);
        return (200, saved);
    }

    /// <summary>Removes a document; false when it was not there.</summary>
    public bool Delete(string company, string? id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        JsonObject? gone;
        lock (_gate)
        {
            if (!Company(company).Remove(id, out gone)) return false;
            Persist();
        }
        Changed?.Invoke(company, gone, true);
        return true;
    }

    public byte[]? GetBytes(string company, string key)
    {
        lock (_gate)
            return _blobs.TryGetValue(company + "/" + key, out var b) ? b : null;
    }

    public void PutBytes(string company, string key, byte[] bytes)
    {
        lock (_gate)
        {
            _blobs[company + "/" + key] = bytes;
            Persist();
        }
    }

    void Persist()
    {
        if (_file is null) return;
        var root = new JsonObject();
        root[BlobsKey] = new JsonObject(_blobs.Select(b => KeyValuePair.Create(b.Key, (JsonNode?)Convert.ToBase64String(b.Value))));
        foreach (var (company, docs) in _companies)
            root[company] = new JsonArray(docs.Values.Select(d => (JsonNode)d.DeepClone()).ToArray());
        var tmp = _file + ".tmp";
        File.WriteAllText(tmp, root.ToJsonString(new JsonSerializerOptions(ApiServer.Plain) { WriteIndented = true }));
        File.Move(tmp, _file, true);
    }

    /// <summary>The string value at a property, or null.</summary>
    public static string? Str(JsonNode? node, string name)
        => node is JsonObject o && o[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}
