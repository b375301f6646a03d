/*
 * Merges one group of keys from base, mine and theirs JSON objects into one result.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Cards.Documents;

public interface IThreeWayMergeGroup
{
    IReadOnlyList<string> Keys { get; }

    JsonObject Merge(JsonObject baseValues, JsonObject mine, JsonObject theirs);
}
