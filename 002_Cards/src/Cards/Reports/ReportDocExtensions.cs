/*
 * Converts between a report document's stored JSON and Stimulsoft report objects. StiReport builds
 * a report from the JSON, SetJson writes a report back as JSON, and ExportMRT saves the stored
 * layout to a .mrt file the user picks. Reports built from a document by StiReport or ExportMRT
 * get the same three assembly references added.
 */
using System.IO;
using System.Linq;
using Cards.Documents.Interfaces;
using Microsoft.Win32;
using Stimulsoft.Report;
using Calteto.Tools;

namespace Cards.Reports;

public static class ReportDocExtensions
{

    public static StiReport StiReport(this IReportDoc doc) 
    {
                
        var rpt = new StiReport();

        var json = doc.GetJsonReportString();
        // Empty JSON yields a blank report, which still gets the references.
        if (json.NotEmpty())
        {
            rpt.LoadFromJson(json);
        }

        rpt.AddReferences();
        return rpt;
    }
    public static void ExportMRT(this IReportDoc doc)
    {

        var rpt = new StiReport();

        var json = doc.GetJsonReportString();

        // With no stored JSON, nothing happens and no dialog is shown.
        if (json.NotEmpty())
        {

            rpt.LoadFromJson(json);
            rpt.AddReferences();
            
            
           var dialog = new SaveFileDialog();
           
        dialog.Filter = "MRT (*.mrt)|*.mrt";

        dialog.AddExtension = true;
        dialog.DereferenceLinks = true;
        dialog.ValidateNames = true;

        // Suggests the class name as the file name; for example, class shipper gives shipper.mrt.
        dialog.FileName = doc.ReportClass+".mrt";

        if (dialog.ShowDialog() is true)
        {
            var info = new FileInfo(dialog.FileName);

            rpt.Save(info.FullName);
        }
        }
    }

    public static void SetJson(this IReportDoc doc, StiReport rpt)
    {
        var json = rpt.SaveToJsonString();

        doc.SetReport(json);

    }

    public static void AddReferences(this StiReport report)
    {
        // Each name is added only if it is absent, so calling this twice does not duplicate
        // entries.
        var ass = report.ReferencedAssemblies.ToList();
        var s1 = "Cards.Documents.dll";
        if (!ass.Contains(s1))
            ass.Add(s1);
        var s2 = "System.Text.Json.dll";
        if (!ass.Contains(s2))
            ass.Add(s2);
        var s3 = "netstandard.dll";
        if (!ass.Contains(s3))
            ass.Add(s3);

        report.ReferencedAssemblies = ass.ToArray();
    }
}
