/*
 * Code-behind for a control hosting a web view: SetSource parses its string into a Uri, which
 * throws on null or relative input, and assigns it to webview.Source.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Shell
{
    /// <summary>
    /// Interaction logic for OnlineEmailView.xaml
    /// </summary>
    public partial class OnlineEmailView : UserControl
    {
        public OnlineEmailView()
        {
            InitializeComponent();
        }

        public void SetSource(string uri)
        {
            Uri url = new Uri(uri);
            webview.Source = url;
        }

    }
}
