using System.Windows.Controls;

namespace DorriRio.ReportView
{
    /// <summary>
    /// Interaction logic for IntegerTemplate.xaml
    /// </summary>
    public partial class IntegerTemplate : UserControl
    {
        /// <summary>
        /// Created by ReportParametersView for INTEGER parameters, with the ReportParameter as
        /// DataContext.
        /// </summary>
        public IntegerTemplate() => InitializeComponent();
    }
}
