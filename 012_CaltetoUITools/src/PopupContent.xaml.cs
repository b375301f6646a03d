/*
 * A user control with an InternalContent dependency property that defaults to null. Its close
 * handler searches the logical ancestors for a RigidPopup and closes it by setting IsOpen to
 * false, and does nothing when none is found.
 */
namespace Calteto.UI.Tools;

using System.Windows;
using System.Windows.Controls;

public partial class PopupContent : UserControl
    {
    public PopupContent()
        {
        InitializeComponent();
        }
    public DependencyObject InternalContent
		{
		get
			{
			return (DependencyObject)GetValue(InternalContentProperty);
			}
		set
			{
			SetValue(InternalContentProperty, value);
			}
		}
    private void Close_Clicked(object sender, RoutedEventArgs e)
		{
		var popup=this.FindLogicalParent<RigidPopup>();
		if (popup != null)
			popup.IsOpen=false;
		}
    public static readonly DependencyProperty InternalContentProperty = DependencyProperty.Register("InternalContent", typeof(DependencyObject), typeof(PopupContent), new PropertyMetadata(null));
    }
