/*
 * Code-behind for the job info header control: the constructor loads its XAML, and no other logic
 * is defined here.
 */
using Cards.Services;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using DevExpress.Spreadsheet;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Cards.Reports;
using Cards.Services.Services;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobInfoHeader.xaml
    /// </summary>
    public partial class JobInfoHeader : UserControl
    {
        public JobInfoHeader()
        {
            InitializeComponent();
        }
    }
}
