/*
 * Code-behind for the local settings control; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using System.Windows.Controls;
using DorriRio.Services;
using Calteto.Repository;
using Calteto.Tools;
using WpfAnimatedGif;

namespace DorriRio.Shell
{
    /// <summary>
    /// Interaction logic for LocalSettingsView.xaml
    /// </summary>
    public partial class LocalSettingsView : UserControl
    {
        public LocalSettingsView()
        {
            InitializeComponent();
        }
    }
}
