/*
 * Code-behind for PartView that does nothing beyond InitializeComponent, so its layout and
 * bindings come from the XAML.
 */
#region Using directives

using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Services;

using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

using DorriRio.Blazor;

using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace DorriRio.Bids.Views
{
    /// <summary>
    /// Interaction logic for PartView.xaml
    /// </summary>
    public partial class PartView : UserControl
    {
        public PartView()
        {
            InitializeComponent();
        }
    }

}
