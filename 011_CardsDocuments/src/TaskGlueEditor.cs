/*
 * Links a glueable item to a target and labels the link. Publish stores the target document if the
 * locator cannot find it yet, then sets the glue's description to the target's number and its name
 * to the party name and publishes both for display. Remove only forwards to the item.
 */
using Calteto.Repository;

namespace Cards.Documents;

public static class TaskGlueEditor
{
	public static Glue Add(IGlueableVM item, IGlueTarget target)
	{
		var link = item.GlueTo(target, "GeneralGlue");
		Publish(link, target, item.Locator);
		item.UpdateGlueText();
		return link;
	}

	public static void Publish(Glue? glue, IGlueTarget? target, ILocator loc)
	{
		if (glue is null || target is null)
			return;
		Remember(loc, target);
		var number = target.GlueDescription(loc).NumberOnly();
		// When the target's description yields no number, the glue's own number is used.
		if (number.Length is 0)
			number = glue.GlueNumber(loc);
		var party = target.GluePartyName(loc);
		if (string.Equals(glue.Description ?? "", number, StringComparison.Ordinal) is false)
			glue.Description = number;
		// An empty party name leaves the existing name in place.
		if (party.Length > 0 && string.Equals(glue.Name ?? "", party, StringComparison.Ordinal) is false)
			glue.Name = party;
		glue.PublishDisplayText(number);
		glue.PublishResolvedName(party);
	}

	public static void Remove(IGlueableVM item, Glue glue) =>
		item.DeleteGlue(glue);

	private static void Remember(ILocator loc, IGlueTarget target)
	{
		if (loc is null || TargetDocument(target) is not { } document
			|| string.IsNullOrEmpty(document.Id))
			return;
		if (loc.FindGlueTarget(document.Id) is not null)
			return;
		// A failed store is ignored so the link still completes; OutOfMemoryException still
		// propagates.
		try
		{
			loc.Repository().StoreDocument(document);
			document.AcceptChanges();
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
		}
	}

	/// <summary>
	/// A search row counts through its wrapped document; other targets count only if they are
	/// documents.
	/// </summary>
	private static IDocument? TargetDocument(IGlueTarget target) =>
		target switch
		{
			SearchWrapper { Item: IDocument item } => item,
			IDocument document => document,
			_ => null,
		};
}
