/*
 * Turns clipboard and drag-and-drop content into Attachment objects, splits PDF attachments into
 * one-page attachments, and tests attachment view models for image or PDF content. A clipboard
 * read goes through GetAttachment, which tries an image first (GetImageAttachment via GetImage,
 * which tries "PNG" before "System.Drawing.Bitmap") and only then a file (GetFileAttachment into
 * ExtractFile). Data-object conversions check the Bitmap format before FileDrop, so when both are
 * present the image wins and the dropped files are never read. The ILocator overloads first show a
 * notice for unsupported dropped files, then call the IAttachmentService overloads, which set
 * thumbnails. LoadAsync is a cache-first document loader.
 */
using Cards.Documents;
using System.Drawing;
using System.IO;
using DevExpress.Pdf;
using System.Drawing.Imaging;
using System.Windows;
using System.Collections.Generic;
using Calteto.Repository;
using System.Runtime.CompilerServices;
using Cards.Services;
using Cards.Documents;
using DorriRio;
using Calteto.Tools;
using System;

namespace Cards.Documents
{
    public static class ClipboardExtensions
    {
        /// <summary>
        /// True when doc has any glue whose LinkToId equals either the target's Id or doc's own Id;
        /// an empty glue set gives false.
        /// </summary>
        public static bool LocalGlueExists(this IGlueable doc, IGlueTarget doc2)
            => doc.GetGlue().Any(dg => dg.LinkToId == doc2.Id || dg.LinkToId == doc.Id);


        /// <summary>
        /// A null clipboard, or an exception that AttachmentPick.IsUserCancel accepts, gives (null,
        /// empty); any other exception propagates to the caller.
        /// </summary>
        public static (AttachmentType?, byte[] file) GetAttachment(this ISystemClipboardService clipboard)
        {
            try
            {
                if (clipboard is null) return (null, []);
                if (clipboard.ContainsImage()) return clipboard.GetImageAttachment();
                return clipboard.GetFileAttachment();
            }
            catch (Exception ex) when (AttachmentPick.IsUserCancel(ex))
            {
                // A cancelled clipboard read gives no content.
                return (null, []);
            }
        }

        /// <summary>
        /// Labels the bytes as a PDF without checking their content; no Description or thumbnail is
        /// set.
        /// </summary>
        public static Attachment AsAttachment(this byte[] pdfData) => new() { AttachmentType = AttachmentType.PDF, Data = pdfData, };

        /// <summary>
        /// PDF Attachments will have their pages separated out for easier Antoation.
        /// </summary>
        /// <param name="a">PDF Attachment from which pages will be separated.</param>
        public static IEnumerable<Attachment> SeparatePages(this Attachment a)
        {
            // Only PDFs are split; any other attachment comes back unchanged as a one-element
            // array.
            if (a.AttachmentType == AttachmentType.PDF)
            {
                List<Attachment> atts = new();
                // The processor loads from a file path, so the bytes are written to a temporary
                // .pdf path first and deleted after every page has been rendered.
                string originalFilePath = Path.GetTempFileName() + ".pdf";
                File.WriteAllBytes(originalFilePath, a.Data);
                using (PdfDocumentProcessor originalProcessor = new PdfDocumentProcessor())
                {
                    originalProcessor.LoadDocument(originalFilePath);
                    int numPages = originalProcessor.Document.Pages.Count;
                    for (int i = 0; i < numPages; i++)
                    {
                        // Page numbers are 1-based here, hence i + 1. Each page is rasterised, so
                        // the new one-page PDFs carry a picture of the page rather than its text
                        // or vector content.
                        using (Bitmap imageStream = originalProcessor.CreateBitmap(i + 1, 300))
                        using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
                        {
                            processor.CreateEmptyDocument();
                            // The new page takes the CropBox size with its origin moved to (0, 0),
                            // so the image fills exactly the visible area; for example, a crop box
                            // of 612 by 792 points gives a 612 by 792 media box.
                            PdfRectangle pageSize = originalProcessor.Document.Pages[i].CropBox;
                            PdfRectangle mediaBox = new PdfRectangle(0, 0, pageSize.Width, pageSize.Height);
                            processor.AddNewPage(mediaBox);
                            using (PdfGraphics graphics = processor.CreateGraphics())
                            {
                                graphics.DrawImage(imageStream, new System.Drawing.RectangleF(0, 0, (float)pageSize.Width, (float)pageSize.Height));
                                // Pages[0] is the one page just added. At 72 dpi one graphics unit
                                // equals one PDF point, so the rectangle drawn in points lines up
                                // with the page.
                                graphics.AddToPageForeground(processor.Document.Pages[0], 72, 72);
                            }
                            using (MemoryStream dds = new MemoryStream())
                            {
                                // Each page is saved to its own byte array, so the result holds
                                // one attachment per source page in page order. A PDF with no
                                // pages gives an empty list.
                                processor.SaveDocument(dds);
                                atts.Add(dds.ToArray().AsAttachment());
                            }
                        }
                    }
                    // A failed delete is ignored so that it cannot prevent the split pages from
                    // being returned.
                    try { File.Delete(originalFilePath); } catch { }
                    return atts;
                }
            }
            return new Attachment[] { a };
        }

        /// <summary>
        /// Return the first available content on the clipboard.
        /// </summary>
        public static Attachment? ConvertToAttachment(this System.Windows.IDataObject obj, ILocator loc)
        {
            // The notice for unsupported dropped files is shown before conversion, so it appears
            // even when a supported file is found as well.
            ReportRejectedDrop(obj, loc);
            return obj.ConvertToAttachment(loc.Resolve<IAttachmentService>());
        }

        /// <summary>
        /// Because of the else-if, if the Bitmap format is reported but its data is not a Bitmap,
        /// the file list is not tried and null is returned.
        /// </summary>
        public static Attachment? ConvertToAttachment(this System.Windows.IDataObject obj, IAttachmentService serv)
        {
            // Image first, then file list.
            if (obj.GetDataPresent(System.Windows.DataFormats.Bitmap))
            {
                if (obj.GetData(System.Windows.DataFormats.Bitmap) is Bitmap bmp)
                {
                    Attachment result = new();
                    result.AttachmentType = AttachmentType.Image;
                    result.Data = bmp.ToByteArray();
                    result.Description = "Clipboard Image";
                    serv.SetThumbnail(result);
                    return result;
                }
            }
            else if (obj.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                if (obj.GetData(System.Windows.DataFormats.FileDrop) is string[] files)
                {
                    // Only the first supported file.
                    var first = AttachmentPick.FromDroppedFiles(files, ReadDropBytes).FirstOrDefault();
                    // Null when no dropped file is supported or readable; no thumbnail is made in
                    // that case.
                    if (first is null) return null;
                    serv.SetThumbnail(first);
                    return first;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same precedence as the single-item form but returns every supported dropped
        /// file.
        /// </summary>
        public static IEnumerable<Attachment> ConvertToAttachments(this System.Windows.IDataObject obj, ILocator loc)
        {
            ReportRejectedDrop(obj, loc);
            return obj.ConvertToAttachments(loc.Resolve<IAttachmentService>());
        }

        /// <summary>
        /// One line naming the dropped files that could not be attached,
        /// or nothing when every file was supported.
        /// </summary>
        private static void ReportRejectedDrop(System.Windows.IDataObject obj, ILocator loc)
        {
            // These guards mirror the precedence in ConvertToAttachments: when a Bitmap is present
            // the files are never used, so no notice is shown for them.
            if (obj.GetDataPresent(System.Windows.DataFormats.Bitmap)) return;
            if (!obj.GetDataPresent(System.Windows.DataFormats.FileDrop)) return;
            if (obj.GetData(System.Windows.DataFormats.FileDrop) is not string[] files) return;

            // Null means there is nothing to report.
            var notice = AttachmentPick.RejectedFilesMessage(files);
            if (notice is not null) AttachmentNotice.Show(loc, notice);
        }

        public static IEnumerable<Attachment> ConvertToAttachments(this System.Windows.IDataObject obj, IAttachmentService serv)
        {
            if (obj.GetDataPresent(System.Windows.DataFormats.Bitmap))
            {
                if (obj.GetData(System.Windows.DataFormats.Bitmap) is Bitmap bmp)
                {
                    Attachment result = new();
                    result.AttachmentType = AttachmentType.Image;
                    result.Data = bmp.ToByteArray();
                    result.Description = "Clipboard Image";
                    serv.SetThumbnail(result);
                    return new[] { result };
                }
            }
            else if (obj.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                if (obj.GetData(System.Windows.DataFormats.FileDrop) is string[] files)
                {
                    return ReadDroppedFiles(files, serv);
                }
            }
            // Empty when neither format is present or its data has an unexpected type.
            return System.Linq.Enumerable.Empty<Attachment>();
        }

        /// <summary>
        /// Every supported dropped file as an attachment, each with its thumbnail set.
        /// </summary>
        private static List<Attachment> ReadDroppedFiles(string[] files, IAttachmentService serv)
        {
            // Thumbnails are set on the attachments in place, and the same list is returned.
            var attachments = AttachmentPick.FromDroppedFiles(files, ReadDropBytes);
            foreach (var attachment in attachments) serv.SetThumbnail(attachment);
            return attachments;
        }

        /// <summary>
        /// Returns null for a path that no longer exists, so a file removed between the drop and
        /// the read does not throw here; other IO errors still throw.
        /// </summary>
        private static byte[]? ReadDropBytes(string path)
        {
            if (!File.Exists(path)) return null;
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// The clipboard holds a file the app cannot attach - say so in
        /// words. Returns whether the message was shown.
        /// </summary>
        public static bool ReportRejectedClipboardFile(this ISystemClipboardService clipboard, ILocator locator)
        {
            if (clipboard is null) return false;
            try
            {
                if (clipboard.ContainsImage()) return false;        // image paste already works
                // "FileNameW" is the Windows clipboard format for copied file names. As in
                // GetFileAttachment, only the first name is considered.
                if (!clipboard.ContainsData("FileNameW")) return false;
                if (clipboard.GetData("FileNameW") is not string[] fileNames) return false;
                if (fileNames.Length == 0) return false;

                string path = fileNames[0];
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return false;
                // A non-null kind means GetAttachment will read this file, so no notice is needed.
                if (AttachmentPick.FileKind(path) is not null) return false;// supported - the other path takes it

                AttachmentNotice.Show(locator, AttachmentPick.UnsupportedFileMessage(path));
                return true;
            }
            catch (Exception ex) when (AttachmentPick.IsUserCancel(ex))
            {
                return false;
            }
        }


        /// <summary>
        /// Loads a document: from the cache when it is already there,
        /// otherwise through the <see cref="DynamicService"/>.
        /// </summary>
        public static async Task<T> LoadAsync<T>(this ILocator loc, string id) where T : class, IDocument
        {
            // A cache hit returns without calling the service. A document loaded on a miss is not
            // added to the cache here.
            var doc = loc.Cache<T>().Find(id);
            if (doc is not null) return doc;
            doc = await loc.Resolve<DynamicService>().Load<T>(id);
            return doc;
        }

        private static string[] ListFormats(System.Windows.IDataObject obj)
        {
            // Passing true also lists formats the data can be converted to. A null or empty result
            // becomes an empty array.
            var names = obj.GetFormats(true);
            if (names is null || names.Length == 0) return Array.Empty<string>();
            return names;
        }

        
        /// <summary>
        /// A clipboard image converted to a byte array. Returns
        /// (null, empty) when the clipboard has no image, so callers can
        /// guard on the enum like they do for files.
        /// </summary>
        public static (AttachmentType?, byte[]) GetImageAttachment(this ISystemClipboardService clipboard)
        {
            Bitmap bitmap = clipboard.GetImage();
            // GetImage returns null on any failure, and that is mapped to (null, empty).
            if (bitmap is null) return (null, new byte[] { });
            return (AttachmentType.Image, bitmap.ToByteArray());
        }
        
        /// <summary>
        /// Image on the clipboard as a Bitmap, or null when the clipboard
        /// holds no image this app can read.
        /// </summary>
        public static Bitmap? GetImage(this ISystemClipboardService clipboard)
        {
            try
            {
                if (clipboard.ContainsData("PNG"))
                {
                    // PNG data is expected to be a MemoryStream; any other type throws an
                    // InvalidCastException, which the catch below turns into null. Position is
                    // reset so decoding starts at the first byte.
                    using var ms = (MemoryStream)clipboard.GetData("PNG")!;
                    ms.Position = 0;
                    using var img = new Bitmap(ms);
                    // A Bitmap decoded from a stream needs that stream to stay open, so it is
                    // copied into a new Bitmap before both usings dispose the stream and the first
                    // Bitmap.
                    return new Bitmap(img);
                }
                if (clipboard.ContainsData("System.Drawing.Bitmap"))
                {
                    return (Bitmap)clipboard.GetData("System.Drawing.Bitmap")!;
                }
                return null;
            }
            catch (Exception err)
            {
                // Every error leads to null; the ToString result is discarded.
                err.ToString();
                return null;
            }
        }
        /// <summary>
        /// A file the clipboard is holding, as bytes. Returns
        /// (null, empty) when the clipboard holds no file.
        /// </summary>
        public static (AttachmentType?, byte[]) GetFileAttachment(this ISystemClipboardService clipboard)
        {
            // Only the first file name is used, and that file must exist on disk.
            if (clipboard.ContainsData("FileNameW"))
            {
                var fileNames = clipboard.GetData("FileNameW") as string[];
                if (fileNames is not null
                    && fileNames.Length > 0
                    && !string.IsNullOrWhiteSpace(fileNames[0])
                    && File.Exists(fileNames[0]))
                {
                    FileInfo fi = new(fileNames[0]);
                    return ExtractFile(fi);
                }
            }
            return (null, Array.Empty<byte>());
        }

        /// <summary>
        /// Attachment kind and bytes for a file, read from disk. A file whose
        /// kind <see cref="AttachmentPick.FileKind"/> does not name comes back empty.
        /// </summary>
        public static (AttachmentType?, byte[]) ExtractFile(this FileInfo fi)
        {
            if (fi is null || !fi.Exists) return (null, Array.Empty<byte>());
            // The kind is decided from the file name alone; the file's content is not inspected.
            var kind = AttachmentPick.FileKind(fi.Name);
            if (kind is null) return (null, Array.Empty<byte>());
            var type = kind.Value;
            // The whole file is read into memory.
            using var stream = fi.OpenRead();
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return (type, ms.ToArray());
        }
        /// <summary>
        /// Get the actual image from attachment.
        /// </summary>
        /// <param name="avm">Attachment to convert.</param>
        public static Bitmap? AsImage(this AttachmentVM avm)
        {
            // Signature attachments count as images. The Bitmap is copied so it stays usable after
            // the stream is disposed; the caller owns the returned Bitmap.
            if (avm.IsImage())
            {
                using (var ms = new MemoryStream(avm.Item.Data))
                using (var img = new Bitmap(ms))
                    return new Bitmap(img);
            }
            return null;
        }

        public static Stream? AsPdf(this AttachmentVM avm)
        {
            if (avm.IsPdf())
            {
                // Returns a new stream over the attachment's bytes; the caller owns and disposes
                // it.
                return new MemoryStream(avm.Item.Data);
            }
            return null;
        }
        public static bool IsImage(this AttachmentVM avm)
        {
            // A null view model, or an Item that is not an Attachment, gives false.
            if (avm?.Item is Attachment att)
            {
                if (att.AttachmentType == AttachmentType.Image
                    || att.AttachmentType == AttachmentType.Signature)
                    return true;
            }
            return false;
        }
        public static bool IsPdf(this AttachmentVM avm)
        {
            if (avm?.Item is Attachment att && att.AttachmentType == AttachmentType.PDF)
                return true;
            return false;
        }

    }
}
