/*
 * Code-behind for a panel that lists user links and the glue already attached to a document. Each
 * button's DataContext is expected to be a UserLink or a Glue. The click handlers read that item,
 * walk up to the nearest IDocumentVM or CardsViewModelBase data context, and ask it to create,
 * delete or open glue. If any lookup or cast fails, the click does nothing.
 */
using Cards.Documents;
using Cards.Micro;
using Calteto.Repository;
using Calteto.Tools;
using DorriRio.Jobs;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Tasks
{
    public partial class UserLinkPanel : UserControl
    {
        public UserLinkPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Label passed to GlueTo for every link this panel creates. Defaults to ManagerGlue.
        /// </summary>
        public string GlueLabel { get; set; } = "ManagerGlue";

        private void glue_click(object sender, RoutedEventArgs e)
        {
            Button o = sender as Button;
            if (o != null)
            {
                UserLink user = o.DataContext as UserLink;
                if (user != null)
                {
                    // The ancestor is located as an IDocumentVM and must also implement
                    // IGlueableVM. A document model without glue support makes the click a no-op.
                    IGlueableVM thing = this.GetParentDataContext<IDocumentVM>() as IGlueableVM;
                    if (thing != null)
                    {
                        thing.GlueTo(user, thing.Locator, GlueLabel);
                    }
                }
            }
        }

        private string descriptionTypeName = string.Empty;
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
            // Unlike UserLinkButton, this updates only the converter resource, since there is no
            // nested panel to forward the name to.
            GlueDescriptionConverter gc = this.Resources["DescriptionConverter"] as GlueDescriptionConverter;
            if (gc != null)
            {
                gc.DescriptionTypeName = name;
            }
        }
        private void delete_click(object sender, RoutedEventArgs e)
        {
            Button o = sender as Button;
            if (o != null)
            {
                Glue g = o.DataContext as Glue;
                if (g != null)
                {
                    // handle glue break
                    IGlueableVM glueable = this.GetParentDataContext<IDocumentVM>() as IGlueableVM;
                    if (glueable != null)
                    {
                        glueable.DeleteGlue(g);
                    }
                }
            }
        }

        public static readonly DependencyProperty ParentDataContextProperty =
            DependencyProperty.Register("ParentDataContext", typeof(object), typeof(UserLinkPanel), new PropertyMetadata(null));

        public object ParentDataContext
        {
            get { return GetValue(ParentDataContextProperty); }
            set { SetValue(ParentDataContextProperty, value); }
        }

        public static readonly DependencyProperty GlueProperty =
            DependencyProperty.Register("Glue", typeof(IEnumerable<Glue>), typeof(UserLinkPanel), new PropertyMetadata(null));

        public IEnumerable<Glue> Glue
        {
            get { return (IEnumerable<Glue>)GetValue(GlueProperty); }
            set { SetValue(GlueProperty, value); }
        }
        private void edit_click(object sender, RoutedEventArgs e)
        {
            // The parent model is looked up before the sender is checked, and both it and the Glue
            // must be present before anything opens.
            CardsViewModelBase p = this.GetParentDataContext<CardsViewModelBase>();

            Button o = sender as Button;
            if (o != null)
            {
                Glue g = o.DataContext as Glue;
                if (g != null && p != null)
                {
                    // OpenGluedToItem runs here with the parent's Locator, and its return value is
                    // handed to Busy.
                    p.Busy(g.OpenGluedToItem(p.Locator));
                }
            }
        }
    }
}
