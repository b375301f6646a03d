/*
 * Builds the rows of a bid summary, each pairing an FOB column with an install column as display
 * text plus an amount. GetLines covers material, labor and other cost categories, while
 * GetProfits, GetTaxes and GetBonds build percentage rows. Every builder can drop rows whose two
 * amounts are both zero. GetSummaryData copies the bid's header and calculation into a
 * BidSummaryData and builds one BidPriceData per active price.
 */
using Calteto.Repository;
using DorriRio.Bids;

namespace Cards.Documents;

public static class BidSummaryDataEX
{
    public static IEnumerable<SummaryLine> GetProfits(this BidCalculation c, bool hideempty)
    {
        var r = new List<SummaryLine>();

        r.AddPercent("Profit", c.Fob.Profits, c.Install.Profits, hideempty);

        return r;
    }

    public static IEnumerable<SummaryLine> GetTaxes(this BidCalculation c, bool hideempty)
    {
        var r = new List<SummaryLine>();

        r.AddPercent("Sales Tax", c.Fob.FobTaxes, c.Install.InstallTaxes, hideempty);

        return r;
    }

    public static IEnumerable<SummaryLine> GetBonds(this BidCalculation c, bool hideempty)
    {
        var r = new List<SummaryLine>();

        r.AddPercent("Bond", c.Fob.Bonds, c.Install.Bonds, hideempty);

        return r;
    }


    /// <summary>
    /// With hideempty, a row is dropped only when both amounts are zero; if only one side is
    /// nonzero, the other side keeps blank text and a zero amount.
    /// </summary>
    static void AddLine(this List<SummaryLine> list, string name,
        string fob, decimal fobamount,
        string install, decimal installamount,
        bool hideempty)
    {
        if (hideempty && fobamount == 0.0M && installamount == 0.0M)
        {
            return;
        }
        list.Add(new SummaryLine(name, fob, fobamount, install, installamount));
    }

    /// <summary>
    /// Walks both summarized lists side by side up to the longer length, padding the shorter side
    /// with empty text and zero. Only the first row is built with the name, so a two-entry profit
    /// list gives rows named "Profit" and "".
    /// </summary>
    static void AddPercent(this List<SummaryLine> list, string name,
        SummaryList<PercentTotal> fobpercent, SummaryList<PercentTotal> installpercent,
        bool hideempty)
    {
        var o1 = RecalcSummary.Summarize(fobpercent);
        var o2 = RecalcSummary.Summarize(installpercent);

        var count = Math.Max(o1.Count, o2.Count);

        bool first = true;
        for (int i = 0; i < count; i++)
        {
            decimal d1 = 0.0M;
            decimal d2 = 0.0M;
            string s1 = "";
            string s2 = "";

            if (i < o1.Count)
            {
                d1 = o1[i].Cost;
                // The percent format multiplies by 100, so a total of 1500 at 0.05 reads
                // "$1,500.00 @ 5.00%" under an en-US culture.
                s1 = $"{o1[i].Total:C2} @ {o1[i].Percent:0.00%}";
            }
            if (i < o2.Count)
            {
                d2 = o2[i].Cost;
                s2 = $"{o2[i].Total:N2} @ {o2[i].Percent:0.00%}";
            }
            string name2 = first ? name : "";
            AddLine(list, name2, s1, d1, s2, d2, hideempty);
            first = false;
        }
    }

    /// <summary>
    /// Rows come out in this fixed order. AddRow applies the same zero filter as AddLine, and
    /// AddLabor lays out hours-and-rate lists the way AddPercent lays out percentages.
    /// </summary>
    public static IEnumerable<SummaryLine> GetLines(this BidCalculation c, bool hideempty)
    {
        var list = new List<SummaryLine>();
        void AddRow(string name,
        string fob, decimal fobamount,
        string install, decimal installamount)
        {
            if (hideempty && fobamount == 0.0M && installamount == 0.0M)
            {
                return;
            }
            list.Add(new SummaryLine(name, fob, fobamount, install, installamount));
        }
        void AddLabor(string name, SummaryList<HoursRate> foblabor, SummaryList<HoursRate> installlabor)
        {
            var o1 = RecalcSummary.Summarize(foblabor);
            var o2 = RecalcSummary.Summarize(installlabor);

            var count = Math.Max(o1.Count, o2.Count);
            bool first = true;

            for (int i = 0; i < count; i++)
            {
                decimal d1 = 0.0M;
                decimal d2 = 0.0M;
                string s1 = "";
                string s2 = "";

                if (i < o1.Count)
                {
                    d1 = o1[i].Cost;
                    // For example, 12.5 hours at a rate of 40 reads "12.50 @ $40.00" under an
                    // en-US culture.
                    s1 = $"{o1[i].Hours:N2} @ {o1[i].Rate:C}";
                }
                if (i < o2.Count)
                {
                    d2 = o2[i].Cost;
                    s2 = $"{o2[i].Hours:N2} @ {o2[i].Rate:C}";
                }
                AddRow(first ? name : "", s1, d1, s2, d2);
                first = false;
            }
        }

        // Weight rows show pounds as text, while the amount column holds the material cost.
        AddRow("Material", $"{c.Fob.Weight:N2} lbs", c.Fob.Material,
            $"{c.Install.Weight:n2} lbs", c.Install.Material);
        AddRow("Nested Material", $"{c.Fob.NestedWeight:N2} lbs", c.Fob.NestedMaterial,
            $"{c.Install.NestedWeight:N2} lbs", c.Install.NestedMaterial);
        AddRow("Galvanize", "", c.Fob.Galvanize, "", c.Install.Galvanize);
        AddRow("Misc", "", c.Fob.Misc, "", c.Install.Misc);
        AddRow("Paint", "", c.Fob.Painting, "", c.Install.Painting);
        AddLabor("Shop Labor", c.Fob.ShopHours, c.Install.ShopHours);
        AddLabor("Field Labor", c.Fob.FieldHours, c.Install.FieldHours);
        AddRow("Detailing", "", c.Fob.Detailing, "", c.Install.Detailing);
        AddRow("Sublet", "", c.Fob.Sublet, "", c.Install.Sublet);
        AddRow("Buyout", "", c.Fob.Buyout, "", c.Install.Buyout);
        AddRow("Field Trips", "", c.Fob.FieldTrips, "", c.Install.FieldTrips);
        AddRow("Delivery", "", c.Fob.Delivery, "", c.Install.Delivery);
        AddRow("Crane/Rig", "", c.Fob.Crane, "", c.Install.Crane);
        AddRow("Forklist/Scissorlift/Rental", "", c.Fob.Rental, "", c.Install.Rental);
        AddRow("Travel + Subsistence", "", c.Fob.TravelSub, "", c.Install.TravelSub);
        return list;
    }


    /// <summary>
    /// Returns the bid header together with per-price data. A null address stays null, and
    /// hideempty is stored both on the summary and on each price.
    /// </summary>
    public static (BidSummaryData summary, IEnumerable<BidPriceData> prices)
        GetSummaryData(this IBid b, bool hideempty, ILocator loc)
    {
        var data = new BidSummaryData();

        data.number = b.number;
        data.address = b.address?.Clone();
        data.Revision = b.Revision;
        data.customer = b.customer;
        data.name = b.name;

        data.HideEmpty = hideempty;
        data.FullDisplayDescription = b.FullDisplayDescription;
        data.Calculation = b.Calculation;
        data.DisplayPrice = b.DisplayPrice;

        var prices = new List<BidPriceData>();
        // Only prices returned by ActivePrices are included, in the order it yields them.
        foreach (var p in b.ActivePrices(loc))
        {
            var p1 = new BidPriceData();

            p1.FullDisplayDescription = p.FullDisplayDescription;
            p1.DisplayPrice = p.DisplayPrice;
            p1.HideEmpty = hideempty;
            p1.Calculation = p.Calculation;

            prices.Add(p1);

        }

        return (data, prices);

    }
}
