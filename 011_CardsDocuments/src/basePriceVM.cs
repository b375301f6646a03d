/*
 * A view model for basePrice documents, built on CalculationVM. It passes through price, job,
 * rate, tax and profit fields to doc, along with its reset, job-type and Set... methods. The one
 * setter with its own logic is useDifferentRates. When that flag goes from true to false on a
 * bidPrice, the view model looks up the owning bid and calls BidCalculationEX.UpdateRates with the
 * price and that bid before it stores the new flag.
 */
using System.Reactive.Linq;
using Calteto.Repository;

namespace Cards.Documents;

public class basePriceVM<T> : CalculationVM<T>, IBasePriceVM where T : basePrice
{
  public basePriceVM(T _doc, ILocator loc)
      : base(_doc, loc)
  {
  }

  public basePriceVM(ILocator loc)
      : base(loc)
  {
  }

  /// <summary>
  /// Hands out doc's collection object itself, so changes made through it are changes to doc's
  /// Glue.
  /// </summary>
  public ObservableDocumentCollection<Glue> Glue { get => doc.Glue; set => doc.Glue = value; }

  /// <summary>
  /// Overrides the virtual Rates from CalculationVM, but still reads and writes doc.Rates.
  /// </summary>
  public override BidRates Rates { get => doc.Rates; set => doc.Rates = value; }
  public override string DisplayDescription => doc.DisplayDescription;

  public decimal price { get => doc.price; set => doc.price = value; }

  public decimal fobPrice { get => doc.fobPrice; set => doc.fobPrice = value; }

  public double difficulty { get => doc.difficulty; set => doc.difficulty = value; }

  /// <summary>
  /// Read-only here. Settable price inputs are price, fobPrice and manualPrice.
  /// </summary>
  public decimal grandtotal => doc.grandtotal;

  /// <summary>
  /// Nullable, so null is a separate state from a manual price of zero.
  /// </summary>
  public decimal? manualPrice { get => doc.manualPrice; set => doc.manualPrice = value; }

  public void ResetDisplayPrice()
  {
    doc.ResetDisplayPrice();
  }

  public decimal RoundedAmount => doc.RoundedAmount;

  public decimal PercentCompelete { get => doc.PercentCompelete; set => doc.PercentCompelete = value; }

  public string JobType { get => doc.JobType; set => doc.JobType = value; }

  public void UpdateJobType(ILocator loc)
  {
    doc.UpdateJobType(loc);
  }

  public string number { get => doc.number; set => doc.number = value; }

  public string Name { get => doc.Name; set => doc.Name = value; }

  public string NickName { get => doc.NickName; set => doc.NickName = value; }

  /// <summary>
  /// Goes through doc's SetTaxRate, while the taxRate property setter writes doc.taxRate directly.
  /// </summary>
  public void SetTaxRate(decimal value)
  {
    doc.SetTaxRate(value);
  }

  public void SetProfitPercent(decimal value)
  {
    doc.SetProfitPercent(value);
  }

  public bidPriceType? PriceType { get => doc.PriceType; set => doc.PriceType = value; }

  public bool PriceAccepted { get => doc.PriceAccepted; set => doc.PriceAccepted = value; }

  public string JobExtraIdAccepted { get => doc.JobExtraIdAccepted; set => doc.JobExtraIdAccepted = value; }

  public bool HasTax => doc.HasTax;

  public string Description => doc.Description;

  /// <summary>
  /// The name follows the ShouldSerialize{Property} pattern that serializers such as Json.NET look
  /// for on Rates. The answer comes from doc.
  /// </summary>
  public bool ShouldSerializeRates()
  {
    return doc.ShouldSerializeRates();
  }

  #region Rates

  public decimal fieldRate { get => doc.fieldRate; set => doc.fieldRate = value; }

  public decimal fieldOTRate { get => doc.fieldOTRate; set => doc.fieldOTRate = value; }

  public decimal fieldDTRate { get => doc.fieldDTRate; set => doc.fieldDTRate = value; }

  public decimal fieldNightRate { get => doc.fieldNightRate; set => doc.fieldNightRate = value; }

  public decimal shopRate { get => doc.shopRate; set => doc.shopRate = value; }

  public decimal shopOTRate { get => doc.shopOTRate; set => doc.shopOTRate = value; }

  public decimal shopDTRate { get => doc.shopDTRate; set => doc.shopDTRate = value; }

  public decimal taxRate { get => doc.taxRate; set => doc.taxRate = value; }

  public decimal profitPercent { get => doc.profitPercent; set => doc.profitPercent = value; }

  public decimal detailingPercent { get => doc.detailingPercent; set => doc.detailingPercent = value; }

  public decimal bondPercent { get => doc.bondPercent; set => doc.bondPercent = value; }

  public decimal detailingRate { get => doc.detailingRate; set => doc.detailingRate = value; }

  public decimal galvRate { get => doc.galvRate; set => doc.galvRate = value; }

  public bool useDifferentRates
  {
    get => doc.useDifferentRates;
    set
    {
      // The rate update runs only on a true-to-false change. Setting true, or setting false when
      // the flag is already false, goes straight to the assignment below.
      if ((value == false) && doc.useDifferentRates)
      {
        // Only bidPrice documents can reach their bid. For other basePrice types the flag is just
        // cleared.
        if (doc is bidPrice bidPrice)
        {
          var bid = bidPriceEX.Bid(bidPrice, Locator);
          if (bid is not null)
          {
            // This runs while doc.useDifferentRates is still true, since the new value is written
            // only afterwards.
            BidCalculationEX.UpdateRates((IBidRates)bidPrice, bid);
          }
        }
      }
      // Written in every case, including when no bid was found and no rates were updated.
      doc.useDifferentRates = value;
    }
  }

  /// <summary>
  /// Comes from doc.DisplayPrice, a separate member from grandtotal and RoundedAmount.
  /// </summary>
  public decimal DisplayPrice => doc.DisplayPrice;

  public bool RoundPrice { get => doc.RoundPrice; set => doc.RoundPrice = value; }

  public bool TaxInstallProfit { get => doc.TaxInstallProfit; set => doc.TaxInstallProfit = value; }

  public bool ProfitOnTax { get => doc.ProfitOnTax; set => doc.ProfitOnTax = value; }

  #endregion

  public bool resale { get => doc.resale; set => doc.resale = value; }

  public bool IsCredit => doc.IsCredit;
}
