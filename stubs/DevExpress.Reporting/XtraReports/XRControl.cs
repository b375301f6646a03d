// Stand-in for DevExpress.XtraReports.UI.XRControl, Band and XRSubreport (DevExpress Reporting):
// a tree of named controls with the print events the code hooks.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Linq;

namespace DevExpress.XtraReports.UI;

public class XRControl
{
    public XRControl() => Controls = new XRControlCollection(this);

    public string Name { get; set; } = string.Empty;

    /// <summary>The layout's ControlType of the element this control was loaded from.</summary>
    public string ControlType { get; set; } = string.Empty;

    public XRControl? Parent { get; internal set; }

    public XRControlCollection Controls { get; }

    public event CancelEventHandler? BeforePrint;
    public event EventHandler? AfterPrint;

    /// <summary>Every control below this one, depth first, that is a T.</summary>
    public IEnumerable<T> AllControls<T>() where T : XRControl => Walk().OfType<T>();

    /// <summary>The controls below this one; the report of a subreport below is not entered.</summary>
    internal virtual IEnumerable<XRControl> Walk() => Below();

    private protected IEnumerable<XRControl> Below()
    {
        foreach (var child in Controls)
        {
            yield return child;
            foreach (var inner in child.Below()) yield return inner;
        }
    }

    public T? GetParent<T>() where T : XRControl
    {
        for (var p = Parent; p != null; p = p.Parent)
        {
            if (p is T t) return t;
        }
        return null;
    }

    /// <summary>Raises BeforePrint; false when a handler cancelled the print of this control.</summary>
    internal bool RaiseBeforePrint()
    {
        var e = new CancelEventArgs();
        BeforePrint?.Invoke(this, e);
        return !e.Cancel;
    }

    internal void RaiseAfterPrint() => AfterPrint?.Invoke(this, EventArgs.Empty);
}

public class XRControlCollection : Collection<XRControl>
{
    private readonly XRControl _owner;

    public XRControlCollection(XRControl owner) => _owner = owner;

    protected override void InsertItem(int index, XRControl item)
    {
        item.Parent = _owner;
        base.InsertItem(index, item);
    }
}

public class Band : XRControl
{
    /// <summary>A detail band prints once per row of its report's data.</summary>
    internal bool IsDetail => ControlType.EndsWith("DetailBand", StringComparison.Ordinal);
}

public class XRSubreport : XRControl
{
    public XtraReport? ReportSource { get; set; }

    /// <summary>A subreport's controls include those of the report it prints.</summary>
    internal override IEnumerable<XRControl> Walk() => Below().Concat(ReportSource?.Walk() ?? []);
}

public class DetailReportBand : XtraReportBase
{
    public int Level { get; set; }
}
