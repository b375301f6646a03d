/*
 * A control whose nested XAML content becomes PopupContent, with IsOpen as a bindable open flag
 * that starts false. As an IHideShow it can be hidden and shown by its owner, but it hides only
 * while AutoHide is on.
 */
namespace DorriRio.Attachments
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Calteto.UI.Tools;

    [ContentProperty(nameof(PopupContent))]
    public partial class MoreInfoButton : UserControl, IHideShow
    {
        public MoreInfoButton()
        {
            InitializeComponent();
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(MoreInfoButton), new PropertyMetadata(false));

        public DependencyObject PopupContent
        {
            get { return (DependencyObject)GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register(nameof(PopupContent), typeof(DependencyObject), typeof(MoreInfoButton), new PropertyMetadata(null));

        public bool AutoHide { get; set; } = true;

        public void Hide()
        {
            // With AutoHide off, Hide does nothing; Hidden keeps the control's layout space,
            // unlike Collapsed.
            if (AutoHide)
                Visibility = Visibility.Hidden;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        private void PopupOpened(object sender, System.EventArgs e)
        {
        }
    }
}
