/*
 * Controls which of five flag buttons are on view: Show reveals all of them, while Hide hides only
 * the unchecked ones so that set flags stay visible. On load and on each data context change,
 * InitFlags makes any checked button visible again, so a flag that is set under new data is not
 * left hidden by an earlier Hide; it never hides a button itself.
 */
using System.Windows;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs
{
  public partial class FlagsControl : UserControl, IHideShow
  {
    public FlagsControl()
    {
      InitializeComponent();

      // Both events lead to InitFlags, so the buttons are checked once the control loads and again
      // whenever its data changes.
      Loaded += FlagsControl_Loaded;
      DataContextChanged += FlagsControl_DataContextChanged;
    }

    private void FlagsControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      InitFlags();
    }
    private void FlagsControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      InitFlags();
    }



    private void InitFlags()
    {
      if (flagButton.IsChecked)
      {
        flagButton.Visibility = Visibility.Visible;
      }
      if (retentionButton.IsChecked)
      {
        retentionButton.Visibility = Visibility.Visible;
      }
      if (detailingButton.IsChecked)
      {
        detailingButton.Visibility = Visibility.Visible;
      }
      if (fieldMeasureButton.IsChecked)
      {
        fieldMeasureButton.Visibility = Visibility.Visible;
      }
      if (rushButton.IsChecked)
      {
        rushButton.Visibility = Visibility.Visible;
      }
    }

    public void Show()
    {
      flagButton.Visibility = Visibility.Visible;
      retentionButton.Visibility = Visibility.Visible;
      fieldMeasureButton.Visibility = Visibility.Visible;
      detailingButton.Visibility = Visibility.Visible;
      rushButton.Visibility = Visibility.Visible;
    }

    public void Hide()
    {
      // Hidden rather than Collapsed keeps each button's layout slot, so the remaining buttons do
      // not shift position.
      if(!flagButton.IsChecked)
      {
        flagButton.Visibility = Visibility.Hidden;
      }
      if(!retentionButton.IsChecked)
      {
        retentionButton.Visibility = Visibility.Hidden;
      }
      if(!detailingButton.IsChecked)
      {
        detailingButton.Visibility = Visibility.Hidden;
      }
      if(!fieldMeasureButton.IsChecked)
      {
        fieldMeasureButton.Visibility = Visibility.Hidden;
      }
      if(!rushButton.IsChecked)
      {
        rushButton.Visibility = Visibility.Hidden;
      }
    }
  }
}
