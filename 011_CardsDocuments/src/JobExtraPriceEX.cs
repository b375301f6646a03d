/*
 * Extension methods that copy a bid price into a job extra price and fill in a missing job type.
 * AsExtraPrice and UpdateExtraPrice copy the fields and calculation, while the two Ensure methods
 * only touch a price whose job type is blank. Every path that has no stored job type falls back to
 * InferJobType. InferJobType picks a label from the resale flag, then the FOB flag, then which
 * calculation totals are non-zero.
 */
using Cards.Documents.Interfaces;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public static class JobExtraPriceEX
{
	/// <summary>
	/// Builds a fresh jobExtraPrice and fills it through UpdateExtraPrice.
	/// </summary>
	public static jobExtraPrice AsExtraPrice(this IBidPrice bp)
	{
		jobExtraPrice jp = new();
		UpdateExtraPrice(bp, jp);
		return jp;
	}

	public static void UpdateExtraPrice(this IBidPrice bp, IJobExtraPrice j)
	{
		j.bidId = bp.bidId;
		j.bidPriceId = bp.Id;
		j.BidNo = bp.number;
		j.Name = bp.Name;
		j.IsBase = bp.IsBase;
		j.IncludeInBase = bp.IncludeInBase;
		j.fob = bp.fob;
		j.IsActive = bp.IsActive;
		j.price = bp.price;
		j.RoundPrice = bp.RoundPrice;
		var jobType = bp.JobType;
		// A blank bid job type is replaced by one inferred from the bid's own flags and
		// calculation.
		if (string.IsNullOrWhiteSpace(jobType))
		{
			jobType = InferJobType(bp.fob, bp.Calculation, bp.resale);
		}
		// If inference also gives an empty string, the target keeps whatever JobType it already
		// had.
		if (!string.IsNullOrWhiteSpace(jobType))
		{
			j.JobType = jobType;
		}
		// The target gets a CloneNew result rather than sharing the bid's calculation instance.
		j.Calculation = bp.Calculation.CloneNew();
	}

	public static void EnsureCalculatedJobType(this IBasePrice price, ILocator loc)
	{
		if (!string.IsNullOrWhiteSpace(price.JobType))
		{
			return;
		}
		// UpdateJobType is tried first, and inference is used only if the job type is still blank
		// after it.
		price.UpdateJobType(loc);
		if (!string.IsNullOrWhiteSpace(price.JobType))
		{
			return;
		}
		var inferredJobType = InferJobType(price.fob, price.Calculation, price.resale);
		if (!string.IsNullOrWhiteSpace(inferredJobType))
		{
			price.JobType = inferredJobType;
		}
	}

	public static void EnsureJobType(this jobExtraPrice price)
	{
		if (!string.IsNullOrWhiteSpace(price.JobType))
		{
			return;
		}
		// Resale is passed as false because jobExtraPrice carries no resale flag, so this path
		// never yields "Resale".
		var inferredJobType = InferJobType(price.fob, price.Calculation, false);
		if (!string.IsNullOrWhiteSpace(inferredJobType))
		{
			price.JobType = inferredJobType;
		}
	}

	/// <summary>
	/// Flags come first: resale wins over fob. Only then are the totals checked. For example, fob
	/// false with Fob.Total 100 and Install.Total 0 gives "FOB", and both totals zero or a null
	/// calculation gives an empty string.
	/// </summary>
	public static string InferJobType(bool fob, BidCalculation calculation, bool resale)
	{
		if (resale)
		{
			return "Resale";
		}
		if (fob)
		{
			return "FOB";
		}
		var hasFob = (calculation?.Fob?.Total ?? 0m) != 0m;
		var hasInstall = (calculation?.Install?.Total ?? 0m) != 0m;
		if (hasFob && hasInstall)
		{
			return "FOB/Install";
		}
		if (hasFob)
		{
			return "FOB";
		}
		if (hasInstall)
		{
			return "Install";
		}
		return string.Empty;
	}
}
