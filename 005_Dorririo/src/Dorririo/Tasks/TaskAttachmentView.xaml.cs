/*
 * Code-behind for one attachment tile, which can delete the attachment, reload its thumbnail or
 * open it in a new window. Each action resolves the attachment from DataContext, either an
 * AttachmentVM or a raw Attachment wrapped with the ILocator found in a parent's data context. A
 * delete is staged on the nearest ancestor that implements IAttachmentUndoHost; if there is none,
 * it removes the attachment from the IHaveAttachmentsVM host directly. Two converters follow: one
 * subtracts a numeric parameter, the other turns attachment bytes into a frozen bitmap.
 */
using Cards.Documents;
using Cards.Micro;
using DorriRio.Attachments;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Calteto.Repository;

namespace DorriRio.Tasks;

public partial class TaskAttachmentView : UserControl {
    Size small = new Size(250, 250);

    public TaskAttachmentView() {
        InitializeComponent();
    }

    void DeleteClick(object sender, RoutedEventArgs e) {
        var att = GetAttachmentVM();
        // The host is looked up only when an attachment was resolved, and both are needed to go
        // on.
        var host = att == null ? null : this.GetParentDataContext<IHaveAttachmentsVM>();

        if (att == null || host == null) return;

        // An undo host lets the delete be staged rather than applied at once.
        var undo = FindUndoHost();
        if (undo != null)
            undo.StageDelete(host, att);
        else
            host.RemoveAttachment(att);
    }

    IAttachmentUndoHost? FindUndoHost() {
        // The walk checks this control first. It then climbs the visual tree and falls back to the
        // logical parent when there is no visual parent.
        for (DependencyObject? node = this; node != null; node = VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node))
            if (node is IAttachmentUndoHost host)
                return host;

        return null;
    }

    void ThisMouseDown(object sender, MouseButtonEventArgs e) {
    }

    /// <summary>
    /// Resolved again on each access, so it follows the current position in the tree.
    /// </summary>
    ILocator? Locator => this.GetParentDataContext<ILocator>();

    void ReloadAttachment(object sender, RoutedEventArgs e) {
        var att = GetAttachmentVM();
        // The thumbnail reset needs a locator, so nothing happens without one.
        if (att != null && Locator != null)
            att.Item.ReSetThumbnail(Locator);
    }

    void NewWindow_Click(object sender, RoutedEventArgs e) {
        var att = GetAttachmentVM();
        if (att != null)
            att.ShowInNewWindow();
    }

    AttachmentVM? GetAttachmentVM() {
        if (DataContext is AttachmentVM avm)
            return avm;
        // A raw Attachment gets a fresh AttachmentVM on every call, so separate actions work on
        // separate wrappers.
        if (DataContext is Attachment att && Locator != null)
            return new AttachmentVM(att, Locator);
        return null;
    }
}

public class SubtractConverter : IValueConverter {
    /// <summary>
    /// Example: a value of 300.0 with parameter "20" gives 280.0. A non-double value or an
    /// unparseable parameter returns the value unchanged. The string is parsed with the current
    /// thread culture, not the culture argument.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) {
        if (value is double doubleValue) {
            if (parameter is double doubleParameter) return doubleValue - doubleParameter;
            if (parameter is string stringParameter && double.TryParse(stringParameter, out double parsedParameter))
                return doubleValue - parsedParameter;
        }

        return value;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) {
        throw new NotImplementedException();
    }
}

public class ByteToImageStream : IValueConverter {
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) {
        // Image and Photo types decode as bitmaps and Other goes to LoadPDF. Empty data falls
        // through to null, since a ByteAttachment is not a byte array.
        if (value is ByteAttachment ba) {
            if (ba.type == AttachmentType.Image || ba.type == AttachmentType.Photo) {
                var data = ba.data;
                if (data != null && data.Length > 0)
                    return LoadImage(data);
            }
            if (ba.type == AttachmentType.Other) {
                var pdf = ba.data;
                if (pdf != null && pdf.Length > 0)
                    return LoadPDF(pdf);
            }
        }

        // A plain byte array is always treated as image data.
        if (value is byte[] bytes)
            return LoadImage(bytes);

        return null;
    }

    static System.Windows.Media.Imaging.BitmapImage? LoadImage(byte[] imageData) {
        if (imageData == null || imageData.Length == 0)
            return null;

        var image = new System.Windows.Media.Imaging.BitmapImage();
        using (var mem = new System.IO.MemoryStream(imageData)) {
            mem.Position = 0;
            image.BeginInit();
            image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
            // OnLoad reads all pixels during EndInit, which lets the stream be disposed right
            // after.
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.UriSource = null;
            image.StreamSource = mem;
            image.EndInit();
        }
        // Freezing makes the bitmap immutable, so it can be used from other threads.
        image.Freeze();
        return image;
    }

    static System.Windows.Media.Imaging.BitmapImage? LoadPDF(byte[] imageData) {
        return null;
    }


    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) {
        throw new NotImplementedException();
    }
}
