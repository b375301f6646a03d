/*
 * User control exposing three bindable string properties, Header, PreRTF and PostRTF, each
 * registered as a dependency property with a null default so XAML can bind them. The CLR wrappers
 * only call GetValue and SetValue, so bindings that set the dependency property directly bypass
 * them, and any extra logic belongs in property metadata.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Bids
{
    public partial class PrePostScopeView : UserControl
    {
        public PrePostScopeView()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(
                nameof(Header),
                typeof(string),
                typeof(PrePostScopeView),
                new PropertyMetadata(null));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

		public static readonly DependencyProperty PreRTFProperty =
			DependencyProperty.Register(
				nameof(PreRTF),
				typeof(string),
				typeof(PrePostScopeView),
				new PropertyMetadata(null));

		public string PreRTF
		{
			get => (string)GetValue(PreRTFProperty);
			set => SetValue(PreRTFProperty, value);
		}

		public static readonly DependencyProperty PostRTFProperty =
			DependencyProperty.Register(
				nameof(PostRTF),
				typeof(string),
				typeof(PrePostScopeView),
				new PropertyMetadata(null));

		public string PostRTF
		{
			get => (string)GetValue(PostRTFProperty);
			set => SetValue(PostRTFProperty, value);
		}
	}
}
