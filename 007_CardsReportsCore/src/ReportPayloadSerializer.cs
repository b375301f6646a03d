using System;
using System.Text.Json;
using Calteto.Repository;
using Cards.Documents;

namespace Cards.Reports.Core;

/// <summary>
/// Reads a report data source sent with a render request back into an object of the type it names.
/// </summary>
public static class ReportPayloadSerializer
{
    /// <summary>
    /// Uses the shared document options, as the documents were written; an unknown type gives null.
    /// </summary>
    public static object? Deserialize(ReportDataSourcePayload payload)
    {
        var type = string.IsNullOrEmpty(payload.TypeName) ? null : Type.GetType(payload.TypeName);
        if (type is null || string.IsNullOrEmpty(payload.Json))
        {
            return null;
        }

        return JsonSerializer.Deserialize(payload.Json, type, GenericsService.DocumentJsonOptions);
    }
}
