/*
 * Loads documents whose ids are held in an object's Glue collection, using a DynamicService
 * resolved through the locator. Job is a shortcut that loads a work scope's glued job.
 */
using Cards.Documents;
using Calteto.Repository;

namespace Cards.Services;

public static class ScopeGlueExtensions
{
    public static Task<job> Job(this WorkScope s, ILocator loc) => s.LoadGluedDoc<job>(loc);

    /// <summary>
    /// Only the first id of type T is loaded; empty glue or no id of that type gives null.
    /// </summary>
    public static async Task<T> LoadGluedDoc<T>(this IGlueable s, ILocator loc) where T : class, IDocument
    {
        var g = s.Glue;
        if (g.Any())
        {
            string id = g.GetIds<T>().ToArray().FirstOrDefault();
            if (id is not null)
            {
                DynamicService service = (loc.Resolve<DynamicService>());
                return (await service.Load<T>(id));
            }
        }
        return default(T);
    }

    /// <summary>
    /// Empty glue or no ids of type T gives null, not an empty sequence, so callers must check for
    /// null.
    /// </summary>
    public static async Task<IEnumerable<T>> LoadGluedDocs<T>(this IGlueable s, ILocator loc) where T : class, IDocument
    {
        var g = s.Glue;
        if (g.Any())
        {
            string[] id = g.GetIds<T>().ToArray();
            if (id.Any())
            {
                DynamicService service = (loc.Resolve<DynamicService>());
                return (await service.LoadMany<T>(id));
            }
        }
        return null;
    }
}
