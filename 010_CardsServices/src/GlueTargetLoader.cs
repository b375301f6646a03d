/*
 * Finds which of the given ids name documents that cannot yet be resolved as glue targets, and
 * loads those documents into the repository. An id is kept only if it is non-empty, contains '~',
 * is unresolved and has not been seen already. The kept ids are grouped by the document type read
 * from each id, and each group is fetched through DynamicService by a reflected generic call. A
 * null argument, no missing ids or no service ends the call without loading anything.
 */
using System.Reflection;

using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public static class GlueTargetLoader
{
	public static async Task LoadMissing(ILocator loc, IRepository repository, IEnumerable<string> ids)
	{
		if (loc == null || repository == null || ids == null)
		{
			return;
		}
		List<string> missing = new();
		foreach (string x in ids)
		{
			if (!x.IsEmpty() && x.IndexOf('~') >= 0 &&
			    DocumentGlueEX.FindGlueTarget(loc, x) == null && !missing.Contains(x))
			{
				missing.Add(x);
			}
		}
		if (missing.Count == 0)
		{
			return;
		}
		DynamicService? service = loc.Current?.GetService<DynamicService>();
		if (service == null)
		{
			return;
		}
		foreach (var group in missing.GroupBy(GenericsService.DocumentTypeFromId))
		{
			// Groups whose type is unresolved or does not implement IDocument are skipped, because
			// LoadTyped requires IDocument.
			if (group.Key != null && typeof(IDocument).IsAssignableFrom(group.Key))
			{
				var docs = await LoadMany(service, group.Key, group.ToArray());
				if (docs.Count > 0)
				{
					repository.StoreItems(docs.Cast<object>());
				}
			}
		}
	}

	private static async Task<List<IDocument>> LoadMany(DynamicService service, Type type, string[] ids)
	{
		var method = typeof(GlueTargetLoader).GetMethod(nameof(LoadTyped), BindingFlags.NonPublic | BindingFlags.Static)!
			.MakeGenericMethod(type);
		return await (Task<List<IDocument>>)method.Invoke(null, new object[] { service, ids })!;
	}

	private static async Task<List<IDocument>> LoadTyped<T>(DynamicService service, string[] ids)
		where T : class, IDocument
	{
		var result = await service.LoadMany<T>(ids);
		// A null load result becomes an empty list, so the caller stores nothing for that group.
		return result?.Cast<IDocument>().ToList() ?? new List<IDocument>();
	}
}
