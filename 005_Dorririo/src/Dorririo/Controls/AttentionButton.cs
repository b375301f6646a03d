/*
 * A toggle button whose templated Path is filled with Color when checked and with InactiveColor
 * otherwise. The template is expected to supply a Path named PathContent. OnApplyTemplate finds it
 * and paints the current state, and the checked and unchecked overrides repaint it on each change.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DorriRio.Controls
{
    public class AttentionButton : ToggleButton
    {

        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(Brush), typeof(AttentionButton), new PropertyMetadata(Brushes.Red));
        public static readonly DependencyProperty InactiveColorProperty =
        DependencyProperty.Register("InactiveColor", typeof(Brush), typeof(AttentionButton), new PropertyMetadata(Brushes.LightGray));
        private Path pathContent;

        /// <summary>
        /// Makes the control look up its default style keyed by its own type.
        /// </summary>
        static AttentionButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttentionButton), new FrameworkPropertyMetadata(typeof(AttentionButton)));
        }

       
       

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no Path by this name, pathContent stays null and UpdateChecked
            // does nothing.
            pathContent = GetTemplateChild("PathContent") as Path;
            UpdateChecked(IsChecked);
        }

        /// <summary>
        /// Only true counts as checked, so false and null both use InactiveColor.
        /// </summary>
        private void UpdateChecked(bool? isChecked)
        {
            if (pathContent != null)
            {
                if (isChecked == true)
                {
                    pathContent.Fill = Color;
                }
                else
                {
                    pathContent.Fill = InactiveColor;
                }
            }
        }

        protected override void OnChecked(RoutedEventArgs e) 
        { 
            base.OnChecked(e);
            UpdateChecked(IsChecked);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateChecked(IsChecked);
        }

        /// <summary>
        /// Read only when the fill is set, so a new Color takes effect at the next state change or
        /// template application.
        /// </summary>
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public Brush InactiveColor
        {
            get { return (Brush)GetValue(InactiveColorProperty); }
            set { SetValue(InactiveColorProperty, value); }
        }
    }
}
