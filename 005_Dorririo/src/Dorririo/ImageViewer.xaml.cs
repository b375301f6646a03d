/*
 * Shows an image held as bytes. Each change to ImageData, from a binding or directly, decodes the
 * bytes with LoadImage and puts the result into the image control, so null or empty data clears
 * the picture.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// Interaction logic for ImageViewer.xaml
/// </summary>
public partial class ImageViewer : UserControl
{
    public static readonly DependencyProperty ImageDataProperty =
        DependencyProperty.Register(nameof(ImageData), typeof(byte[]), typeof(ImageViewer),
            new PropertyMetadata(null, ImageDataChanged));

    public ImageViewer()
    {
        InitializeComponent();
    }

    public byte[] ImageData
    {
        get => (byte[])GetValue(ImageDataProperty);
        set => SetValue(ImageDataProperty, value);
    }

    /// <summary>
    /// Dependency-property callbacks are static, so the instance is recovered from d before
    /// loading.
    /// </summary>
    private static void ImageDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ImageViewer viewer)
            viewer.LoadImageFromData();
    }

    private void LoadImageFromData()
    {
        var image = ImageData.LoadImage();
        imageEditor.Source = image;
    }
}
