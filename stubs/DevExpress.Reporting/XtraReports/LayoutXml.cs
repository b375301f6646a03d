// Part of the stand-in for DevExpress Reporting: reads the control tree of a report layout XML. Items
// of the "Bands" and "Controls" collections with a ControlType become controls; "Parameters" items
// become parameters and "ComponentStorage" items data sources.
using System.Globalization;
using System.Xml.Linq;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.UI;

internal static class LayoutXml
{
    public static IEnumerable<XRControl> ReadControls(XElement owner) =>
        Items(owner, "Bands").Concat(Items(owner, "Controls")).Select(ReadControl);

    public static IEnumerable<Parameter> ReadParameters(XElement owner) =>
        Items(owner, "Parameters").Select(e => new Parameter { Name = (string?)e.Attribute("Name") ?? string.Empty });

    public static IEnumerable<ObjectDataSource> ReadDataSources(XElement owner) =>
        Items(owner, "ComponentStorage")
            .Where(e => ((string?)e.Attribute("ControlType") ?? "").Contains("ObjectDataSource", StringComparison.Ordinal))
            .Select(e => new ObjectDataSource { Name = (string?)e.Attribute("Name") ?? string.Empty });

    private static IEnumerable<XElement> Items(XElement owner, string collection) =>
        owner.Elements().Where(e => e.Name.LocalName == collection)
            .SelectMany(c => c.Elements()).Where(e => e.Attribute("ControlType") != null);

    private static XRControl ReadControl(XElement element)
    {
        var type = (string)element.Attribute("ControlType")!;
        XRControl control;
        if (type.Contains("DetailReportBand", StringComparison.Ordinal))
        {
            control = new DetailReportBand
            {
                DataMember = (string?)element.Attribute("DataMember") ?? string.Empty,
                Level = int.TryParse((string?)element.Attribute("Level"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var level) ? level : 0,
            };
        }
        else if (type.Contains("XRSubreport", StringComparison.Ordinal))
        {
            var subreport = new XRSubreport();
            if (element.Elements().FirstOrDefault(e => e.Name.LocalName == "ReportSource" && e.Attribute("ControlType") != null) is { } source)
            {
                var report = new XtraReport();
                using var stream = new MemoryStream();
                new XDocument(new XElement(source)).Save(stream);
                stream.Position = 0;
                report.LoadLayoutFromXml(stream);
                subreport.ReportSource = report;
            }
            control = subreport;
        }
        else if (type.EndsWith("Band", StringComparison.Ordinal))
        {
            control = new Band();
        }
        else
        {
            control = new XRControl();
        }
        control.ControlType = type;
        // Apart from the DataMember and Level of a DetailReportBand, only ControlType and Name are
        // taken; other properties in the layout are not read.
        control.Name = (string?)element.Attribute("Name") ?? string.Empty;
        foreach (var child in ReadControls(element)) control.Controls.Add(child);
        return control;
    }
}
