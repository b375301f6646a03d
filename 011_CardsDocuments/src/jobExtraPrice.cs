/*
 * Price sub-document of a job extra, copied from a bid price. It holds bid ids, name, base and FOB
 * flags, job type, price type and a calculation. DisplayPrice is derived from price and
 * RoundPrice, so both setters re-raise it. IsAccepted is derived from PriceType. Neither is
 * serialized.
 */
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public class jobExtraPrice : SubDocument, IJobExtraPrice
{
	bool roundPrice;

	string bidId1;
	string bidNo;
	string bidPriceId1;
	string name;
	bool isBase;
	bool includeInBase;
	bool fob1;
	bool isActive;
	decimal price1;
	string jobType;
	ExtraPriceType? priceType;
	bool isOld;

	public string bidId
	{
		get
		{
			return bidId1;
		}
		set
		{
			Set(ref bidId1, value);
		}
	}

	public string BidNo
	{
		get
		{
			return bidNo;
		}
		set
		{
			Set(ref bidNo, value);
		}
	}

	public string bidPriceId
	{
		get
		{
			return bidPriceId1;
		}
		set
		{
			Set(ref bidPriceId1, value);
		}
	}

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			Set(ref name, value);
		}
	}

	public bool IsBase
	{
		get
		{
			return isBase;
		}
		set
		{
			Set(ref isBase, value);
		}
	}

	public bool IncludeInBase
	{
		get
		{
			return includeInBase;
		}
		set
		{
			Set(ref includeInBase, value);
		}
	}

	public bool fob
	{
		get
		{
			return fob1;
		}
		set
		{
			Set(ref fob1, value);
		}
	}

	public bool IsActive
	{
		get
		{
			return isActive;
		}
		set
		{
			Set(ref isActive, value);
		}
	}

	/// <summary>
	/// When roundPrice is set, the price is rounded to whole units, otherwise to two decimal
	/// places. For example, 12.345 shows as 12 with rounding on and about 12.35 or 12.34 without,
	/// depending on MathExt.RoundTo.
	/// </summary>
	[JsonIgnore]
	public decimal DisplayPrice
	{
		get
		{
			if (roundPrice)
			{
				return MathExt.RoundTo(price1, 0);
			}
			return MathExt.RoundTo(price1, 2);
		}
	}

	public decimal price
	{
		get
		{
			return price1;
		}
		set
		{
			Set(ref price1, value);
			// Raised after every set, even when the price did not change.
			RaisePropertyChanged(nameof(DisplayPrice));
		}
	}

	public bool RoundPrice
	{
		get => roundPrice;
		set
		{
			// RoundPriceUpdated is passed to Set as a callback, so the change can re-raise
			// DisplayPrice.
			Set(ref roundPrice, value, RoundPriceUpdated);
		}
	}

	void RoundPriceUpdated(string arg1, bool arg2)
	{
		RaisePropertyChanged(nameof(DisplayPrice));
	}

	public string JobType
	{
		get
		{
			return jobType;
		}
		set
		{
			Set(ref jobType, value);
		}
	}

	public ExtraPriceType? PriceType
	{
		get
		{
			return priceType;
		}
		set
		{
			Set(ref priceType, value);
		}
	}

	/// <summary>
	/// True only for ACCEPTED or CREDIT. A null PriceType gives false.
	/// </summary>
	[JsonIgnore]
	public bool IsAccepted => priceType is ExtraPriceType.ACCEPTED or ExtraPriceType.CREDIT;

	public bool IsOld
	{
		get
		{
			return isOld;
		}
		set
		{
			Set(ref isOld, value);
		}
	}

	BidCalculation _calculation;

	public BidCalculation Calculation
	{
		get
		{
			return _calculation;
		}
		set
		{
			Set(ref _calculation, value);
		}
	}
}
