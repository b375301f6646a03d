namespace Cards.Services;

using System.Text.Json;
using System.Text.Json.Nodes;
using Cards.Documents;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;

/// <summary>
/// Merges two conflicting versions of a document and asks about differences only.
/// The server version is remembered as the edit base before the merged document is retried.
/// </summary>
public sealed class DocumentSaveConflictResolver : ISaveConflictResolver
{
	private readonly IServiceProvider _services;

	/// <summary>
	/// Builds the resolver from services so the optional conflict chooser is not required.
	/// </summary>
	/// <param name="services">Service provider.</param>
	public DocumentSaveConflictResolver(IServiceProvider services) => _services = services;

	/// <summary>
	/// Returns a document to save instead, or null to treat the conflict as unresolved.
	/// </summary>
	/// <param name="mine">The document the user wants to save.</param>
	/// <param name="theirs">The version currently on the server.</param>
	/// <returns>Merged document to retry, or null when choices are needed before saving.</returns>
	public async Task<IDocument?> PrepareRetry(IDocument mine, IDocument theirs)
	{
		// The server version carries its own tag, so the caller's tag is held here and restored
		// after the merged content is copied onto mine.
		var heldTag = mine.ETag;
		// Fields changed on only one side merge on their own; only fields changed on both sides
		// come back as conflicts.
		var result = DocumentThreeWayMerge.MergeDocuments(mine, theirs);
		if (result.Conflicts.Count > 0)
		{
			// The chooser is optional, so it is resolved here rather than injected; without one,
			// any conflict leaves the save unresolved.
			var chooser = _services.GetService<ISaveConflictChooser>();
			var picks = chooser == null ? null : await chooser.Choose(result.Conflicts);

			// No chooser, or the user backed out before choosing every field.
			if (picks == null || result.Conflicts.Any(c => !picks.ContainsKey(c.Path)))
				return null;
			// Runs only once every conflict path has a pick, so no field is left unmerged.
			result.ApplyAll(picks);
		}

		// The server version becomes the new edit base, so the next conflict compares against what
		// was on the server, not the stale base.
		var theirsJson = JsonSerializer.SerializeToNode(theirs, theirs.GetType(), DocumentEditBase.Options);
		if (theirsJson != null)
			DocumentEditBase.Remember(mine, theirsJson);
		// Copies onto the caller's instance rather than returning the merged one, so existing
		// references to mine see the merged values.
		DocumentThreeWayMerge.CopyOnto(mine, result.Document);
		mine.ETag = heldTag;
		return mine;
	}

	/// <summary>
	/// Marks the document just written as the new shared base.
	/// </summary>
	/// <param name="mine">Document after a successful save.</param>
	public void NoteSaved(IDocument mine) => DocumentEditBase.Remember(mine);
}
