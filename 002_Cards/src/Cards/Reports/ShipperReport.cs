/*
 * Report for a shipper and its items, stored under the class "shipper". It registers the shipper
 * and the items, plus a ShipperInfo object whose jobs field joins the distinct item jobs.
 */
using Cards.Documents;
using Stimulsoft.Report;
using Calteto.Repository;

namespace Cards.Reports;

public class ShipperReport : ReportBase
{
    shipper shipper;
    IEnumerable<shipperitem> items;
    
    public ShipperReport(shipper s, IEnumerable<shipperitem> items,ILocator loc) : base(loc)
    {
        shipper = s;
        this.items = items;
    }



    protected override string GetClassName()
    {
        return "shipper";
    }

    protected override void RegisterObjects(StiReport rpt)
    {
        rpt.RegBusinessObject("Shipper", shipper);
        rpt.RegBusinessObject("Items", items);
        // Items with jobs A, B, A give "A;B". The items sequence is enumerated again here after
        // being registered.
        string jobs = string.Join(";", items.Select(p => p.job).Distinct());
        var j = new JobsString()
        {
            jobs = jobs
        };
        rpt.RegBusinessObject("ShipperInfo", j);
    }

   
}
