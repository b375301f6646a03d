/*
 * Runs the shared report workflow. A subclass supplies the stored layout's class name and
 * registers its data objects; this base loads that layout through ReportService, builds a
 * Stimulsoft report from it, then designs, prints, previews or exports it. LoadReportDoc must run
 * first, because every output method reads the cached document through GetReportDoc, which throws
 * when none is loaded. Each instance gets its own repository, under a new GUID tag, at
 * construction, and ReleaseCache hands it back to the locator. Designer saves arrive through a
 * static engine event, so a static field records the one report being designed and routes those
 * saves to it.
 */
using System.ComponentModel;
using System.IO;
using System.Text.Json.Serialization;
using Cards.Documents;
using Cards.Documents.Interfaces;
using Cards.Services;
using Cards.Services.Files;
using Microsoft.Win32;
using DorriRio;
using Stimulsoft.Base;
using Stimulsoft.Client.Designer;
using Stimulsoft.Report;
using Stimulsoft.Report.Design;
using Stimulsoft.Report.WpfDesign;
using Calteto.Repository;
using Calteto.Tools;
using UpsertService = Calteto.Repository.UpsertService;

namespace Cards.Reports;

public abstract class ReportBase : IHaveLocator
{
    /// <summary>
    /// should be defined in subclass
    /// </summary>
    protected abstract string GetClassName();


    private ReportService _rptService;

    /// <summary>
    /// Cached by LoadReportDoc, and read by every output method and by the designer save handler.
    /// </summary>
    private ReportDoc _doc;


    private IRepository _repository;
    public IRepository Repository => _repository;

    /// <summary>
    /// inheriting class must add all business objects and dict info before design and print, preview etc
    /// </summary>
    /// <param name="rpt"></param>
    protected abstract void RegisterObjects(StiReport rpt);

    /// <summary>
    /// you need to call it when you are done printing or viewing etc. Because a repository is a scoped container
    /// </summary>
    public int ReleaseCache()
    {
        // Hands the repository made by NewRep back to the locator. The returned count comes from
        // the locator.
        return Locator.ReleaseCacheRepository(_repository, true);
    }

    public void PrintAndRelease()
    {
        // The finally block releases the repository even when Print throws, and the exception
        // still reaches the caller after cleanup.
        try
        {
            Print();
        }
        finally
        {
            ReleaseCache();
        }
    }


    public void SaveToPdfAndRelease(string name, string initialPath=null)
    {
        try
        {
            SaveToPdf(name, initialPath);
        }
        finally
        {
            ReleaseCache();
        }
    }
    public void SaveToPdfAndRelease()
    {
        // Uses the FileName property and FilePath as the suggested name and starting folder.
        SaveToPdfAndRelease(FileName, FilePath);
    }

    /// <summary>
    /// Returns a new Repository with one off Cache and Api, used for a report. So the ReleaseCache() command must be used after the report is complete
    /// </summary>
    /// <returns></returns>
    protected IRepository NewRep()
    {
        // A fresh GUID tag gives each report its own repository, which is why ReleaseCache must
        // follow the report's use.
        string tag = Guid.NewGuid().ToString();

        return Locator.Repository(tag);

    }


    /// <summary>
    /// by default null, but can be added
    /// </summary>
    /// <returns></returns>
    protected virtual object LoadParameters()
    {
        return null;
    }


    /// <summary>
    /// Load the report from server.
    /// If not found then create the document on the fly
    /// </summary>
    /// <returns></returns>
    public async Task<ReportDoc> LoadReportDoc()
    {
        var classname = GetClassName();

        var tresult = await _rptService.LoadReportClass(classname);

        // Takes the first stored match for the class. With no match, NewReportDoc builds a layout
        // with no JSON, which opens as a blank report.
        _doc = tresult.FirstOrDefault() ?? NewReportDoc(classname);

        return _doc;
    }

    protected virtual ReportDoc NewReportDoc(string classname)
    {
        var v = new ReportDoc()
        {
            ReportClass = classname
        };
        v.Id = IDocumentEX.GenerateId<ReportDoc>();
        return v;
    }



    /// <summary>
    /// This saves 
    /// </summary>
    /// <param name="doc"></param>
    public async Task SaveReportDoc(ReportDoc doc)
    {
        // A null doc means nothing was loaded, so nothing is saved and no error is sent.
        if (doc is null) return; //not loaded

        var classname = GetClassName();

        // Only a doc whose class equals this report's class is saved. Otherwise an error goes to
        // the locator instead of being thrown, so the caller carries on.
        if (doc.ReportClass == classname)
        {
            var (_, newdoc, ok) = await _rptService.SaveDocument<ReportDoc>(doc);
            if (ok)
                UpsertService.UpsertDocFrom(doc, newdoc, true);
        }
        else
        {
            var ex = new Exception(GetClassName() + " Report does not have correct ClassName " +
                                   doc.ReportClass);
            await Locator.SendErrorAsync(ex);
        }
    }


    /// <summary>
    /// This saves 
    /// </summary>
    /// <param name="doc"></param>
    public async Task SaveReportDocCopy(ReportDoc doc)
    {
        if (doc is null) return;
        // Unlike SaveReportDoc, any non-empty class is accepted. This is what lets copies and
        // save-as store a layout under a new class.
        if (doc.ReportClass.NotEmpty())
        {
            var (_, newdoc, ok) = await _rptService.SaveDocument<ReportDoc>(doc);
            if (ok)
                UpsertService.UpsertDocFrom(doc, newdoc, true);
        }
        else
        {
            var ex = new Exception(doc.Name + " Report has empty ClassName " +
                                   doc.ReportClass);
            await Locator.SendErrorAsync(ex);
        }
    }

    private string _previewtitle = "Report";

    public virtual string PreviewTitle { get => _previewtitle; set => _previewtitle = value; }



    /// <summary>
    /// Define in subclasses
    /// 1 is just current object
    /// 2 is list of data object
    /// 3 is default
    /// </summary>
    public int SyncLevel { get; set; } = 3;

    static ReportBase()
    {
        // Subscribed once per process in the static constructor, so each designer save reaches
        // ReportDesignerSavePress, which finds its target through _designReport.
        StiOptions.Engine.GlobalEvents.SavingReportInDesigner += ReportDesignerSavePress;
    }

    public ReportBase(ILocator loc)
    {
        // The repository is created here, so each instance holds one from construction until
        // ReleaseCache.
        _loc = loc;
        _rptService = loc.Resolve<ReportService>();
        _repository = NewRep();
    }





    /// <summary>
    /// must be overridden to define filename if required
    /// </summary>
    [JsonIgnore]
    public virtual string FileName => "Report";

    /// <summary>
    /// We should set a Default for this if not set
    /// </summary>
    [JsonIgnore]
    public string FilePath { get; set; }



    private static void ReportDesignerSavePress(object sender, StiSavingObjectEventArgs args)
    {
        // Reads the static design target. When no design is active, doc is null, both branches are
        // skipped and the handler throws.
        var doc = _designReport?._doc;

        if (sender is StiDesignerControl designerControl && doc is not null)
        {
            // Save-as opens a dialog that may clone the doc under a new class or name. A plain
            // save stores the doc under the current class.
            if (args.SaveAs)
            {

                // The designer's current layout is serialized into the doc first; without this
                // step the doc still holds the layout it was loaded with.
                doc.SetJson(designerControl.Report);

                _designReport.SaveReportDocAs(doc);
            }
            else
            {
                doc.SetJson(designerControl.Report);

                _designReport.SaveReportDoc(doc);
            }

            return;
        }

        // Same handling for the WPF designer control.
        if (sender is StiWpfDesignerControl designerControl2 && doc is not null)
        {
            if (args.SaveAs)
            {

                doc.SetJson(designerControl2.Report);

                _designReport.SaveReportDocAs(doc);
            }
            else
            {
                doc.SetJson(designerControl2.Report);

                _designReport.SaveReportDoc(doc);
            }

            return;
        }

        throw new Exception("Cant save report");
    }

    private void SaveReportDocAs(ReportDoc doc)
    {
      
        // The dialog starts with the doc's name and class. Its Export action writes the doc's
        // stored layout to an .mrt file.
        var ds = Locator.Resolve<IDialogService>();

        var rvm = new ReportSaveAsViewModel(doc.Name, doc.ReportClass);
        rvm.Export+=()=> doc.ExportMRT();
         
        
        ds.Show(rvm, vmt =>
        {
            // Changing either field saves a clone and leaves the loaded doc as it was. If both are
            // unchanged, the doc itself is saved through the copy path.
            if (doc.ReportClass != vmt.ReportClass || doc.Name != vmt.ReportName)
            {
                doc = doc.Clone();
                doc.ReportClass = vmt.ReportClass;
                doc.Name = vmt.ReportName;
            }

            SaveReportDocCopy(doc);
        }, true, Locator, false);
    }

    protected ReportDoc GetReportDoc()
    {
        if (_doc is null)
        {
            // Every output method depends on this guard. Calling them before LoadReportDoc ends
            // here, and Design catches the exception and sends it to the locator.
            throw new Exception("LoadReportDoc must be called before you try to use the report");
        }

        return _doc;
    }

    private ILocator _loc;

    public ILocator Locator => _loc;
    private static ReportBase _designReport;

    /// <summary>
    /// Claims the single design slot only when it is free. A second report opened for design while
    /// one is active gets false, and its Design then does nothing.
    /// </summary>
    public static bool SetDesignReport(ReportBase rpt)
    {
        if (_designReport == null)
        {
            _designReport = rpt;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the current holder can clear the slot, so a report that never got it cannot release
    /// another report's claim.
    /// </summary>
    public static bool ClearDesignReport(ReportBase rpt)
    {
        if (_designReport == rpt)
        {
            _designReport = null;
            return true;
        }

        return false;
    }

    public void Design()
    {
        try
        {
            this.EnsureStimulsoftRegistered();
            StiOptions.Engine.ForceLoadExtendedRichTextLibrary = false;
            if (SetDesignReport(this))
            {
                var doc = GetReportDoc();

                var rpt = doc.StiReport();

                using (ScopeMarkup.BeginReportHtml())
                {
                    // Data, parameters and dictionary sync are set up before the designer opens,
                    // so the designer sees the registered business objects.
                    RegisterObjects(rpt);

                    var pars = LoadParameters();

                    if (pars is not null)
                        rpt.RegBusinessObject("parameters", pars, false);

                    // A SyncLevel of 0 uses the overload without a level; any other value is
                    // passed through.
                    if (this.SyncLevel == 0)
                        rpt.Dictionary.SynchronizeBusinessObjects();
                    else
                        rpt.Dictionary.SynchronizeBusinessObjects(this.SyncLevel);
                }

                // These are global engine options, set just before the designer opens; they stay
                // set for later reports.
                StiOptions.Designer.DontAskSaveReport = true;
                StiOptions.Designer.SaveReportWhenDontAskSaveReport = true;
                StiOptions.Designer.AllowSaveStandaloneReport = true;

                using (rpt)
                {
                    try
                    {
                        // Once DesignV2WithWpf returns, the final layout is written back to the
                        // cached doc only. Storing it on the server happens through the save
                        // event.
                        rpt.DesignV2WithWpf(true);

                        doc.SetJson(rpt);


                        _designReport = null;
                    }
                    catch (Exception e)
                    {
                        Locator.SendError(e);
                    }
                }
            }
        }

        catch (Exception e)
        {
            Locator.SendError(e);
        }
        finally
        {
            // Runs on every path, including when SetDesignReport failed; in that case
            // ClearDesignReport leaves the other report's claim untouched.
            ClearDesignReport(this);
        }
    }

    public void Print()
    {
        this.EnsureStimulsoftRegistered();

        var doc = GetReportDoc();

        using (ScopeMarkup.BeginReportHtml())
        using (var rpt = doc.StiReport())
        {
            RegisterObjects(rpt);



            // Print passes SyncLevel even when it is 0, unlike Design.
            rpt.Dictionary.SynchronizeBusinessObjects(this.SyncLevel);

            rpt.RenderWithWpf(true);

            rpt.PrintWithWpf();
        }
    }


    /// <summary>
    /// Previews the report.Message is sent back to caller which has subscribed.
    /// </summary>
    /// <param name="caller"></param>
    /// <param name="title"></param>
    public void Preview(TMessenger caller, string title = null)
    {
        try
        {
            PreparePreview();

            // The message carries this ReportBase rather than the report built above. Subscribers
            // of caller receive it, and failures go to the locator instead of being thrown.
            var msg = new PreviewReportMessage(this, title ?? PreviewTitle);

            caller.Send(msg);
        }
        catch (Exception e)
        {
            Locator.SendError(e);
        }
    }


    /// <summary>
    /// Returns an undisposed report that the caller owns and must dispose.
    /// </summary>
    public StiReport PreparePreview()
    {
        this.EnsureStimulsoftRegistered();
        using (ScopeMarkup.BeginReportHtml())
        {
            var doc = GetReportDoc();
            var rpt = doc.StiReport();
            RegisterObjects(rpt);

            rpt.Dictionary.SynchronizeBusinessObjects(this.SyncLevel);

            return rpt;
        }
    }



    /// <summary>
    /// Like PreparePreview, but also names the report after FileName. The returned report is owned
    /// by the caller.
    /// </summary>
    public StiReport StiReport()
    {
        using (ScopeMarkup.BeginReportHtml())
        {
            var doc = GetReportDoc();
            var rpt = doc.StiReport();
            rpt.ReportName = FileName;
            RegisterObjects(rpt);
            rpt.Dictionary.SynchronizeBusinessObjects(this.SyncLevel);
            return rpt;


        }
    }


    public void SaveToPdf()
    {
        SaveToPdf(FileName, FilePath);
    }

    public void SaveToPdf(string name, string initialPath = null)
    {
        var doc = GetReportDoc();

        using (ScopeMarkup.BeginReportHtml())
        {
            var rpt = doc.StiReport();
            RegisterObjects(rpt);
            rpt.Dictionary.SynchronizeBusinessObjects(this.SyncLevel);
            rpt.RenderWithWpf(true);

            var savepath=GetFileSavePath(FileName??"Report.pdf", initialPath);
            // A cancelled dialog gives null and skips the export, but the rendered report is still
            // disposed below.
            if (savepath is not null)
            {
                rpt.ExportDocument(StiExportFormat.Pdf, savepath);

                // The saved file is opened only if it exists after the export.
                if (File.Exists(savepath))
                {
                    FileOpenFeedback.ShowIfNotOpened(Locator.Files().OpenAsync(savepath), Locator);
                }

            }

            rpt.Dispose();
        }
    }

    public void SaveToMRT(string name, string initialPath = null)
    {
        var doc = GetReportDoc();

        using (ScopeMarkup.BeginReportHtml())
        {
            var rpt = doc.StiReport();
            RegisterObjects(rpt);
            rpt.Dictionary.SynchronizeBusinessObjects(SyncLevel);
            rpt.RenderWithWpf(true);
            
            var savepath=GetFileSavePath(FileName??"Report.pdf", initialPath, "MRT (*.mrt)|*.mrt");
            if (savepath is not null)
            {
                // Saves the layout, and beside it a .json file with the same base name holding the
                // registered business object store. For example, Shipper.mrt gets Shipper.json in
                // the same folder.
                rpt.Save(savepath);

                var json = rpt.BusinessObjectsStore.FromObject().RootElement.ToString();
                var dir = Path.GetDirectoryName(savepath);
                var fn = Path.GetFileNameWithoutExtension(savepath);
                File.WriteAllText(Path.Combine(dir ?? "", fn + ".json"), json);
            }

            rpt.Dispose();
        }
    }




    private string GetFileSavePath(string name, string initialPath=null, string filter = null)
    {
        var dialog = new SaveFileDialog();
        // The start folder is used only if it exists; otherwise the dialog keeps its default.
        if (initialPath is not null)
            if (Directory.Exists(initialPath))
                dialog.InitialDirectory = initialPath;
        // Uses a PDF filter when none is given.
        dialog.Filter = filter??"PDF (*.pdf)|*.pdf";

        dialog.AddExtension = true;
        dialog.DereferenceLinks = true;
        dialog.ValidateNames = true;

        dialog.FileName = name;

        if (dialog.ShowDialog() is true)
        {
            // Returns the full path, or null when the user cancels.
            return new FileInfo(dialog.FileName).FullName;
        }

        return null;
    }

    private void EnsureStimulsoftRegistered()
    {
        if (StimulsoftRegistration.TryRegister(out var userMessage))
        {
            return;
        }

        // On failure, an empty or null message from TryRegister falls back to the invalid-license
        // text.
        var displayMessage = string.IsNullOrEmpty(userMessage)
            ? StimulsoftRegistration.InvalidLicenseUserMessage
            : userMessage;

        // TryWarnOnce decides whether the box is shown. The report goes ahead either way, because
        // this method never throws or stops the caller.
        if (!StimulsoftLicenseKey.TryWarnOnce(displayMessage))
        {
            return;
        }

        System.Windows.MessageBox.Show(
            displayMessage,
            "Reports",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Warning);
    }

    public void SetLocator(ILocator locator)
    {
        _loc = locator;
    }
}
