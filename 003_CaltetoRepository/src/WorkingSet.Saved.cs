namespace Calteto.Repository;

using DynamicData.Kernel;

public partial class WorkingSet<T>
{
	// The saved document may also be held by other repositories; each one drops its pending
	// new or delete entry for it (IDocumentEX.Saved).
	private void MarkSaved(string id)
	{
		if (string.IsNullOrEmpty(id))
			return;
		var doc = _scache.Lookup(id).ValueOrDefault() ?? _typeCache.Find(id);
		doc?.Saved(_loc);
	}
}
