/*
 * Holds the data for a bid summary: the bid's header fields plus its calculation, and the
 * alternate prices that carry their own calculation. Each exposes summary rows as computed
 * properties. The rows are rebuilt from Calculation by extension methods on every read and are not
 * cached.
 */
using Cards.Documents;

namespace DorriRio.Bids {
    public class BidSummaryData {
        public string? number { get; set; }
        public address? address { get; set; }
        public string? Revision { get; set; }
        public businessRecord? customer { get; set; }
        public string? name { get; set; }
        public string FullDisplayDescription { get; set; }
        public BidCalculation? Calculation { get; set; }
        public decimal DisplayPrice { get; set; }
        public bool HideEmpty { get; set; }
        /// <summary>
        /// Only Lines follows HideEmpty; Profits, Taxes and Bonds always pass true. The
        /// null-forgiving operator does no check, so Lines, Profits and Taxes throw if Calculation
        /// was never set.
        /// </summary>
        public IEnumerable<SummaryLine> Lines => Calculation!.GetLines(HideEmpty);
        public IEnumerable<SummaryLine> Profits => Calculation!.GetProfits(true);
        public IEnumerable<SummaryLine> Taxes => Calculation!.GetTaxes(true);
        public IEnumerable<SummaryLine> Bonds => Calculation!.GetBonds(true);
    }
    public class BidPriceData {
        public string? FullDisplayDescription { get; set; }
        public BidCalculation? Calculation { get; set; }
        public decimal DisplayPrice { get; set; }
        public bool IsActive { get; set; }
        public bool HideEmpty { get; set; }
        /// <summary>
        /// Same row properties as the bid summary, but for one alternate price; HideEmpty is copied
        /// in per price.
        /// </summary>
        public IEnumerable<SummaryLine> Lines => Calculation!.GetLines(HideEmpty);
        public IEnumerable<SummaryLine> Profits => Calculation!.GetProfits(true);
        public IEnumerable<SummaryLine> Taxes => Calculation!.GetTaxes(true);
        public IEnumerable<SummaryLine> Bonds => Calculation!.GetBonds(true);
    }
}
