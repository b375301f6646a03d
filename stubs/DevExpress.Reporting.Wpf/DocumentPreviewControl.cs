// Stand-in for DevExpress.Xpf.Printing.DocumentPreviewControl (DevExpress WPF reporting): shows the printed
// lines of its document source (a CachedReportSource or an XtraReport) once the document is created, with a
// Save button.
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraPrinting.Caching;
using DevExpress.XtraReports.UI;

namespace DevExpress.Xpf.Printing;

public class DocumentPreviewControl : ContentControl
{
    private readonly ListBox _pages = new() { FontFamily = new System.Windows.Media.FontFamily("Consolas") };
    private object? _documentSource;

    public DocumentPreviewControl()
    {
        var save = new Button { Content = "Save", Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Left };
        save.Click += (_, _) => Save();
        var panel = new DockPanel();
        DockPanel.SetDock(save, Dock.Top);
        panel.Children.Add(save);
        panel.Children.Add(_pages);
        Content = panel;
    }

    public object? DocumentSource
    {
        get => _documentSource;
        set
        {
            if (_documentSource is CachedReportSource old) old.DocumentCreated -= OnDocumentCreated;
            _documentSource = value;
            if (value is CachedReportSource cached) cached.DocumentCreated += OnDocumentCreated;
            Show();
        }
    }

    /// <summary>Saves the document as PDF to a file the user picks.</summary>
    public virtual void Save()
    {
        var report = _documentSource switch
        {
            CachedReportSource cached => cached.Report,
            XtraReport r => r,
            _ => null,
        };
        if (report is null) return;
        var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = report.Name };
        if (dialog.ShowDialog() == true) _ = report.ExportToPdfAsync(dialog.FileName);
    }

    private void OnDocumentCreated(object? sender, EventArgs e) => Dispatcher.BeginInvoke(Show);

    private void Show()
    {
        var document = _documentSource switch
        {
            CachedReportSource cached => cached.Storage.Document,
            XtraReport r => r.Document,
            _ => null,
        };
        _pages.ItemsSource = document?.Lines;
    }
}
