/*
 * Builds a generic report whose stored layout is picked by a report id and whose data is a list of
 * named objects plus an optional info object. The constructors set the id and the starting data,
 * and AddData and SetInfo add more before rendering. RegisterObjects hands each stored pair to the
 * report engine under its own name, then the info object under "Info". When the report is built
 * from a ReportInfo, a layout missing on the server is created with that info's group, loading and
 * name. Copy and Rename load the stored layout, change it and save it back.
 */
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Reports;

/// <summary>
/// use static builder pattern like
/// var r=new ReportAdv(report,object)
///     .With{name, object}
///     .With(,object)
///     .xx()
/// </summary>
public class ReportAdv : ReportBase
{
    /// <summary>
    /// GetClassName returns this value, so it decides which stored layout LoadReportDoc fetches and
    /// which class SaveReportDoc accepts.
    /// </summary>
    private string _reportId;
    private string _filename;
    private object _info;

    /// <summary>
    /// name,object
    /// </summary>
    private List<(string, object)> _objects;

    /// <summary>
    /// Set only by the ReportInfo constructor. When it is null, new layouts get only the class
    /// name, and Rename has no local name to update.
    /// </summary>
    private ReportInfo _rptInfo;


    public ReportAdv(string ReportId, ILocator loc) : base(loc)
    {
        _reportId = ReportId;
        _objects = new List<(string, object)>();

    }

    public ReportAdv(ReportInfo info, ILocator loc) : this(info.ReportClass, loc)
    {
        _rptInfo = info;
    }

    /// <summary>
    /// Unlike the base version, this calls SetAsNew instead of assigning a generated Id. It also
    /// copies the catalogue group, loading and name when _rptInfo exists.
    /// </summary>
    protected override ReportDoc NewReportDoc(string classname)
    {
        var v = new ReportDoc();
        v.SetAsNew();
        v.ReportClass = classname;
        if (_rptInfo is not null)
        {
            v.ReportGroup = _rptInfo.ReportGroup;
            v.ReportLoading = _rptInfo.ReportLoading;
            v.Name = _rptInfo.Name;
        }

        return v;

    }

    public async Task<ReportInfo> Copy()
    {
        // The copy keeps the loaded layout but gets a fresh GUID as its class, so it is stored as
        // a separate report. SaveReportDocCopy is used because SaveReportDoc rejects any class
        // that differs from _reportId.
        var rd=await LoadReportDoc();
        rd.SetAsNew();
        rd.Name += " (Copy)";
        rd.ReportClass = Guid.NewGuid().ToString();
        await SaveReportDocCopy(rd);
        return new ReportInfo()
        {
            Id = rd.Id,
            Name = rd.Name,
            ReportClass = rd.ReportClass,
            ReportGroup = rd.ReportGroup,
            ReportLoading = rd.ReportLoading
        };
    }

    /// <summary>
    ///     Init ready for design where you need to call ldoc.StiReport()
    /// </summary>
    /// <param name="ReportId"></param>
    /// <param name="ReportData"></param>
    /// <param name="ReportDataName"></param>
    public ReportAdv(string ReportId, object ReportData, object ReportInfo, string ReportDataName, ILocator loc) : this(ReportId, loc)
    {
        // A null data name falls back to "Data".
        AddData(ReportDataName ?? "Data", ReportData);
        _info = ReportInfo;
    }

    /// <summary>
    /// init for normal usage when prping and checking ihavedataoptions
    /// </summary>
    /// <param name="ReportId"></param>
    /// <param name="objs"></param>
    public ReportAdv(string ReportId, object ReportInfo, ILocator loc, params (string, object)[] objs) : this(ReportId, loc)
    {
        _reportId = ReportId;
        // Replaces the list made by the chained constructor, so objs becomes the whole starting
        // data set.
        _objects = objs.ToList();
        _info = ReportInfo;
    }



    internal void AddData(string name, object data)
    {
        _objects.Add((name, data));
    }

    internal void SetInfo(object info)
    {
        _info = info;
    }

    /// <summary>
    /// Prefers the catalogue name, then the report id. It gives an empty string when both are null.
    /// </summary>
    public string DisplayName => _rptInfo?.Name ?? _reportId ?? "";

    public override string FileName => _filename ?? base.FileName;
    public void SetFileName(string name)
    {
        _filename = name;
    }


    protected override string GetClassName()
    {
        return _reportId;
    }


    protected override void RegisterObjects(Stimulsoft.Report.StiReport rpt)
    {
        if (_objects is not null)
            foreach (var (name, obj) in _objects)
            {
                // Each pair is registered under its own name in list order. The info object
                // follows under the fixed name "Info".
                rpt.RegBusinessObject(name, obj, false);
            }

        if (_info is not null)
        {
            rpt.RegBusinessObject("Info", _info, false);
        }
    }

    public void PrintPreviewDesignSave(TMessenger caller, string title, PrintType ptype)
    {
        // Print and Pdf release the scoped repository afterwards, while Design and Preview do not.
        // Any other PrintType value does nothing.
        switch (ptype)
        {
            case PrintType.Print:
                PrintAndRelease();
                break;
            case PrintType.Design:
                Design();
                break;
            case PrintType.Pdf:
                SaveToPdfAndRelease(title);
                break;
            case PrintType.Preview:
                Preview(caller, title);
                break;
        }
    }

    /// <summary>
    /// The save goes through SaveReportDoc, so the new name is stored only if the loaded doc's
    /// class matches _reportId. The cached ReportInfo name is changed once that call returns,
    /// whether or not the class matched.
    /// </summary>
    public async Task Rename(string reportName)
    {
        var rdoc = await LoadReportDoc();
        rdoc.Name = reportName;
        await SaveReportDoc(rdoc);
        if (_rptInfo != null)
        {
            _rptInfo.Name = reportName;
        }
    }
}
