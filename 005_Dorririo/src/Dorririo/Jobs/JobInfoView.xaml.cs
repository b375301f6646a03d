using Cards.Authentication.Client.Services;
using Cards.Documents;
using Cards.Objects;
using Calteto.Documents;
using DorriRio.UI.Containers;
using Calteto.Impl;
using Calteto.Repository;
using Calteto.Repository.Implementation;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using Calteto.UI.Tools.BaseControls;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents.Management;
using Cards.Ling;
using DorriRio.UI.LogUpgrades;
using Cards.Repository.TypedRepositories;
using Cards.Services;
using Cards.Reports;
using Cards.Documents.Reporting.Trackers;
using Cards.Reports.Jobs;
using CommunityToolkit.Mvvm.Messaging;
using Calteto.Tools.Utilities;
using Cards.Repository;
using Cards.Documents.Reporting.Histories;
using DevExpress.Spreadsheet;
using Cards.Services.Services;

namespace DorriRio.Jobs
{
    /// <summary>
    /// Interaction logic for JobInfoView.xaml
    /// </summary>
    public partial class JobInfoView : BaseUserControl
    {
        /// <summary>
        /// The base class must match the BaseUserControl root element in the XAML, because both
        /// halves form one partial class.
        /// </summary>
        public JobInfoView()
        {
            // The named menu items, such as SaveMenu, stay null until this call runs.
            InitializeComponent();
        }
    }
}
