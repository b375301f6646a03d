namespace DorriRio.Jobs.Scope;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for JobScopeView.xaml
/// </summary>
public partial class JobScopeView : UserControl
{
  /// <summary>
  /// InitializeComponent builds the XAML-declared elements for this view.
  /// </summary>
  public JobScopeView()
  {
    InitializeComponent();
  }

}
