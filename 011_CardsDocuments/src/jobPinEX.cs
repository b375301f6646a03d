/*
 * Keeps per-user job pins as jobPin documents keyed by job id and the current user's id. Pin adds
 * one only when none exists, UnPin deletes all matches, and TogglePin and SetPin choose between
 * them based on IsPinned.
 */
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents
{
	public static class jobPinEX
	{
		public static job Job(this IJobPin p, ILocator loc)
		{
			return loc.GetCache<job>().Find(p.jobId);
		}

		public static bool IsPinned(this IJob j, ILocator loc)
		{
			var u = loc.GetUser();
			// The query set is disposed once the match check has been made.
			using (var pins = loc.CacheQuery<jobPin>(p => p.jobId == j.Id && p.userId == u.Id))
			{
                return pins.Any();
            }
		}

		public static void SetPin(this IJob b, bool ispinned, ILocator loc)
		{
			// Toggles only when the current state differs, so setting the same value twice has no
			// effect.
			if (b.IsPinned(loc) != ispinned) { b.TogglePin(loc); }
		}

        public static void Pin(this IJob j, ILocator loc)
        {
            var u = loc.GetUser();

            if (loc.CacheQuery<jobPin>(p => p.jobId == j.Id && p.userId == u.Id).Any()) { return; }

			var jp = new jobPin();
            jp.SetNewId();
            jp.jobId = j.Id;
            jp.userId = u.Id;
			j.StoreNew(jp, loc);
        }

        public static void UnPin(this IJob j, ILocator loc)
        {
            var u = loc.GetUser();
            // Matches are collected into a list first and each is deleted, so duplicate pins are
            // cleared too.
            var pins = loc.CacheQuery<jobPin>(p => p.jobId == j.Id && p.userId == u.Id).ToList();
			foreach (var pin in pins)
            {
                pin.Delete(loc);
            }
        }

        public static void TogglePin(this IJob j, ILocator loc)
        {
            if (j.IsPinned(loc)) { j.UnPin(loc); } else { j.Pin(loc); }
        }
    }
}
