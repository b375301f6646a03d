// Stand-in for Stimulsoft.Report.WpfDesign.StiWpfDesignerControl (Stimulsoft Reports.Wpf designer): the
// designer control for XAML, with its auto-save event.
using Stimulsoft.Client.Designer;

namespace Stimulsoft.Report.WpfDesign;

public class StiWpfDesignerControl : StiDesignerControl
{
    /// <summary>This stand-in does not save on its own, so the event is not raised.</summary>
    public event EventHandler? ProcessAutoSave;
}
