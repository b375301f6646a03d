/*
 * A toggle button that adds only a Color brush property, defaulting to LightGray, and keys its
 * default style to its own type.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DorriRio.Controls
{
    public class FlagButton : ToggleButton
    {

        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(Brush), typeof(FlagButton), new PropertyMetadata(Brushes.LightGray));

        static FlagButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlagButton), new FrameworkPropertyMetadata(typeof(FlagButton)));
        }

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

    }
}
