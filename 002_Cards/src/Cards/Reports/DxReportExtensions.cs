/*
 * Fluent extension methods that configure, build, show and store DxReport instances. With,
 * WithParameter and OnParameterChanged collect data into the report's builder. Build loads the
 * info record and layout, attaches the data sources and applies the parameters. Every preview,
 * design, export and print method calls Build first. The save methods write the layout XML to a
 * memory stream and upload it through DxReportService. Calls should be made in order: configure
 * the report, then Build or an output method, because Build reads whatever the builder holds at
 * that moment.
 */
using Cards.Documents;
using Cards.Reports.Core;
using Cards.Services;
using Cards.Services.Files;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Caching;
using DevExpress.XtraReports.UI;
using Microsoft.Win32;
using DorriRio;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Calteto.Services;
using Calteto.Tools;
using Calteto.Repository;

namespace Cards.Reports
{
    public static class DxReportExtensions
    {
        /// <summary>
        /// Registers one named data object; Build later turns it into an ObjectDataSource of that
        /// name. Returns the same report so calls can be chained.
        /// </summary>
        public static DxReport With(this DxReport rpt, string name, object data)
        {
            rpt.builder.Add(name, data);
            return rpt;
        }

        /// <summary>
        /// Queues a parameter value, which SetParameters applies to the report during Build.
        /// </summary>
        public static DxReport WithParameter(this DxReport rpt, string name, object data)
        {
            rpt.builder.AddParameter(name, data);
            return rpt;
        }

        /// <summary>
        /// Stores the callback that SetParameters hooks to the report's parameter-submit event.
        /// </summary>
        public static DxReport OnParameterChanged(this DxReport rpt, Func<DxReport, Task> changed)
        {
           rpt.builder.OnParametersChanged(changed);
            return rpt;
        }

        /// <summary>
        /// Refills one data source on an already built report. This works only when the report's
        /// DataSource is a list of ObjectDataSource. When no entry has the given name, nothing
        /// changes.
        /// </summary>
        public static void UpdateDataSource(this DxReport rpt, string name, object data)
        {
            var sources = rpt.Report.DataSource as IList<ObjectDataSource>;
            if (sources != null)
            {
                var ds = sources.FirstOrDefault(o => o.Name == name);
                if (ds != null)
                {
                    ds.DataSource = data;
                    ds.Fill();
                }
            }
        }

        /// <summary>
        /// Tuple overload of With. Each (name, data) pair is added in sequence, as if With were
        /// called once for each.
        /// </summary>
        public static DxReport With(this DxReport rpt, IEnumerable<(string, object)> items)
        {
            foreach (var item in items)
            {
                rpt.builder.Add(item.Item1, item.Item2);
            }
            return rpt;
        }

        public static DxReport Named(this DxReport rpt, string name)
        {
            rpt.Name = name;
            return rpt;
        }

        /// <summary>
        /// Prepares the report for output. The info record is reloaded on every call. The layout is
        /// loaded only while Report is null, so repeated builds keep the same XtraReport instance.
        /// </summary>
        public static async Task Build(this DxReport rpt, ILocator loc)
        {
            await rpt.LoadReportInfo(loc);
            if (rpt.Report == null)
            {
                await rpt.LoadReport(loc);
            }
            var cardsReport = rpt.Report;
            // The bond layout is applied only when some queued payload is bid summary data, and it
            // runs before the data sources are attached.
            if (cardsReport is not null && rpt.builder.IncludesBidSummary())
            {
                BidSummaryBondLayout.Ensure(cardsReport);
            }
            using (ScopeMarkup.BeginReportHtml())
            {
                var objs = rpt.builder.Build();
                // An empty component storage takes every built source as it is. Otherwise sources
                // are matched by name. Example: storage holds "Items" and the builder has "Items"
                // and "PO"; Items gets the new data and PO is added.
                if (rpt.Report.ComponentStorage.Count == 0)
                {
                    rpt.Report.ComponentStorage.AddRange(objs.Select(s => s.Item2).ToArray());
                }
                else
                {
                    var cr = rpt.Report;
                    foreach (var src in objs)
                    {
                        var existing = cr.ComponentStorage.OfType<ObjectDataSource>().FirstOrDefault(c => c.Name == src.Item1);
                        if (existing != null)
                        {
                            existing.DataSource = src.Item2;
                        }
                        else
                        {
                            cr.ComponentStorage.Add(src.Item2);
                        }
                    }
                }

                // Parameters are applied inside the same markup scope, after the data sources are
                // attached.
                rpt.builder.SetParameters(rpt);
            }
        }

        /// <summary>
        /// Gives a subreport a fresh ObjectDataSource with the given name and data, replacing its
        /// report source's DataSource.
        /// </summary>
        public static void SetDataSource(this XRSubreport srpt, string name, IEnumerable data)
        {
            var ds = new ObjectDataSource();
            ds.DataSource = data;
            ds.Name = name;
            srpt.ReportSource.DataSource = ds;
        }

        /// <summary>
        /// Always attaches a new CardsReport, even when no stored layout exists. Returns false only
        /// when the service returns no layout and the report is not new. A new report keeps the
        /// blank layout and returns true.
        /// </summary>
        public static async Task<bool> LoadReport(this DxReport rpt, ILocator loc)
        {
            var xr = new CardsReport();
            var ser = loc.Resolve<DxReportService>();
            var repStream = await ser.LoadReport(rpt.Id);
            rpt.Report = xr;
            if (repStream != null)
            {
                xr.LoadLayoutFromXml(repStream);
            }
            else if (!rpt.IsNew)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the info record by report name and takes the first match, returning true. With
        /// no match it creates a new record marked as new under that name and returns false. An
        /// empty name throws.
        /// </summary>
        public static async Task<bool> LoadReportInfo(this DxReport rpt, ILocator loc)
        {
            var ser = loc.Resolve<DxReportService>();
            var nm = rpt.Name;
            if (nm.IsEmpty()) throw new Exception("Name of report is required to load info");
            var list = await ser.Query().Add(r => r.Name == nm).Execute();
            if (list.Any())
            {
                rpt.Info = list.First();
                return true;
            }
            rpt.Info = new DxReportInfo();
            rpt.Info.SetAsNew();
            rpt.Info.Name = rpt.Name;
            return false;
        }

        /// <summary>
        /// Saves the info record first, then the layout. Only the layout save decides the returned
        /// value.
        /// </summary>
        public static async Task<bool> Save(this DxReport rpt, ILocator loc)
        {
            await rpt.SaveReportInfo(loc);
            return await rpt.SaveReport(loc);
        }

        /// <summary>
        /// Serializes the designer's active document through its save callback. The upload uses the
        /// given id rather than one taken from the document.
        /// </summary>
        public static async Task<bool> SaveOnline(this ReportDesignerDocument designdoc, string id, ILocator loc)
        {
            var ser = loc.Resolve<DxReportService>();
            var ms = new MemoryStream();
            try
            {
                designdoc.Save(r => r.SaveLayoutToXml(ms));
            }
            catch (Exception ex)
            {
                await loc.SendErrorAsync(ex);
                return false;
            }
            // Rewound so the service reads the layout from the start; if serializing failed,
            // nothing is sent.
            ms.Position = 0;
            return await ser.SaveReport(id, ms);
        }

        /// <summary>
        /// On success the info record is replaced with the document the service returned. On
        /// failure the local record is kept unchanged.
        /// </summary>
        public static async Task<bool> SaveReportInfo(this DxReport rpt, ILocator loc)
        {
            var ser = loc.Resolve<DxReportService>();
            var nm = rpt.Name;
            if (nm.IsEmpty()) throw new Exception("Name of report is required to load info");
            var (statusCode, doc, success) = await ser.SaveDocument(rpt.Info);
            if (success)
            {
                rpt.Info = doc;
            }
            return success;
        }

        /// <summary>
        /// Returns false without contacting the service when no layout is loaded.
        /// </summary>
        public static async Task<bool> SaveReport(this DxReport rpt, ILocator loc)
        {
            var report = rpt.Report;
            if (report == null) return false;
            var ser = loc.Resolve<DxReportService>();
            var ms = new MemoryStream();
            try
            {
                report.SaveLayoutToXml(ms);
            }
            catch (Exception ex)
            {
                await loc.SendErrorAsync(ex);
                return false;
            }
            // Rewound before upload; a failed serialize is reported and nothing is sent.
            ms.Position = 0;
            return await ser.SaveReport(rpt.Id, ms);
        }

        /// <summary>
        /// Builds the report, shows it in a standalone window, and gives the view a model whose
        /// save action exports a PDF. The title falls back to the report name when no title is
        /// given. Assigning DataContext after Show makes DxReportPreviewView set up its cached
        /// document source.
        /// </summary>
        public static async Task PreviewWindow(this DxReport rpt, string windowtitle, string? initialPath, ILocator loc)
        {
            await rpt.Build(loc);
            var cardsReport = rpt.Report;
            var dxReportPreviewView = new DxReportPreviewView();
            var window = new System.Windows.Window
            {
                Content = dxReportPreviewView,
                Title = windowtitle ?? rpt.Name
            };

            cardsReport.CreateDocument(true); // void this doesn't wait for background thread to create document
            window.Show();
            dxReportPreviewView.DataContext = new ReportPreviewViewModel()
            {
                DisplayName = windowtitle,
                Report = rpt,
                SaveAction = () => rpt.SaveToPdf(windowtitle, initialPath, loc)
            };
        }

        /// <summary>
        /// Builds the report, then asks the caller's messenger to show it in a tab. The document is
        /// created only after the message is sent.
        /// </summary>
        public static async Task PreviewTab(this DxReport rpt, TMessenger caller, string windowtitle, string? initialPath, ILocator loc)
        {
            await rpt.Build(loc);
            var cardsReport = rpt.Report;
            var dxReportPreviewMessage = new PreviewDxReportMessage(rpt, windowtitle, initialPath);
            caller.Send(dxReportPreviewMessage);
            cardsReport.CreateDocument(true);
        }

        /// <summary>
        /// Builds the report and opens it in a DxReportDesigner window. Report is set only after
        /// Build, so the designer receives the loaded layout.
        /// </summary>
        public static async Task Design(this DxReport rpt, string windowtitle, ILocator loc)
        {
            await rpt.Build(loc);
            var designer = new DxReportDesigner(loc) { Report = rpt };
            var window = new System.Windows.Window
            {
                Content = designer,
                Title = windowtitle ?? rpt.Name
            };
            window.Show();
        }

        /// <summary>
        /// Rebuilds the report and asks the user for a target path, defaulting to "Report.pdf". A
        /// cancelled dialog returns null, and nothing is exported. After the export the file is
        /// opened through the file service.
        /// </summary>
        public static async Task SaveToPdf(this DxReport rpt, string? FileName, string? initialPath, ILocator loc)
        {
            await rpt.Build(loc);
            var cardsReport = rpt.Report;
            var path = GetFileSavePath(FileName ?? "Report.pdf", initialPath);
            if (path != null)
            {
                await cardsReport.ExportToPdfAsync(path);
                await loc.Files().OpenAsync(path).ShowIfNotOpened(loc);
            }
        }

        public static async Task SaveToRepx(this DxReport rpt, string FileName, string? initialPath, ILocator loc)
        {
            await rpt.Build(loc);
            var cardsReport = rpt.Report;
            // Passes a .repx filter so the dialog does not offer its PDF default.
            var path = GetFileSavePath(FileName ?? "Report.repx", initialPath, "Report layout (*.repx)|*.repx");
            if (path != null)
            {
                cardsReport.SaveLayoutToXml(path);
                // The containing folder is opened only when the layout file actually exists after
                // saving.
                if (File.Exists(path))
                {
                    await loc.Files().OpenFolderAsync(path).ShowIfNotOpened(loc);
                }
            }
        }

        public static async Task Print(this DxReport rpt, ILocator loc)
        {
            await rpt.Build(loc);
            var cardsReport = rpt.Report;
            if (cardsReport != null)
            {
                // This queues the printing for after the report is built (async/background thread)
                await cardsReport.PrintAsync();
            }
        }

        /// <summary>
        /// Shows a save dialog and returns the chosen file's full path, or null when the user
        /// cancels. The initial directory is used only when it is non-empty and exists. The filter
        /// defaults to PDF.
        /// </summary>
        static string? GetFileSavePath(string name, string? initialPath = null, string? filter = null)
        {
            var sd = new SaveFileDialog();
            if (initialPath.NotEmpty() && Directory.Exists(initialPath))
            {
                sd.InitialDirectory = initialPath;
            }
            sd.Filter = filter ?? "PDF (*.pdf)|*.pdf";
            sd.AddExtension = true;
            sd.DereferenceLinks = true;
            sd.ValidateNames = true;
            sd.FileName = name;
            if (sd.ShowDialog() == true)
            {
                return new FileInfo(sd.FileName).FullName;
            }
            return null;
        }

        /// <summary>
        /// Sends the report to one output by PrintType, with path used as the initial save or
        /// preview directory. Any other value returns a completed task and does nothing.
        /// </summary>
        public static Task PrintPreviewDesignSave(this DxReport rpt, TMessenger caller, string title, PrintType ptype, string path, ILocator loc)
        {
            switch (ptype)
            {
                case PrintType.Print:
                    return rpt.Print(loc);
                case PrintType.Design:
                    return rpt.Design(title, loc);
                case PrintType.Pdf:
                    return rpt.SaveToPdf(title, path, loc);
                case PrintType.Preview:
                    return rpt.PreviewTab(caller, title, path, loc);
                case PrintType.PreviewWindow:
                    return rpt.PreviewWindow(title, path, loc);
                default:
                    return Task.FromResult(0);
            }
        }

    }
}
