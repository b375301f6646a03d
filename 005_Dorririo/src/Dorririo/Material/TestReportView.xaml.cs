/*
 * Lets a user open a PDF by dropping it on the viewer, then stamp or attach pages for the selected
 * purchase-order item. Stamping saves the viewer's document to a temporary file, draws red text on
 * the current page with PdfDocumentProcessor, then reopens the file on the same page. Attaching
 * copies the current page alone into a new document and passes its bytes to
 * TestReportViewModel.AttachPDF. Stamp errors are reported through the locator of the data
 * context.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Drawing;
using System.Drawing.Printing;
using Rectangle = System.Drawing.Rectangle;
using Calteto.Tools;
using Cards.Documents;
using DevExpress.Pdf;

namespace DorriRio.Material
{
    /// <summary>
    /// Interaction logic for TestReportView.xaml
    /// </summary>
    public partial class TestReportView : UserControl
    {
        public TestReportView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The DataContext must implement IHaveLocator; any other context makes this property
        /// throw.
        /// </summary>
        private Calteto.Repository.ILocator Locator
        {
            get
            {
                return (this.DataContext as Calteto.Repository.IHaveLocator).Locator;
            }
        }
        /// <summary>
        /// The viewer is cleared before the file list is checked, so a drop with no files still
        /// empties it. Only the first dropped file is opened.
        /// </summary>
        private async void pdfViewer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data is DataObject data)
            {
                pdfViewer.DocumentSource = null;
                var dlist = data.GetFileDropList();
                if (dlist.Count == 0)
                    return;
                
                string fileName = dlist[0];
                await Application.Current.Dispatcher.InvokeAsync(()=>
                {
                    pdfViewer.OpenDocument(fileName);
                });
            }
        }
        private void stamp_click(object sender, RoutedEventArgs e)
        {
            // Stamping needs a selected poitem; with none, the document is left as it is.
            var poitem = itemsList.SelectedItem as poitem;

            if (poitem != null)
            {
                try
                {
                    // Step 1: Save the current viewer document to a temporary file
                    string tempSourcePath = System.IO.Path.GetTempFileName() + ".pdf";
                    pdfViewer.SaveDocument(tempSourcePath);

                    // Step 2: Get the current page number
                    int currentPage = this.pdfViewer.CurrentPageNumber - 1;

                    // Step 3: Draw the stamp text using DevExpress PdfDocumentProcessor
                    AddAnnotationToFile(tempSourcePath, currentPage, GetStampText(poitem));

                    // Step 4: Load the modified file back into the viewer
                    pdfViewer.OpenDocument(tempSourcePath);
                    this.pdfViewer.CurrentPageNumber= currentPage+1; // Restore 1-based page number
                }
                catch (Exception ex)
                {
                    // Any failure while saving, stamping or reopening is reported here instead of
                    // reaching the UI.
                    Locator.SendError(ex);
                }
            }
        }

        /// <summary>
        /// Writes the changed document back over the same file path, which the caller then reopens.
        /// </summary>
        private void AddAnnotationToFile(string filePath, int pageIndex, string text)
        {
            using (var processor = new DevExpress.Pdf.PdfDocumentProcessor())
            {
                processor.LoadDocument(filePath);
                var page = processor.Document.Pages[pageIndex];

                // Create a graphics engine for the page
                using (var gc = processor.CreateGraphics())
                {
                    var font = new Font("Helvetica", 12); // Use System.Drawing.Font
                    var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);

                    // Low-level drawing: (Text, Font, Brush, X, Y)
                    gc.DrawString(text, font, brush, new System.Drawing.PointF(50, 50));
                    // With 72 for both resolutions, the drawing units equal PDF points, so the
                    // text sits 50 points in from the page's top-left corner.
                    gc.AddToPageForeground(page, 72, 72);
                }

                processor.SaveDocument(filePath);
            }
        }
        /// <summary>
        /// Builds three lines: the description, then the heat number, then the PO number. For type
        /// "W", an empty size and grade "A36", the first line starts "W A36" and then adds the
        /// length piece, which is never empty because it starts with "x ".
        /// </summary>
        String GetStampText(poitem item)
        {
            StringBuilder sb = new StringBuilder();
            string space = "";

            AppendPiece(item.type, ref sb, ref space);
            AppendPiece(item.size, ref sb, ref space);
            AppendPiece(item.grade, ref sb, ref space);

            AppendPiece($"x {Calteto.Tools.Length.New(item.length)}", ref sb, ref space);

            return $"{sb.ToString()}\r\nHeat#: {item.heatnumber}\r\nPO#: {item.number}";
        }
        /// <summary>
        /// The first accepted piece has no leading space, because space starts empty and becomes "
        /// " only after a piece is appended. Pieces that NotEmpty rejects are skipped.
        /// </summary>
        private static void AppendPiece(string str, ref StringBuilder sb, ref string space)
        {
            if(str.NotEmpty())
            {
                sb.Append(space);
                sb.Append(str);
                space = " ";
            }
        }

        /// <summary>
        /// Needs a TestReportViewModel context, an open document and a selected poitem; otherwise
        /// nothing happens.
        /// </summary>
        private void attach_click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as TestReportViewModel;
            if (vm != null && this.pdfViewer.Document != null)
            {
                int [] pages = new [] {pdfViewer.CurrentPageNumber};
                var item = itemsList.SelectedItem as poitem;
                if (item != null && pages !=null)
                {
                    string tempPath = System.IO.Path.GetTempFileName() + ".pdf";
                    pdfViewer.SaveDocument(tempPath);

                    using (var fullProcessor = new PdfDocumentProcessor())
                    {
                        fullProcessor.LoadDocument(tempPath);

                        // Create a new processor for the filtered document
                        using (var singleProcessor = new PdfDocumentProcessor())
                        {
                            // Add pages from your list

                            singleProcessor.CreateEmptyDocument();
                            // Each viewer page number is turned into a 0-based index, so viewer
                            // page 1 becomes index 0.
                            foreach (int p in pages)
                            {
                                // PageIndex is 0-based, so adjust (e.g., list value 1 = Index 0)
                                singleProcessor.Document.Pages.Add(fullProcessor.Document.Pages[p - 1]);
                            }

                            // 3. Capture the result as a byte[]
                            using (MemoryStream ms = new MemoryStream())
                            {
                                // The one-page document is written to memory, and its bytes go to
                                // the view model with the selected item.
                                singleProcessor.SaveDocument(ms);
                                vm.AttachPDF(item, ms.ToArray());
                            }
                        }
                    }

                    // Cleanup
                    try { System.IO.File.Delete(tempPath); } catch { }
                }
            }
        }
    }
}
