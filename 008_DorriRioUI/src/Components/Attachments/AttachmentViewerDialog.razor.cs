/*
 * Code-behind for a dialog that shows an attachment's bytes, plus the zoom and pan state used when
 * the attachment is an image. Pointer, wheel and keyboard handlers all change the same Zoom, PanX
 * and PanY values. Zoom changes go through SetZoom, which keeps zoom in range and clears panning
 * at 100% or below. The image is turned into a data URI and cached by array reference. ShowAsync
 * packs the title, type and bytes into dialog parameters and opens the dialog with the shared
 * Options layout.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Components.Attachments;

// Shell + embedded viewers: PDF → DxPdfViewer, images → MudBlazor with
// zoom/pan, everything else announced as unsupported.
public partial class AttachmentViewerDialog
{
    /// <summary>
    /// Each step multiplies or divides by Step. Starting from 1.0, ten ZoomIn calls reach the 8.0
    /// cap, because the tenth step gives about 9.31 and is clamped.
    /// </summary>
    internal const double MinZoom = 0.25;
    internal const double MaxZoom = 8.0;
    internal const double Step = 1.25;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

    [Parameter] public string Title { get; set; }
    [Parameter] public AttachmentType Type { get; set; }
    [Parameter] public byte[] Data { get; set; }

    internal double Zoom { get; private set; } = 1.0;
    internal double PanX { get; private set; }
    internal double PanY { get; private set; }

    private bool dragging;
    private double lastX;
    private double lastY;

    private bool IsImage => Type is AttachmentType.JPG or AttachmentType.PNG;

    private string ZoomPercent => $"{Math.Round(Zoom * 100)}%";

    // Cached per Data instance.
    private byte[] imageSourceFor;
    private string imageSource;
    private string ImageSource
    {
        get
        {
            // The cache key is only the array reference. A different array assigned to Data is
            // re-encoded, but the same array is not encoded again.
            if (!ReferenceEquals(imageSourceFor, Data))
            {
                imageSourceFor = Data;
                // Any type other than PNG is labelled image/jpeg.
                var mediaType = Type == AttachmentType.PNG ? "image/png" : "image/jpeg";
                imageSource = "data:" + mediaType + ";base64," + Convert.ToBase64String(Data);
            }
            return imageSource;
        }
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in every locale, so 12.345 becomes
    /// "12.35px".
    /// </summary>
    private static string Px(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "px";

    private void SetZoom(double z)
    {
        Zoom = Math.Clamp(z, MinZoom, MaxZoom);
        // At 100% or below, the pan offsets are cleared, so an offset is only kept while the image
        // is magnified.
        if (Zoom <= 1)
        {
            PanX = 0;
            PanY = 0;
        }
    }

    internal void ZoomIn() => SetZoom(Zoom * Step);
    internal void ZoomOut() => SetZoom(Zoom / Step);
    internal void Reset()
    {
        Zoom = 1.0;
        PanX = 0;
        PanY = 0;
    }

    private void ToggleZoom()
    {
        // This is an exact comparison. At exactly 1.0 it jumps to 2x, and any other zoom (such as
        // 1.25) goes back to 1.0.
        if (Zoom == 1.0) SetZoom(2.0); else Reset();
    }

    private void PointerDown(PointerEventArgs e)
    {
        dragging = true;
        lastX = e.ClientX;
        lastY = e.ClientY;
    }

    private void PointerMove(PointerEventArgs e)
    {
        if (!dragging)
            return;
        // Pan grows by the pointer's movement since the last event. If lastX is 100 and ClientX is
        // 130, PanX grows by 30.
        PanX += e.ClientX - lastX;
        PanY += e.ClientY - lastY;
        lastX = e.ClientX;
        lastY = e.ClientY;
    }

    private void PointerUp(PointerEventArgs e)
    {
        dragging = false;
    }

    private void Wheel(WheelEventArgs e)
    {
        // A negative DeltaY zooms in, a positive one zooms out, and zero does nothing.
        if (e.DeltaY < 0)
            ZoomIn();
        else if (e.DeltaY > 0)
            ZoomOut();
    }

    private void KeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "+":
            case "=": ZoomIn(); break;
            case "-":
            case "_": ZoomOut(); break;
            case "0": Reset(); break;
            // Arrow keys move the pan by 40 pixels. Keys not listed here are ignored.
            case "ArrowLeft": PanX += 40; break;
            case "ArrowRight": PanX -= 40; break;
            case "ArrowUp": PanY += 40; break;
            case "ArrowDown": PanY -= 40; break;
        }
    }

    /// <summary>Standard viewer-dialog layout: full width, Escape closes.</summary>
    public static DialogOptions Options()
    {
        return new DialogOptions
        {
            CloseOnEscapeKey = true,
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true
        };
    }

    /// <summary>Opens the viewer with prepared data; the caller resolves data and type first.</summary>
    public static Task<IDialogReference> ShowAsync(IDialogService dialogs, string title, AttachmentType type, byte[] data)
    {
        var parameters = new DialogParameters<AttachmentViewerDialog>
        {
            { x => x.Title, title },
            { x => x.Type, type },
            { x => x.Data, data }
        };
        // A blank or whitespace title falls back to "Attachment" for the dialog caption, while the
        // Title parameter keeps the raw value.
        return dialogs.ShowAsync<AttachmentViewerDialog>(string.IsNullOrWhiteSpace(title) ? "Attachment" : title, parameters, Options());
    }
}
