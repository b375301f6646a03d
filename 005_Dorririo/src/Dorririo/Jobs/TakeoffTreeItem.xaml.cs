/*
 * Tree item that replaces its own content whenever its data context changes, loading the
 * DataTemplate resource named for the new object's type, or an empty TextBlock otherwise.
 */
namespace DorriRio.Jobs;

using System.Windows.Controls;
using System.Windows;
using Cards.Documents;

/// <summary>
/// Interaction logic for TakeoffTreeItem.xaml
/// </summary>
public partial class TakeoffTreeItem : UserControl
{
  public TakeoffTreeItem()
  {
    InitializeComponent();
    DataContextChanged += TreeItem_DataContextChanged;
  }

  /// <summary>
  /// Each document type and its VM counterpart share one template; the first matching case wins.
  /// </summary>
  private void TreeItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) =>
    Content = e.NewValue switch
    {
      job => GetContent("JobTreeItem"),
      jobVM => GetContent("JobTreeItem"),
      jobExtra => GetContent("PriceTreeItem"),
      jobExtraVM => GetContent("PriceTreeItem"),
      drawing => GetContent("DrawingTreeItem"),
      drawingVM => GetContent("DrawingTreeItem"),
      assembly => GetContent("AssemblyTreeItem"),
      assemblyVM => GetContent("AssemblyTreeItem"),
      part => GetContent("PartTreeItem"),
      partVM => GetContent("PartTreeItem"),
      _ => new TextBlock()
    };


  /// <summary>
  /// FindResource throws if the key is missing; a non-template resource gives an empty TextBlock,
  /// and a template whose root isn't a FrameworkElement gives null content. LoadContent builds a
  /// new element tree on each call.
  /// </summary>
  private FrameworkElement GetContent(string resource)
  {
    if(FindResource(resource) is DataTemplate dt)
      return dt.LoadContent() as FrameworkElement;
    return new TextBlock();
  }

}
