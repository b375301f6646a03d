// Stand-in for WpfAnimatedGif.ImageBehavior: the AnimatedSource attached property, which here shows the
// image's first frame as a plain WPF Image source.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif;

public static class ImageBehavior
{
    public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
        "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior),
        new PropertyMetadata(null, (d, e) => { if (d is Image image) image.Source = e.NewValue as ImageSource; }));

    public static ImageSource GetAnimatedSource(Image image) => (ImageSource)image.GetValue(AnimatedSourceProperty);

    public static void SetAnimatedSource(Image image, ImageSource value) => image.SetValue(AnimatedSourceProperty, value);
}
