using System.Text.Json;

namespace Cards.Documents;

public static class JsonDocumentConvertEX
{
    /// <summary>
    /// The documents that deserialize as T; any that fail are left out.
    /// </summary>
    public static IEnumerable<T> SafeConvert<T>(this IEnumerable<JsonDocument> docs) where T : IDocument
    {
        var list = new List<T>();
        foreach (var json in docs)
        {
            try
            {
                if (GenericsService.Deserialize<T>(json) is T doc)
                    list.Add(doc);
            }
            catch (JsonException)
            {
            }
        }
        return list;
    }
}
