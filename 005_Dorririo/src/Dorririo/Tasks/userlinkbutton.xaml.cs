/*
 * Code-behind for a button control that exposes glue data and placement settings as dependency
 * properties for XAML binding. DescriptionTypeName is the exception. It is a plain property whose
 * setter pushes the name into this control's DescriptionConverter resource and into the nested
 * linkPanel, so both resolve the same description type.
 */
using Cards.Documents;
using DorriRio.Jobs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DorriRio.Tasks
{
    public partial class UserLinkButton : UserControl
    {
        public UserLinkButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null, so no text is shown until a binding or a caller supplies one.
        /// </summary>
        public static readonly DependencyProperty GlueTextProperty =
            DependencyProperty.Register("GlueText", typeof(string), typeof(UserLinkButton), new PropertyMetadata(null));

        public string GlueText
        {
            get { return (string)GetValue(GlueTextProperty); }
            set { SetValue(GlueTextProperty, value); }
        }

        private string descriptionTypeName = string.Empty;
        /// <summary>
        /// Because this is a plain CLR property and not a dependency property, XAML can assign it a
        /// literal value but cannot bind it.
        /// </summary>
        public string DescriptionTypeName
        {
            get { return descriptionTypeName; }
            set
            {
                descriptionTypeName = value;
                SetConverterTypeName(descriptionTypeName);
            }
        }

        private void SetConverterTypeName(string name)
        {
            // The converter instance lives in this control's resources, so changing its name
            // affects every binding here that uses it, from each binding's next conversion. If the
            // key holds anything other than a GlueDescriptionConverter, this step is skipped.
            GlueDescriptionConverter gc = this.Resources["DescriptionConverter"] as GlueDescriptionConverter;
            if (gc != null)
            {
                gc.DescriptionTypeName = name;
            }
            // linkPanel gets the name even when the converter lookup yields nothing.
            linkPanel.DescriptionTypeName = name;
        }

        public static readonly DependencyProperty ParentDataContextProperty =
            DependencyProperty.Register("ParentDataContext", typeof(object), typeof(UserLinkButton), new PropertyMetadata(null));

        public object ParentDataContext
        {
            get { return GetValue(ParentDataContextProperty); }
            set { SetValue(ParentDataContextProperty, value); }
        }

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(UserLinkButton), new PropertyMetadata(null));

        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(UserLinkButton), new PropertyMetadata(PlacementMode.Bottom));

        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        public static readonly DependencyProperty GlueProperty =
            DependencyProperty.Register("Glue", typeof(IEnumerable<Glue>), typeof(UserLinkButton), new PropertyMetadata(null));

        public IEnumerable<Glue> Glue
        {
            get { return (IEnumerable<Glue>)GetValue(GlueProperty); }
            set { SetValue(GlueProperty, value); }
        }
    }
}
