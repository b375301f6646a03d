/*
 * A text box with placeholder text laid over it: the watermark hides when the inner box gets focus
 * and shows again whenever text changes or focus leaves while the box is empty or whitespace. The
 * Text dependency property and the inner box's text are kept in step both ways, since typing
 * copies the box text into Text and setting Text writes it back into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Markup;
using System.Windows.Baml2006;
using System.Xaml;
using System.ComponentModel.Design;
using System.Windows.Threading;

namespace Calteto.UI.Tools

{
    public partial class WatermarkTextBox : UserControl
    {
        public WatermarkTextBox()
        {
            InitializeComponent();
            this.txt.GotFocus += new RoutedEventHandler(txt_GotFocus);
            this.txt.LostFocus += new RoutedEventHandler(txt_LostFocus);
            this.txt.TextChanged += new TextChangedEventHandler(txt_TextChanged);
        }

        void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateWatermarkVisibility();
        }

        void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            HideWatermark();
            this.txt.SelectAll();      // select all when focus
        }

        void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateWatermarkVisibility();
            // Setting Text here calls ChangeText, which writes the same string back to the box;
            // that raises no further change, so the loop stops after one round.
            Text = this.txt.Text;
        }
        void UpdateWatermarkVisibility()
        {
            // Whitespace counts as empty, so a box holding "   " still shows the watermark.
            if (String.IsNullOrWhiteSpace(this.txt.Text))
                ShowWatermark();
            else
                HideWatermark();
        }

        void ShowWatermark()
        {
            this.watermark.Visibility = Visibility.Visible;
        }

        void HideWatermark()
        {
            this.watermark.Visibility = Visibility.Collapsed;
        }
        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(ChangeText));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        static private void ChangeText(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // A null Text is written to the box as an empty string, which raises TextChanged and
            // shows the watermark.
            if (e.NewValue != null)
                ((WatermarkTextBox)source).UpdateText(e.NewValue.ToString());
            else
                ((WatermarkTextBox)source).UpdateText("");
        }

        private void UpdateText(string NewText)
        {
            this.txt.Text = NewText;
        }

        public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(ChangeWatermark));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
        static private void ChangeWatermark(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((WatermarkTextBox)source).UpdateWatermark(e.NewValue != null ? e.NewValue.ToString() : "");
        }

        private void UpdateWatermark(string NewText)
        {
            this.watermark.Text = NewText;
        }

        /// <summary>
        /// Focusing the box runs txt_GotFocus, which hides the watermark and selects any existing
        /// text.
        /// </summary>
        private void watermark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.txt.Focus();
        }
    }
}
