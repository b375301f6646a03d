/*
 * Turns clipboard contents and files into attachment payloads, and offers helpers to split,
 * convert and classify attachments. Clipboard reads take two shapes. GetAttachment returns a
 * (type, bytes) pair by trying an image first through GetImageAttachment and GetImage, then a
 * copied file through GetFileAttachment and ExtractFile. ConvertToAttachment and
 * ConvertToAttachments instead build Attachment objects with thumbnails from a given data object.
 * File types come only from the extension, and a missing or unsupported source yields null, an
 * empty sequence or a (null, empty array) pair. The AttachmentVM helpers check the type before
 * turning the stored bytes into an image or a PDF stream.
 */
using Autofac;

using Cards.Documents;
using Cards.Services;

using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Calteto.Repository;

using ClipboardUI = System.Windows.Clipboard;
using Bitmap = System.Drawing.Bitmap;

namespace DorriRio.Tasks
{
    public static class ClipboardExtensions
    {
        /// <summary>
        /// True when any of doc's glue entries links either to doc2's id or back to doc's own id;
        /// an empty glue list gives false.
        /// </summary>
        public static bool LocalGlueExists(this IGlueable doc, IGlueTarget doc2)
        {
            return doc.GetGlue().Any(dg => dg.LinkToId == doc2.Id || dg.LinkToId == doc.Id);
        }

        public static (AttachmentType? type, byte[] value) GetAttachment()
        {
            IDataObject obj = Clipboard.GetDataObject();

            // An image on the clipboard takes priority over a file; when neither yields data the
            // result is (null, empty array).
            if (Clipboard.ContainsImage())
                return GetImageAttachment();
            else
                return GetFileAttachment();
        }

        /// <summary>
        /// Saves the whole PDF into an in-memory buffer and wraps the bytes as a Pdf attachment;
        /// only type and data are set, so no description or thumbnail is carried.
        /// </summary>
        public static Attachment AsAttachment(this Syncfusion.Pdf.PdfDocument doc)
        {
            using MemoryStream ms = new MemoryStream();
            doc.Save(ms);
            return new Attachment()
            {
                AttachmentType = AttachmentType.Pdf,
                Data = ms.ToArray()
            };
        }

        /// <summary>
        /// A PDF becomes one attachment per page, in page order, each made by importing that page
        /// into a new one-page document; for example, a 3-page PDF yields 3 attachments. Any other
        /// type comes back unchanged as a one-item sequence.
        /// </summary>
        public static IEnumerable<Attachment> SeparatePages(this Attachment a)
        {
            if (a.AttachmentType == AttachmentType.Pdf)
            {
                var l = new List<Attachment>();

                using var ldoc = new Syncfusion.Pdf.Parsing.PdfLoadedDocument(a.Data);

                for (int i = 0; i < ldoc.Pages.Count; i++)
                {
                    var hm = new Syncfusion.Pdf.PdfDocument();
                    hm.ImportPage(ldoc, i);
                    l.Add(hm.AsAttachment());
                }

                return l;
            }
            else
                return [a];
        }

        /// <summary>
        /// Builds a single attachment: a bitmap takes priority over a file drop, and for a file
        /// drop only the first path is used. Returns null when neither format is present, the data
        /// has an unexpected shape, or the first file's extension is unsupported.
        /// </summary>
        public static Attachment ConvertToAttachment(this IDataObject obj)
        {
            if (obj.GetDataPresent(DataFormats.Bitmap))
            {
                if (obj.GetData(DataFormats.Bitmap) is Bitmap bmp)
                {
                    var a = new Attachment()
                    {
                        AttachmentType = AttachmentType.Bitmap,
                        Data = bmp.ToByteArray(),
                        Description = "Clipboard Image"
                    };
                    a.SetThumbnail();
                    return a;
                }
            }
            else if (obj.GetDataPresent(DataFormats.FileDrop))
            {
                if (obj.GetData(DataFormats.FileDrop) is string[] files)
                {
                    if (GetFileType(files[0]) is AttachmentType attType)
                    {
                        var a = new Attachment()
                        {
                            AttachmentType = attType,
                            Data = File.ReadAllBytes(files[0]),
                            Description = Path.GetFileName(files[0])
                        };
                        a.SetThumbnail();
                        return a;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Like ConvertToAttachment, but covers every dropped file; files with unsupported
        /// extensions are skipped, so the result may be empty. A bitmap gives a one-item array, and
        /// no usable format gives an empty sequence.
        /// </summary>
        public static IEnumerable<Attachment> ConvertToAttachments(this IDataObject obj)
        {
            if (obj.GetDataPresent(DataFormats.Bitmap))
            {
                if (obj.GetData(DataFormats.Bitmap) is Bitmap bmp)
                {
                    var a = new Attachment()
                    {
                        AttachmentType = AttachmentType.Bitmap,
                        Data = bmp.ToByteArray(),
                        Description = "Clipboard Image"
                    };
                    a.SetThumbnail();
                    return (new Attachment[] { a });
                }
            }
            else if (obj.GetDataPresent(DataFormats.FileDrop))
            {
                if (obj.GetData(DataFormats.FileDrop) is string[] files)
                {
                    var l = new List<Attachment>();
                    foreach (var file in files)
                    {
                        var a = ReadFileAttachment(file);
                        if (a != null)
                        {
                            l.Add(a);
                        }
                    }
                    return l;
                }
            }

            return Enumerable.Empty<Attachment>();

            // Reads the whole file into memory and uses the file name without its folder as the
            // description.
            static Attachment ReadFileAttachment(string file)
            {
                if (GetFileType(file) is AttachmentType attType)
                {
                    var a = new Attachment()
                    {
                        AttachmentType = attType,
                        Data = File.ReadAllBytes(file),
                        Description = Path.GetFileName(file)
                    };
                    a.SetThumbnail();
                    return a;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps an extension to a type by exact, case-sensitive match, so "photo.PNG" or a name
        /// with no extension yields null.
        /// </summary>
        private static AttachmentType? GetFileType(string v)
        {
            var f = Path.GetExtension(v);
            if (f == ".png")
                return AttachmentType.Bitmap;
            else if (f == ".jpg" || f == ".jpeg")
                return AttachmentType.Jpeg;
            else if (f == ".pdf")
                return AttachmentType.Pdf;
            else
                return null;
        }

        /// <summary>
        /// Returns the cached document for id when there is one, so the service is called only on a
        /// cache miss; on a miss the DynamicService is resolved from the global container and its
        /// result is returned as is.
        /// </summary>
        public static async Task<T> LoadAsync<T>(this Calteto.Repository.IRepository rep, string id) where T : class, IDocument
        {
            T? v = rep.Cache<T>().Find(id);
            if (v != null)
                return v;
            v = await AutoLocator.Current.Resolve<DynamicService>().Load<T>(id);
            return v;
        }

        /// <summary>
        /// Asks for formats including those the data can be converted to, writes each to the debug
        /// output, and turns a null list into an empty array so callers can use Length or Contains
        /// directly.
        /// </summary>
        private static string[] ListFormats(System.Windows.IDataObject obj)
        {
            var formats = obj.GetFormats(true);
            if (formats == null || formats.Length == 0)
                return Array.Empty<string>();
            foreach (var f in formats)
            {
                System.Diagnostics.Debug.WriteLine(f);
            }
            return formats;
        }

        /// <summary>
        /// Returns the clipboard image as Bitmap-typed bytes, or (null, empty array) when GetImage
        /// finds nothing.
        /// </summary>
        public static (AttachmentType? type, byte[] value) GetImageAttachment()
        {
            var bmp = GetImage();
            if (bmp == null)
                return (null, []);

            return (AttachmentType.Bitmap, bmp.ToByteArray());
        }

        /// <summary>
        /// Tries the PNG stream first, then a stored System.Drawing.Bitmap, then the Windows Forms
        /// clipboard image. A clipboard with no formats, or any exception along the way, ends in
        /// null.
        /// </summary>
        public static Bitmap GetImage()
        {
            try
            {
                var obj = Clipboard.GetDataObject();
                var formats = ListFormats(obj);
                if (formats == null || formats.Length == 0)
                    return null;

                var first = formats[0];

                if (formats.Contains("PNG"))
                {
                    // The PNG stream is rewound before decoding; copying into a new Bitmap gives
                    // an image that stays valid after the stream and the loaded bitmap are
                    // disposed.
                    using var ms = (MemoryStream)obj.GetData("PNG");
                    ms.Position = 0;
                    using var loaded = new Bitmap(ms);
                    return new Bitmap(loaded);
                }
                else if (formats.Contains("System.Drawing.Bitmap"))
                {
                    return (System.Drawing.Bitmap)obj.GetData("System.Drawing.Bitmap");
                }

                return System.Windows.Forms.Clipboard.GetImage() as Bitmap;

            }
            catch (Exception e)
            {
                e.ToString();
                return null;
            }
        }

        /// <summary>
        /// Only the first path in the FileNameW list is used, and only when that file exists;
        /// otherwise the result is (null, empty array).
        /// </summary>
        public static (AttachmentType? type, byte[] value) GetFileAttachment()
        {
            var obj = Clipboard.GetDataObject();
            if (ListFormats(obj).Contains("FileNameW"))
                if (obj.GetData("FileNameW") is string[] files)
                {
                    if (File.Exists(files[0]))
                    {
                        return ExtractFile(new FileInfo(files[0]));
                    }
                }

            return (null, []);
        }

        /// <summary>
        /// Copies the full file into a byte array for .png, .pdf, .jpg and .jpeg, tagging it
        /// Bitmap, Pdf or Jpeg. A null or missing file, or any other extension including upper-case
        /// ones, gives (null, empty array).
        /// </summary>
        public static (AttachmentType? type, byte[] value) ExtractFile(FileInfo fi)
        {
            if (fi != null && fi.Exists)
            {
                if (fi.Extension == ".png")
                {
                    using (var fs = fi.OpenRead())
                        using (var mem = new MemoryStream())
                        {
                            fs.CopyTo(mem);
                            return (AttachmentType.Bitmap, mem.ToArray());
                        }
                }
                else if (fi.Extension == ".pdf")
                {
                    using (var fs = fi.OpenRead())
                        using (var mem = new MemoryStream())
                        {
                            fs.CopyTo(mem);
                            return (AttachmentType.Pdf, mem.ToArray());
                        }
                }
                else if (fi.Extension == ".jpg" || fi.Extension == ".jpeg")
                {
                    using (var fs = fi.OpenRead())
                        using (var mem = new MemoryStream())
                        {
                            fs.CopyTo(mem);
                            return (AttachmentType.Jpeg, mem.ToArray());
                        }
                }
            }
            return (null, []);
        }

        /// <summary>
        /// Decodes the stored bytes only for Bitmap or Jpeg attachments; copying into a new Bitmap
        /// keeps the result usable after the stream is disposed. Returns null for other types or a
        /// null view model.
        /// </summary>
        public static Bitmap? AsImage(this AttachmentVM avm)
        {
            if (IsImage(avm))
            {
                using Stream ms = new MemoryStream(avm.Item.Data);
                using var loaded = new Bitmap(ms);
                return new Bitmap(loaded);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns a new stream over the PDF bytes that the caller must dispose, or null when the
        /// attachment is not a PDF.
        /// </summary>
        public static Stream? AsPdf(this AttachmentVM avm)
        {
            if (IsPdf(avm))
            {
                return new MemoryStream(avm.Item.Data);
            }
            else
                return null;
        }

        /// <summary>
        /// A null view model or a null item counts as not an image.
        /// </summary>
        public static bool IsImage(this AttachmentVM avm)
        {
            var a = avm?.Item;
            if (a != null)
            {
                if (a.AttachmentType == AttachmentType.Bitmap || a.AttachmentType == AttachmentType.Jpeg)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same null handling as IsImage; only the Pdf type counts.
        /// </summary>
        public static bool IsPdf(this AttachmentVM avm)
        {
            var a = avm?.Item;
            if (a != null)
            {
                if (a.AttachmentType == AttachmentType.Pdf)
                    return true;
            }
            return false;
        }
    }
}
