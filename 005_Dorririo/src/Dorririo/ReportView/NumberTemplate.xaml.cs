using System.Windows.Controls;

namespace DorriRio.ReportView
{
    /// <summary>
    /// Interaction logic for NumberTemplate.xaml
    /// </summary>
    public partial class NumberTemplate : UserControl
    {
        /// <summary>
        /// Created by ReportParametersView for NUMBER parameters, with the ReportParameter as
        /// DataContext.
        /// </summary>
        public NumberTemplate() => InitializeComponent();
    }
}
