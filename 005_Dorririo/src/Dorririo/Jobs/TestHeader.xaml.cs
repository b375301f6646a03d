namespace DorriRio.Jobs;

using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Cards.Documents.Tools;
using Cards.Graph;
using Cards.Services;
using Microsoft.Graph.Models;
using Dorririo.UI;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Calteto.UI.Tools;
using static Cards.Authentication.Client.CardAuthorizer;
using static System.Windows.MessageBoxButton;
using static System.Windows.MessageBoxImage;

/// <summary>
/// Interaction logic for TestHeader.xaml
/// </summary>
public partial class TestHeader : UserControl
{
  /// <summary>
  /// Only loads the XAML layout. All content and behaviour of this header come from the markup.
  /// </summary>
  public TestHeader()
  {
    InitializeComponent();
  }
}
