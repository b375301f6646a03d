using Cards.Documents;
using Cards.Tools;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.RichEdit;
using Dorririo.ViewModels;
using Stimulsoft.Base;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Cards.Documents.LanguageServices;
using Cards.Reports;

namespace DorriRio.Bids
{
    /// <summary>
    /// Interaction logic for BidsView.xaml
    /// </summary>
    public partial class BidsView : Calteto.UI.Tools.BaseControls.BaseUserControl
    {
        static BidsView()
        {
             
        }
        public BidsView()
        {
            InitializeComponent();
        }

        private void BidSummaryView_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void BidScopeUnderline(object sender, RoutedEventArgs e)
        {
        }
        
        private void RadRichTextToolBar_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void RadMenu_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Marking the press handled keeps it from reaching ancestor handlers that don't listen for
        /// handled events.
        /// </summary>
        private void TabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
