/*
 * A content control that acts as its own toggle. Each mouse down flips IsChecked, and the
 * property-changed callback then sets Foreground to Color when the value is true or to
 * UnCheckedColor when it is false. Both brushes default to null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calteto.Repository;

namespace DorriRio.Controls
{
    public class FlagButton2 : ContentControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(FlagButton2), new PropertyMetadata(false, CheckChanged));


        public static readonly DependencyProperty UnCheckedColorProperty =
        DependencyProperty.Register("UnCheckedColor", typeof(Brush), typeof(FlagButton2), new PropertyMetadata(null));

        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(Brush), typeof(FlagButton2), new PropertyMetadata(null));

        static FlagButton2()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlagButton2), new FrameworkPropertyMetadata(typeof(FlagButton2)));
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Any mouse button toggles, since the button is not checked, and the flip always
            // changes the value, so CheckChanged runs.
            IsChecked = !IsChecked;
        }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private static void CheckChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FlagButton2 obj = d as FlagButton2;
            if (obj != null)
            {
                // Anything other than true takes the unchecked branch.
                if (e.NewValue is bool b && b)
                    obj.OnChecked();
                else
                    obj.OnUnchecked();
            }
        }
        protected void OnChecked()
        {
			try
			{
				// Foreground keeps the brush from the last toggle, so changing Color afterwards
				// does not repaint until IsChecked changes again.
				Foreground = Color;
            }
			catch (Exception e)
			{
				e.ToString();
			}
        }

		protected void OnUnchecked()
		{
			try
			{
				Foreground = UnCheckedColor;
			}
			catch (Exception e)
			{
				e.ToString();
			}
		}
		public Brush UnCheckedColor
        {
            get { return (Brush)GetValue(UnCheckedColorProperty); }
            set { SetValue(UnCheckedColorProperty, value); }
        }

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
