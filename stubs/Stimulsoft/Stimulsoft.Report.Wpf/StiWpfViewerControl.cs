// Stand-in for Stimulsoft.Report.Viewer.StiWpfViewerControl (Stimulsoft Reports.Wpf): shows the rendered
// lines of its report; ReportSavePdf is raised when the viewer is asked to save the report as PDF (SavePdf).
using System.Windows;
using System.Windows.Controls;

namespace Stimulsoft.Report.Viewer;

public class StiWpfViewerControl : ContentControl
{
    private StiReport? _report;

    public StiReport? Report
    {
        get => _report;
        set
        {
            _report = value;
            if (value is { RenderedLines: null }) value.RenderWithWpf(false);
            Content = new ListBox { ItemsSource = value?.RenderedLines, FontFamily = new System.Windows.Media.FontFamily("Consolas") };
        }
    }

    public event RoutedEventHandler? ReportSavePdf;

    public void SavePdf() => ReportSavePdf?.Invoke(this, new RoutedEventArgs());
}
