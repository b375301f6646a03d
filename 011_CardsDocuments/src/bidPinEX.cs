/*
 * Manages per-user pins on bids, where a pin is a bidPin document that links a bid id to the
 * current user's id. Pin, UnPin and TogglePin create or delete these documents, and IsPinned
 * checks the cache for one. SetIsPinned brings a set of bids in line with a set of pins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents
{
	public static class bidPinEX
	{
		public static bool IsPinned(this IBid j, ILocator loc)
		{
			user u = loc.GetUser();
			ReadOnlyCollection<bidPin> pins = j
				.CacheQuery((bidPin p) => p.userId == u.Id && p.bidId == j.Id, loc);

			return pins.Count > 0;
		}

		public static bool IsPinned(this bidVM j)
		{
			user u = j.Locator.GetUser();

			ReadOnlyCollection<bidPin> pins = j.CacheQuery(
				(bidPin p) => p.userId == u.Id && p.bidId == j.Id, j.Locator);

			return pins.Count > 0;
		}

		public static bid Bid(this bidPin p, ILocator loc)
		{
			return loc.CacheItem<bid>(p.bidId);
		}

		public static void SetIsPinned(this IEnumerable<bid> bids, ILocator loc)
		{
			DocumentSet<bidPin> pins = loc.GetCache<bidPin>().Connect().DocumentSet();
			SetIsPinned(bids, pins, loc);
		}
		/// <summary>
		/// Every bid that a pin resolves to is set pinned and remembered, and every other bid in
		/// the list is then set unpinned. Pins whose bid is not found are skipped, and a null pin
		/// set unpins all given bids.
		/// </summary>
		public static void SetIsPinned(this IEnumerable<bid> bids, IEnumerable<bidPin> pins, ILocator loc)
		{
			if (bids is null)
				return;
			List<IBid> bs = new List<IBid>();
			if (pins is not null)
				foreach (bidPin p in pins)
				{
					IBid? b = p.Bid(loc);
					if (b is null)
						continue;
					b.SetPin(true, loc);
					bs.Add(b);
				}
			foreach (bid b in bids)
			{
				if (bs.Contains(b)) continue;
				b.SetPin(false, loc);
			}
		}

		/// <summary>
		/// This toggles only when the current state differs, so repeating a call with the same
		/// value changes nothing.
		/// </summary>
		public static void SetPin(this IBid b, bool ispinned, ILocator loc)
		{
			if (b.IsPinned(loc) != ispinned)
				b.TogglePin(loc);
		}

		public static void Pin(this IBid b, ILocator loc)
		{
			user u = loc.GetUser();
			bool pinned = b.CacheQuery((bidPin p) => p.bidId == b.Id && p.userId == u.Id, loc).Any();
			if (pinned)
				return;

			bidPin pin = new ();
			pin.SetNewId();
			pin.bidId = b.Id;
			pin.userId = u.Id;
			b.StoreNew(pin, loc);
		}
		public static void UnPin(this IBid b, ILocator loc)
		{
			user u = loc.GetUser();
			// Every matching pin is deleted, including any duplicates for the same user and bid.
			List<bidPin> pins = b.CacheQuery((bidPin p) => p.bidId == b.Id && p.userId == u.Id, loc).ToList();
			foreach (bidPin p in pins)
			{
				p.Delete(loc);
			}
		}
		public static void TogglePin(this IBid b, ILocator loc)
		{
			if (b.IsPinned(loc))
			{
				b.UnPin(loc);
				return;
			}
			b.Pin(loc);
		}
	}
}
