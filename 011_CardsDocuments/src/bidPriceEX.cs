/*
 * Extension helpers that move from a price to its groups, nests, parts and bid, copy a price, and
 * classify a calculation's job type.
 */
using Calteto.Repository;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cards.Documents
{
	public static class bidPriceEX
	{
		public static ReadOnlyObservableCollection<bidGroup> Groups(this bidPrice alt, ILocator loc)
		{
			// The id is copied into a local, so the filter compares against a fixed string. The
			// result is a refreshing collection of groups whose parentId is this price.
			string id = alt.Id;
			return alt.RefreshQuery((bidGroup b) => b.parentId, (bidGroup dwg) => dwg.parentId == id, loc);
		}

		public static ReadOnlyObservableCollection<bidNest> Nests(this bidPrice alt, ILocator loc)
		{
			string id = alt.Id;
			return alt.RefreshQuery((bidNest b) => b.parentId, (bidNest dwg) => dwg.priceId == id, loc);
		}
		public static bidPrice Price(this bidNest n, ILocator loc)
		{
			return loc.CacheItem<bidPrice>( n.priceId);
		}
		public static bid Bid(this bidPrice alt, ILocator loc)
		{
			return loc.CacheItem<bid>(alt.bidId);
		}
		public static IEnumerable<bidPart> AllParts(this bidPrice alt, ILocator loc) => calculationEX.AllParts((IBidItem)alt, loc);

		public static bidPrice Copy(this bidPrice bd)
		{
			return DocumentCopier.CloneNew(bd);
		}
		/// <summary>
		/// Checks run in order: resale, then the fob flag, then nonzero totals. For example, a fob
		/// total of 0 with an install total of 500 gives Install. An exception in any check returns
		/// an empty string, the same result as no match.
		/// </summary>
		public static string CalculateJobType(this ICalculation a, ILocator loc)
		{
			try
			{
				if (a.IsResale(loc)) return "Resale";
				if (a.fob) return "FOB";
				bool hasFob = false;
				bool hasInstall = false;
				if (a.Calculation.Fob.Total != 0) hasFob = true;
				if (a.Calculation.Install.Total != 0) hasInstall = true;
				if (hasFob && hasInstall) return "FOB/Install";
				if (hasFob) return "FOB";
				if (hasInstall) return "Install";
			}
			catch
			{
			}
			return "";
		}
	}
}
