/*
 * Shows PDF bytes bound to PdfData by writing them to a randomly named temp file and opening that
 * file in the DevExpress viewer. The temp file is deleted on Unloaded and before each new load,
 * and the Loaded handler reopens the document when it comes back. SavePdfToData writes the
 * viewer's document back into PdfData with savingout set, so DataChanged does not reload the
 * document it has just produced.
 */
using Cards.Documents;
using DevExpress.Xpf.PdfViewer;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.UI.Tools;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// Interaction logic for PdfViewer.xaml
/// </summary>
public partial class PdfViewer : UserControl
{
    private string _tempPdfPath = string.Empty;

    public PdfViewer()
    {
        InitializeComponent();
        Unloaded += PdfViewer_Unloaded;
        Loaded += PdfViewer_Loaded;
    }

    private void PdfViewer_Loaded(object sender, RoutedEventArgs e)
    {
        // Reloads only when no temp file is tracked but data exists, for example after Unloaded
        // deleted the file while PdfData stayed bound.
        if (string.IsNullOrEmpty(_tempPdfPath) && PdfData.HasData())
            LoadDocumentFromData();
    }

    private void PdfViewer_Unloaded(object sender, RoutedEventArgs e)
    {
        CleanupTempFile();
    }

    private void CleanupTempFile()
    {
        if (!string.IsNullOrEmpty(_tempPdfPath))
        {
            try
            {
                // Clear document source first to release file lock
                pdfViewer.DocumentSource = null;
                File.Delete(_tempPdfPath);
            }
            catch
            {
                // Ignore cleanup errors
            }
            // The path is cleared even if the delete failed, so a file that could not be removed
            // is no longer tracked.
            _tempPdfPath = string.Empty;
        }
    }

    private ICommand SaveCommand => _saveCommand ??= new RelayCommandAction(SavePdfToData);

    private void SavePdfToData()
    {
        using var memoryStream = new MemoryStream();
        pdfViewer.SaveDocument(memoryStream);
        // The flag must be set before PdfData is assigned, since the assignment raises DataChanged
        // synchronously.
        savingout = true;
        PdfData = memoryStream.ToArray();
        savingout = false;
    }

    public static readonly DependencyProperty PdfDataProperty =
        DependencyProperty.Register(nameof(PdfData), typeof(byte[]), typeof(PdfViewer),
            new PropertyMetadata(null, DataChanged));

    private ICommand? _saveCommand;
    private bool savingout;

    public byte[] PdfData
    {
        get => (byte[])GetValue(PdfDataProperty);
        set => SetValue(PdfDataProperty, value);
    }

    private static void DataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PdfViewer viewer && !viewer.savingout)
            viewer.LoadDocumentFromData();
    }

    private void LoadDocumentFromData()
    {
        // Deletes the previous temp file first, so each load keeps at most one file on disk.
        CleanupTempFile();
        if (PdfData.HasData())
        {
             _tempPdfPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            File.WriteAllBytes(_tempPdfPath, PdfData);
            pdfViewer.OpenDocument(_tempPdfPath);
        }
        else
        {
            // Null or empty data clears the viewer and no file is written.
            pdfViewer.DocumentSource = null;
        }
    }
}
