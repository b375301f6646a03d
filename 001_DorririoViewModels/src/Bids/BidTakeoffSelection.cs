using System.Linq;
using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.ViewModels.Bids;

public static class BidTakeoffSelection
{
	/// <summary>
	/// An existing selection always wins; otherwise a bid with exactly one child selects that
	/// child, and any other count selects the bid itself.
	/// </summary>
	public static IDocumentVM ChooseDefaultCurrentItem(IDocumentVM current, bidVM bid)
	{
		if (current != null) return current;
		if (bid == null) return null;

		var items = bid.children;
		if (items == null) return null;

		if (items.Count == 1)
			return items.FirstOrDefault(); // single item → select it

		return bid; // zero or multiple items → select bid summary
	}
}
