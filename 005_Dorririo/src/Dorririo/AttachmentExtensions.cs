/*
 * Extension methods that attach files to documents and view models, build 250-pixel thumbnails,
 * convert attachment bytes between WPF and GDI+ images, and open attachments in popout windows.
 * Each overload taking an ILocator or IHaveAttachmentsVM resolves IAttachmentService and passes
 * the work to the matching service overload. Adding a picked file runs OpenFile, the
 * AttachmentPick checks, SetThumbnail, then SaveNewAttachment, which adds the attachment to the
 * document, saves it and its thumbnail, and refreshes the view. Popout windows are tracked in the
 * static attachmentWindows dictionary, which every caller shares.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cards.Documents;
using Cards.Services;
using DevExpress.Pdf;
using DevExpress.Spreadsheet;
using DorriRio.Attachments;
using DorriRio.Tasks;
using Calteto.Repository;
using Calteto.Services;


namespace DorriRio;

public static class AttachmentExtensions
{
        public static void SetThumbnail(this Attachment a, ILocator loc)
        {
            loc.Resolve<IAttachmentService>().SetThumbnail(a);
        }

        /// <summary>
        /// Builds a thumbnail only when one is missing. A null attachment, or a Thumbnail that
        /// already has bytes, returns at once; otherwise ReSetThumbnail does the work.
        /// </summary>
        public static void SetThumbnail(this IAttachmentService service, Attachment a)
        {
            if (a == null)
                return;
            if (a.Thumbnail.HasData())
                return;
            service.ReSetThumbnail(a);
        }

        public static void ReSetThumbnail(this Attachment a, ILocator loc)
        {
            loc.Resolve<IAttachmentService>().ReSetThumbnail(a);
        }

        /// <summary>
        /// Regenerates the thumbnail even if one exists. Images are decoded and scaled to fit
        /// 250x250, and PDFs get their first page rendered. Any other type, or empty Data, leaves
        /// Thumbnail unchanged.
        /// </summary>
        public static void ReSetThumbnail(this IAttachmentService aservice,Attachment a)
        {
            if (a == null)
                return;
            if (a.Data.IsEmpty())
                return;

            if (a.AttachmentType == AttachmentType.Image
                || a.AttachmentType == AttachmentType.SierraImage)
            {
                // Convert returns null when there are no bytes, and then no thumbnail is made.
                var img = GetByteAttachment(a).Convert();
                if (img == null)
                    return;
                // The ratio fits the image inside 250x250. For a 1000x500 image, min(250/500,
                // 250/1000) = 0.25, giving 250x125.
                var r = img.GetThumbnailScale();

                var width = (int)(img.Width * r);
                var height = (int)(img.Height * r);
                // Draws a GDI+ copy of the decoded image at the new size. The (int) casts truncate
                // any fractional pixel.
                var thn = new Bitmap(img.ToBitmap(), width, height);
                a.Thumbnail = thn.ToByteArray();
                // The returned Task is not awaited, so this method returns before the thumbnail
                // save finishes.
                a.SaveThumbnail(aservice);
                return;
            }

            if (a.AttachmentType == AttachmentType.Pdf)
            {
                var da = GetByteAttachment(a);
                // Any failure while loading or rendering the PDF is swallowed, and the thumbnail
                // stays as it was.
                try
                {
                    using var processor = new PdfDocumentProcessor();
                    using var ms = new MemoryStream(da.data);
                    processor.LoadDocument(ms);
                    // Renders page 1 with its longest edge at 300 pixels.
                    using var bitmap = processor.CreateBitmap(1, 300);
                    if (bitmap != null)
                    {
                        // Fits the rendered page into 250x250 like the image branch. A 232x300
                        // portrait page scales by 250/300 to about 193x250.
                        var scaleHeight = 250.0 / bitmap.Height;
                        var scalewidth = 250.0 / bitmap.Width;
                        var scale = Math.Min(scaleHeight, scalewidth);

                        var width = (int)(bitmap.Width * scale);
                        var height = (int)(bitmap.Height * scale);
                        var resizedBitmap = new Bitmap(bitmap, width, height);
                        a.Thumbnail = resizedBitmap.ToByteArray();
                        a.SaveThumbnail(aservice);
                        }
                }
                catch
                {
                }

            }
        }

        public static async Task SaveThumbnail(this Attachment a, IAttachmentService aservice)
        {
            await aservice.SaveThumbnail(a);
        }

        /// <summary>
        /// Wraps the attachment's bytes and type in a ByteAttachment so that Convert can switch on
        /// the type.
        /// </summary>
        public static ByteAttachment GetByteAttachment(this Attachment a)
        {
            return new ByteAttachment(a.Data, a.AttachmentType);
        }

        public static void AddNewAttachment(this IHaveAttachmentsVM vm)
        {
            vm.Locator.Resolve<IAttachmentService>().AddNewAttachment(vm);
        }

        /// <summary>
        /// File-pick flow. A cancelled or failed dialog returns null and stops here. An extension
        /// that FileKind does not recognise shows a notice. Extracted bytes that fail HasPayload
        /// are dropped silently. Accepted files use the file name as the description.
        /// </summary>
        public static void AddNewAttachment(this IAttachmentService service, IHaveAttachmentsVM vm)
        {
            var picked = OpenFile(service.ErrorService());
            if (picked == null)
                return;

            if (AttachmentPick.FileKind(picked.Name) is null)
            {
                AttachmentNotice.Show(vm.Locator, AttachmentPick.UnsupportedFileMessage(picked.Name));
                return;
            }

            var ca = picked.ExtractFile();
            if (!AttachmentPick.HasPayload(ca.Item1, ca.Item2))
                return;

            service.AddNewAttachment(vm, ca, picked.Name);
        }

    /// <summary>
    /// Acts only when the selection is an AttachmentVM with an Item. If the item yields an image,
    /// it goes to the clipboard in Bitmap format and the method returns; otherwise AsPdf is called.
    /// </summary>
    public static void CopyAttachmentToClipboard( this IHaveAttachmentsVM vm)
    {
        if (vm.SelectedAttachment is AttachmentVM a && a.Item != null)
        {
            var c = a.Locator.Resolve<ISystemClipboardService>();
            var img = a.AsImage();
            if (img != null)
            {
                c.SetData(DataFormats.Bitmap, img);
                return;
            }
            
            a.AsPdf();
            
        }
    }
    
    /// <summary>
    /// A null Attachments list returns without refreshing. IndexOf removes only the first matching
    /// entry. The view is refreshed even when nothing matched.
    /// </summary>
    public static void RemoveAttachment( this IHaveAttachmentsVM vm, Attachment a)
    {
        var doc = vm.GetAttachmentDoc();
        if (doc.Attachments == null) return;
        var ndx = doc.Attachments.IndexOf(a);
        if (ndx >= 0) doc.Attachments.RemoveAt(ndx);
        vm.AttachmentsRefreshView();
    }

    /// <summary>
    /// An IAttachmentVM with no Item is ignored.
    /// </summary>
    public static void RemoveAttachmentVM( this IHaveAttachmentsVM vm, IAttachmentVM a)
    {
        var ai = a.Item;
        if (ai != null)
            vm.RemoveAttachment(ai);
    }

    public static void AddNewAttachment(
        this IHaveAttachmentsVM vm,
        (AttachmentType? type, byte[]? file) ca,string? description=null)
    {
        vm.Locator.Resolve<IAttachmentService>().AddNewAttachment(vm, ca,description);
    }
    
    /// <summary>
    /// The null-forgiving operators below rely on HasPayload having accepted both the type and the
    /// bytes.
    /// </summary>
    public static void AddNewAttachment(
        this IAttachmentService service,
        IHaveAttachmentsVM vm,
        (AttachmentType? type, byte[]? file) ca,
        string? description = null)
    {
        if (AttachmentPick.HasPayload(ca.type, ca.file))
        {
            var a = new Attachment { AttachmentType = ca.type!.Value, Description = description ?? string.Empty, Data = ca.file! };
            // The thumbnail is built before saving, so the SaveThumbnail call inside
            // SaveNewAttachment has bytes to store.
            service.SetThumbnail(a);
            // The save is not awaited. The continuation runs only if the task faults, and it
            // forwards the innermost exception to the error service when one exists.
            service.SaveNewAttachment(vm, a).ContinueWith(
                t => service.ErrorService()?.SendAsync(t.Exception!.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public static async Task SaveNewAttachment(this IHaveAttachmentsVM vm, Attachment a, ILocator loc)
    {
        await loc.Resolve<IAttachmentService>().SaveNewAttachment(vm, a);
    }
    /// <summary>
    /// Order matters: the attachment is added to the document, saved, and its thumbnail saved, and
    /// the view is refreshed only after both saves complete. If a save throws, the attachment stays
    /// in the document and the view is not refreshed.
    /// </summary>
    public static async Task SaveNewAttachment(
        this IAttachmentService service,
        IHaveAttachmentsVM vm,
        Attachment a)
    {
        vm.GetAttachmentDoc().AddAttachment(a);
        await service.SaveAttachment(a);
        await service.SaveThumbnail(a);
        vm.AttachmentsRefreshView();
    }
        
    /// <summary>
    /// Flags every existing attachment as superceded before adding the new one, so GetLatest, which
    /// skips superceded entries, no longer picks any of them. A null or empty list skips the
    /// flagging.
    /// </summary>
    public static async Task SuperceedAttachemnts(this IAttachmentService service,IHaveAttachments doc, Attachment a)
    {
        var attList = doc.Attachments;
        if (attList?.Any() == true)
        {
            foreach (var noExt in doc.Attachments!)
                noExt.Superceded = true;
        }

        await service.SaveNewAttachment(doc, a);
    }
    
    /// <summary>
    /// Same steps as the view-model overload, but the refresh is a PropertyChanged on Attachments,
    /// raised only when the document is an IDocument.
    /// </summary>
    public static async Task SaveNewAttachment(
        this IAttachmentService service,
        IHaveAttachments doc,
        Attachment a)
    {
        doc.AddAttachment(a);
        await service.SaveAttachment(a);
        await service.SaveThumbnail(a);
        if (doc is IDocument idoc)
            idoc.RaisePropertyChanged(nameof(IHaveAttachments.Attachments));
    }


    /// <summary>
    /// Returns null when Attachments is null, empty or fully superceded; otherwise it returns the
    /// newest by createdOn. On ties, the stable ordering keeps the earlier list entry.
    /// </summary>
    public static Attachment? GetLatest( this IHaveAttachments doc)
    {
        return doc.Attachments
            ?.Where(a => !a.Superceded)
            .OrderByDescending(a => a.createdOn)
            .FirstOrDefault();
    }
    
        /// <summary>
        /// ShowDialog returns a nullable bool, so anything but true means no file. Exceptions that
        /// IsUserCancel recognises return null quietly; any other is sent to the error service
        /// without waiting, and null is returned.
        /// </summary>
        private static FileInfo? OpenFile(IErrorService? errors)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "PDFs and pictures (*.pdf;*.png;*.jpg;*.jpeg)|*.pdf;*.png;*.jpg;*.jpeg"
,
                FilterIndex = 1
            };

            try
            {
                if (dlg.ShowDialog() != true)
                    return null;
                return AttachmentPick.ChosenFile(true, dlg.FileName);
            }
            catch (Exception ex) when (AttachmentPick.IsUserCancel(ex))
            {
                return null;
            }
            catch (Exception ex)
            {
                errors?.SendAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Keeps one popout per attachment Id. An open window for that Id is activated instead of
        /// opening a second one. A closed window's entry is removed and a new window is created.
        /// Nothing happens when the view model, its Item or the Id is null.
        /// </summary>
        public static async Task ShowInNewWindow(this AttachmentVM avm)
        {
            var id = avm?.Item?.Id;
            if (id != null)
            {
                if (attachmentWindows.ContainsKey(id))
                {
                    var existingWindow = attachmentWindows[id];
                    if (!existingWindow.IsClosed)
                    {
                        existingWindow.Activate();
                        return;
                    }
                    else
                    {
                        attachmentWindows.Remove(id);
                    }
                }
                // The attachment is loaded before the window is built, so the view binds to loaded
                // data.
                await avm.LoadAttachment();
                var childWindow = new CardsChildWindow
                {
                    Content = new PopoutAttachmentView(),
                    Title = avm?.doc.Description ?? "Attachment",
                    DataContext = avm
                };
                childWindow.Show();
                // The entry stays until the same Id is requested again after its window has
                // closed.
                attachmentWindows.Add(id, childWindow);
            }
        }
        /// <summary>
        /// True only for a non-null array with at least one byte; IsEmpty below is its exact
        /// complement. Both accept a null receiver because they are extension methods.
        /// </summary>
        public static bool HasData(this byte[] data)
        {
           return data is { Length: > 0 };
        }
        public static bool IsEmpty(this byte[] data)
        {
            return data is null or { Length: <= 0 };
        }
    /// <summary>
    /// Returns null for null or empty input. OnLoad decodes every pixel during EndInit, which lets
    /// the stream be disposed straight afterwards.
    /// </summary>
    public static BitmapImage? LoadImage(this byte[] data)
    {
        if (data is not { Length: > 0 })
            return null;

        // load synchronously and CLOSE the stream before returning
        var image = new BitmapImage();
        using (var ms = new MemoryStream(data))
        {
            ms.Position = 0;

            image.BeginInit();
            // Keeps the source's pixel format instead of letting WPF convert it on load.
            image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            image.CacheOption = BitmapCacheOption.OnLoad;  // required to unlock the stream
                image.UriSource = null;
            image.StreamSource = ms;
            image.EndInit();
        } // <-- ms is disposed here

        // Freezing makes the image read-only and usable from threads other than the one that
        // created it.
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Encodes the WPF image as BMP, decodes it with GDI+, then copies that into a new Bitmap. A
    /// GDI+ Bitmap built from a stream needs the stream to stay open, so the copy lets the stream
    /// and the decoded Bitmap be disposed.
    /// </summary>
    public static Bitmap ToBitmap(this BitmapSource bitmapImage)
    {
        using (var outStream = new MemoryStream())
        {
            var enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            using var decoded = new Bitmap(outStream);
            return new Bitmap(decoded);
        }
    }

    public static byte[] ToByteArray(this Bitmap image)
    {
        using (var ms = new MemoryStream())
        {
            image.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// PNG round trip from GDI+ to WPF. OnLoad is what allows the MemoryStream to be disposed when
    /// the using block ends.
    /// </summary>
    public static BitmapImage? ToBitmapImage(this Bitmap image)
    {
        using (var memory = new MemoryStream())
        {
            image.Save(memory, ImageFormat.Png);
            memory.Position = 0;

            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memory;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            bitmapImage.Freeze(); // optional: makes it cross-thread safe

            return bitmapImage;
        }
    }

    /// <summary>
    /// Returns the factor that fits the image inside width x height. Small images scale up: 100x50
    /// gives min(250/50, 250/100) = 2.5, that is 250x125.
    /// </summary>
    public static double GetThumbnailScale(this ImageSource img, int width = 250, int height = 250)
    {
        var scaleHeight = height / img.Height;
        var scalewidth = width / img.Width;
        return Math.Min(scaleHeight, scalewidth);
    }
    /// <summary>
    /// Draws the image into a width x height canvas at 96 DPI, inset by margin on every side. With
    /// 250, 250 and 10, the image fills the 230x230 rectangle at (10,10). Twice the margin must not
    /// exceed width or height, because Rect rejects negative sizes.
    /// </summary>
    private static BitmapFrame CreateResizedImage( this ImageSource img, int width, int height, int margin)
    {
        var rect = new Rect(margin,margin, width-margin*2, height-margin*2);
        var group = new DrawingGroup();
        System.Windows.Media.RenderOptions.SetBitmapScalingMode(
            group, BitmapScalingMode.HighQuality
        );
         
        group.Children.Add(new ImageDrawing(img, rect));

        // Use DrawingVisual and RenderTargetBitmap for resizing
        var drawingVisual = new DrawingVisual();

        using (var drawingContext = drawingVisual.RenderOpen())
            drawingContext.DrawDrawing(group);

        var resizedImage = new RenderTargetBitmap(
            width, height,         // Resized dimensions
            96, 96,                // Default DPI values
            PixelFormats.Default); // Default pixel format

        resizedImage.Render(drawingVisual);

        // Convert RenderTargetBitmap to BitmapFrame
        return BitmapFrame.Create(resizedImage);
    }

    /// <summary>
    /// Popout windows keyed by attachment Id. Because the dictionary is static, every view shares
    /// it.
    /// </summary>
    private static Dictionary<string, CardsChildWindow> attachmentWindows = new();
    
    /// <summary>
    /// A null wrapper, empty data or a type other than Image, SierraImage or Pdf yields null.
    /// </summary>
    public static BitmapImage? Convert( this ByteAttachment a)
    {
        if(a != null)
            switch (a.type)
            {
                case AttachmentType.Image:
                case AttachmentType.SierraImage:
                    byte[]? data = a.data;
                    if ( data.HasData())
                        return AttachmentExtensions.LoadImage(data);
                    break;
                case AttachmentType.Pdf:
                    byte[]? data2 = a.data;
                    if (data2.HasData())
                        return LoadPDF(data2);
                    break;
                default:
                    break;
            }
        return null;    
    }

    private static BitmapImage? LoadPDF(byte[] imageData)
    {
        return null;
    }
}
