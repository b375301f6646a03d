/*
 * Editor view code-behind that, after loading its XAML, fills a private list with the property
 * names docType and Id.
 */
namespace DorriRio.Jobs;

using System.Collections.ObjectModel;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for VenderEditorView.xaml
/// </summary>
public partial class VenderEditorView : UserControl
{
  #region properties and private members
  private ObservableCollection<string> _hideProps;

  #endregion

  #region constructor/destructor
  public VenderEditorView()
  {
    InitializeComponent();
    // The list must exist before InitHidded adds to it.
    _hideProps = [];
    InitHidded();
  }

  #endregion

  private void InitHidded()
  {
    _hideProps.Add("docType");
    _hideProps.Add("Id");
  }

}
