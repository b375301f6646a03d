/*
 * Turns a BidCalculation into two-column summary rows, FOB beside install. GetLines emits fixed
 * cost categories in a set order. AddLabor, AddPercent and the profit and tax builders expand
 * summarized lists into several rows. Every row goes through AddLine, which drops a row when
 * hiding is on and both amounts are zero. GetSummaryData copies a bid and its active prices into
 * the data holders, whose properties call these builders.
 */
using Cards.Documents;
using System.Collections.Generic;

using Calteto.Repository;

namespace DorriRio.Bids {
    public static class BidSummaryDataEX {
        public static IEnumerable<SummaryLine> GetProfits(this BidCalculation c, bool hideempty) {
            List<SummaryLine> list = new List<SummaryLine>();
            list.AddPercent("Profit", c.Fob.Profits, c.Install.Profits, hideempty);
            return list;
        }
        public static IEnumerable<SummaryLine> GetTaxes(this BidCalculation c, bool hideempty) {
            List<SummaryLine> list = new List<SummaryLine>();
            list.AddPercent("Sales Tax", c.Fob.FobTaxes, c.Install.InstallTaxes, hideempty);
            return list;
        }

        /// <summary>
        /// A row is dropped only when both amounts are exactly zero. FOB 0 with install 150 is
        /// still kept, and the blank side shows whatever description was passed.
        /// </summary>
        private static void AddLine(this List<SummaryLine> list, string name, string fob, decimal fobamount, string install, decimal installamount, bool hideempty) {

            if (hideempty) {
                if (fobamount == 0.0m && installamount == 0.0m)
                    return;
            }

            list.Add(new SummaryLine(name, fob, fobamount, install, installamount));
        }
        /// <summary>
        /// Each side is summarized, and the entries are then paired by index. The shorter side is
        /// padded with zero cost and empty text. For example, 2 FOB entries and 1 install entry
        /// give 2 rows, and the second row's install column is blank.
        /// </summary>
        private static void AddPercent(this List<SummaryLine> list, string name, SummaryList<PercentTotal> fobpercent, SummaryList<PercentTotal> installpercent, bool hideempty) {
            var fobsum = RecalcSummary.Summarize(fobpercent);
            var instsum = RecalcSummary.Summarize(installpercent);

            int max = Math.Max(fobsum.Count, instsum.Count);
            bool first = true;
            for (int i = 0; i < max;i++) {
                decimal fobcost = 0.0m;
                decimal instcost = 0.0m;

                string fobdesc = "";
                string instdesc = "";
                if (i < fobsum.Count) {
                    fobcost = fobsum[i].Cost;
                    // The "0.00%" format multiplies by 100, so a Percent of 0.075 shows as
                    // "7.50%". FOB totals use the currency format; install totals use plain N2
                    // with no currency symbol.
                    fobdesc = $"{fobsum[i].Total:C2} @ {fobsum[i].Percent:0.00%}";
                }
                if (i < instsum.Count) {
                    instcost = instsum[i].Cost;
                    instdesc =$"{instsum[i].Total:N2} @ {instsum[i].Percent:0.00%}";
                }
                // Only the first pair carries the label. The first flag is cleared even when
                // AddLine drops that row, so if the first pair is all zero and hiding is on, no
                // emitted row shows the label.
                string name2 = first ? name : "";

                AddLine(list, name2, fobdesc, fobcost, instdesc, instcost, hideempty);
                first = false;
            }
        }


        /// <summary>
        /// Row order here is the order shown to the reader. Material rows keep their weight text
        /// even when they show zero cost, unless hiding removes them.
        /// </summary>
        public static IEnumerable<SummaryLine> GetLines(this BidCalculation c, bool hideempty) {
            List<SummaryLine> list = new List<SummaryLine>();
            list.AddLine("Material", $"{c.Fob.Weight:N2} lbs", c.Fob.Material, $"{c.Install.Weight:n2} lbs", c.Install.Material, hideempty);
            list.AddLine("Nested Material", $"{c.Fob.NestedWeight:N2} lbs", c.Fob.NestedMaterial, $"{c.Install.NestedWeight:N2} lbs", c.Install.NestedMaterial, hideempty);

            list.AddLine("Galvanize", "", c.Fob.Galvanize, "", c.Install.Galvanize, hideempty);
            list.AddLine("Misc", "", c.Fob.Misc, "", c.Install.Misc, hideempty);
            list.AddLine("Paint", "", c.Fob.Painting, "", c.Install.Painting, hideempty);
            list.AddLabor("Shop Labor", c.Fob.ShopHours, c.Install.ShopHours, hideempty);
            list.AddLabor("Field Labor", c.Fob.FieldHours, c.Install.FieldHours, hideempty);
            list.AddLine("Detailing", "", c.Fob.Detailing, "", c.Install.Detailing, hideempty);
            list.AddLine("Sublet", "", c.Fob.Sublet, "", c.Install.Sublet, hideempty);
            list.AddLine("Buyout", "", c.Fob.Buyout, "", c.Install.Buyout, hideempty);
            list.AddLine("Field Trips", "", c.Fob.FieldTrips, "", c.Install.FieldTrips, hideempty);
            list.AddLine("Delivery", "", c.Fob.Delivery, "", c.Install.Delivery, hideempty);
            list.AddLine("Crane/Rig", "", c.Fob.Crane, "", c.Install.Crane, hideempty);
            list.AddLine("Forklist/Scissorlift/Rental", "", c.Fob.Rental, "", c.Install.Rental, hideempty);
            list.AddLine("Travel + Subsistence", "", c.Fob.TravelSub, "", c.Install.TravelSub, hideempty);
            return list;
        }
        /// <summary>
        /// Returns the bid summary plus one price entry per active price, in enumeration order. All
        /// entries share the same hideempty flag. The address is cloned; the other fields are
        /// assigned directly.
        /// </summary>
        public static (BidSummaryData, IEnumerable<BidPriceData>) GetSummaryData(this IBid b, bool hideempty, ILocator loc) {
            BidSummaryData sum = new BidSummaryData();
            sum.number = b.number;
            sum.address = b.address?.Clone();
            sum.Revision = b.Revision;
            sum.customer = b.customer;
            sum.name = b.name;
            sum.HideEmpty = hideempty;
            sum.FullDisplayDescription = b.FullDisplayDescription;
            sum.Calculation = b.Calculation;
            sum.DisplayPrice = b.DisplayPrice;

            List<BidPriceData> alt = new List<BidPriceData>();
            // IsActive is never set here, so every entry built in this loop keeps its default
            // false.
            foreach (var o in b.ActivePrices(loc)) {

                BidPriceData ns = new BidPriceData();
                ns.FullDisplayDescription = o.FullDisplayDescription;
                ns.DisplayPrice = o.DisplayPrice;
                ns.HideEmpty = hideempty;
                ns.Calculation = o.Calculation;

                alt.Add(ns);
            }

            return (sum, alt);

        }

        /// <summary>
        /// Works like AddPercent but for hours and rate, with cost taken from the summary rather
        /// than computed here. For example, 12.5 hours at 65 shows "12.50 @ $65.00" under a US
        /// culture, with currency text following the current culture.
        /// </summary>
        private static void AddLabor(this List<SummaryLine> list, string name, SummaryList<HoursRate> foblabor, SummaryList<HoursRate> installlabor, bool hideempty) {
            var focsum = RecalcSummary.Summarize(foblabor);
            var instsum = RecalcSummary.Summarize(installlabor);
            int max = Math.Max(focsum.Count, instsum.Count); ;
            bool first = true;
            for (int i = 0;i < max; i++) {
                decimal fobcost = 0.0m;
                decimal instcost = 0.0m;
                string fobdesc = "";
                string instdesc = "";
                if (i < focsum.Count) {
                    fobcost = focsum[i].Cost;
                    fobdesc = $"{focsum[i].Hours:N2} @ {focsum[i].Rate:C}";
                }

                if (i < instsum.Count) {
                    instcost = instsum[i].Cost;
                    instdesc = $"{instsum[i].Hours:N2} @ {instsum[i].Rate:C}";
                }


                list.AddLine(first ? name : "", fobdesc, fobcost, instdesc, instcost, hideempty);
                first = false;
            }
        }
    }
}
