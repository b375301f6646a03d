/*
 * Request and response shapes for looking up msize and mtype records. MSizeQuery names a record by
 * id or alias and says which kind of result it wants through ReturnType. MSizeResult holds either
 * single records or lists, and MSizeAliasResult returns names only as strings.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Cards.Documents;

public class  MSizeQuery
{
    public string? MTypeId { get; set; }
    public string? MSizeAlias { get; set; }
    public string? MTypeAlias { get; set; }
    public string? MSizeId { get; set; }
    public MSizeQueryReturnType ReturnType { get; set; }
}

public class MSizeResult
{
    /// <summary>
    /// Members left null are dropped from the JSON, so a response carries only the shape its
    /// ReturnType selected.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public msize? MSize { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public mtype? MType { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<msize>? MSizes { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<mtype>? MTypes { get; set; }
    public MSizeQueryReturnType ReturnType { get; set; }
}

public class MSizeAliasResult
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<string>? MSizes { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<string>? MTypes { get; set; }
    public MSizeQueryReturnType ReturnType { get; set; }
}
