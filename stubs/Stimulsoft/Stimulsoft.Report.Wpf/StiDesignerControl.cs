// Stand-in for the Stimulsoft report designer control (Stimulsoft.Client.Designer.StiDesignerControl):
// the report's template JSON in an editor with Save and Save As, which hand the report to the process-wide
// StiOptions.Engine.GlobalEvents.SavingReportInDesigner event.
using System.Windows;
using System.Windows.Controls;
using Stimulsoft.Report;
using Stimulsoft.Report.Design;

namespace Stimulsoft.Client.Designer;

public class StiDesignerControl : ContentControl
{
    /// <summary>
    /// This stub edits the report template as raw JSON text in a text box, where the Stimulsoft
    /// designer offers a visual design surface.
    /// </summary>
    private readonly TextBox _template = new()
    {
        AcceptsReturn = true,
        AcceptsTab = true,
        FontFamily = new System.Windows.Media.FontFamily("Consolas"),
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
    };
    private StiReport? _report;
    private bool _changed;

    public StiDesignerControl()
    {
        var save = new Button { Content = "Save", Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2) };
        var saveAs = new Button { Content = "Save As", Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2) };
        save.Click += (_, _) => SaveTemplate(false);
        saveAs.Click += (_, _) => SaveTemplate(true);
        _template.TextChanged += (_, _) => _changed = true;
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { save, saveAs } };
        var panel = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Top);
        panel.Children.Add(buttons);
        panel.Children.Add(_template);
        Content = panel;
        Unloaded += (_, _) => SaveOnClose();
    }

    public StiReport? Report
    {
        get => _report;
        set
        {
            _report = value;
            _template.Text = value?.SaveToJsonString() ?? string.Empty;
            _changed = false;
        }
    }

    private void SaveTemplate(bool saveAs)
    {
        if (_report is null) return;
        try
        {
            _report.LoadFromJson(_template.Text);
            StiOptions.Engine.GlobalEvents.OnSavingReportInDesigner(this, new StiSavingObjectEventArgs(saveAs));
            _changed = false;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message, "Report designer", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>Unsaved edits are saved without asking when the options say so, else the user is asked.</summary>
    private void SaveOnClose()
    {
        if (!_changed || _report is null) return;
        var save = StiOptions.Designer.DontAskSaveReport
            ? StiOptions.Designer.SaveReportWhenDontAskSaveReport
            : MessageBox.Show("Save the changes to the report?", "Report designer", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        if (save) SaveTemplate(false);
    }
}
