/*
 * Fluent extension methods that forward to ReportAdv's setters and return the same instance. This
 * lets data, info, file name and sync level be chained after construction.
 */
namespace Cards.Reports;

public static class ReportAdvEX
{
    public static ReportAdv With(this ReportAdv rpt, string name, object data)
    {
        rpt.AddData(name, data);
        return rpt;
    }
    public static ReportAdv PageSize(this ReportAdv rpt, string name, object data)
    {
        rpt.AddData(name, data);
        return rpt;
    }

    public static ReportAdv Info(this ReportAdv rpt, object info)
    {
        rpt.SetInfo(info);
        return rpt;
    }

    public static ReportAdv FileName(this ReportAdv rpt, string filename)
    {
        rpt.SetFileName(filename);
        return rpt;
    }

    /// <summary>
    /// Defaults to 3, the same level a new report starts with.
    /// </summary>
    public static ReportAdv SyncLevel(this ReportAdv rpt, int level = 3)
    {
        rpt.SyncLevel = level;
        return rpt;
    }
}
