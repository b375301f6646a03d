// Stand-in for the DevExpress WPF report designer (DevExpress.Xpf.Reports.UserDesigner: ReportDesigner,
// ReportDesignerDocument, ReportDesignerCommands): the report's layout XML in an editor; Save runs the
// designer commands, and the document saves the edited layout through the report.
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.XtraReports.UI;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/reports/userdesigner", "DevExpress.Xpf.Reports.UserDesigner")]

namespace DevExpress.Xpf.Reports.UserDesigner;

public class ReportDesigner : ContentControl
{
    private readonly TextBox _layout = new()
    {
        AcceptsReturn = true,
        AcceptsTab = true,
        FontFamily = new System.Windows.Media.FontFamily("Consolas"),
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
    };
    private object? _documentSource;

    public ReportDesigner()
    {
        var save = new Button { Content = "Save", Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2) };
        var saveAs = new Button { Content = "Save As", Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2) };
        save.Click += (_, _) => Commands.SaveDocument();
        saveAs.Click += (_, _) => Commands.SaveDocumentAs();
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { save, saveAs } };
        var panel = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Top);
        panel.Children.Add(buttons);
        panel.Children.Add(_layout);
        Content = panel;
    }

    public ReportDesignerCommands Commands { get; set; } = new();

    public ReportDesignerDocument? ActiveDocument { get; private set; }

    /// <summary>The report to design; its layout is shown for editing.</summary>
    public object? DocumentSource
    {
        get => _documentSource;
        set
        {
            _documentSource = value;
            ActiveDocument = value is XtraReport report ? new ReportDesignerDocument(report, () => _layout.Text) : null;
            if (value is XtraReport shown)
            {
                using var stream = new MemoryStream();
                shown.SaveLayoutToXml(stream);
                _layout.Text = Encoding.UTF8.GetString(stream.ToArray());
            }
            else
            {
                _layout.Text = string.Empty;
            }
        }
    }
}

public class ReportDesignerDocument
{
    private readonly XtraReport _report;
    private readonly Func<string> _editedLayout;

    internal ReportDesignerDocument(XtraReport report, Func<string> editedLayout)
    {
        _report = report;
        _editedLayout = editedLayout;
    }

    /// <summary>Loads the edited layout into the report and hands the report to the save action.</summary>
    public void Save(Action<XtraReport> save)
    {
        _report.LoadLayoutFromXml(new MemoryStream(Encoding.UTF8.GetBytes(_editedLayout())), true);
        save(_report);
    }
}

public class ReportDesignerCommands
{
    protected internal virtual void SaveDocument()
    {
    }

    protected internal virtual void SaveDocumentAs()
    {
    }
}
