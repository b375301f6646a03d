using Cards.Services;
using Calteto.Documents;
using DorriRio.UI.Containers;
using Calteto.Impl;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using DevExpress.Spreadsheet;
using DorriRio.Common;
using Cards.Reports.Jobs;
using Cards.Documents.Pricing;
using Cards.Documents.Management;
using Cards.Documents.Reporting.Histories;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Cards.Repository.TypedRepositories;
using Cards.Reports;
using Cards.Services.Services;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobInfoHeader.xaml
    /// </summary>
    public partial class JobInfoHeader : UserControl
    {
        /// <summary>
        /// Loads JobInfoHeader.xaml; anything declared in that markup is only usable after this
        /// call.
        /// </summary>
        public JobInfoHeader()
        {
            InitializeComponent();
        }
    }
}
