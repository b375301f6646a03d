/*
 * Shows a flag button and a retention button when they are checked, and through IHideShow shows
 * both on demand. InitFlags runs on load and on each DataContext change and only ever makes
 * checked buttons visible. Show reveals both buttons; Hide hides only the unchecked ones.
 */
using System.Windows;
using System.Windows.Controls;
using Calteto.UI.Tools;

namespace DorriRio.Jobs.Manager;

public partial class BillingFlagsControl : UserControl, IHideShow
{
    public BillingFlagsControl()
    {
        InitializeComponent();
        // Running InitFlags on both events reapplies visibility at load time and again for each
        // new data context.
        Loaded += FlagsControl_Loaded;
        DataContextChanged += FlagsControl_DataContextChanged;
    }

    private void FlagsControl_Loaded(object? sender, RoutedEventArgs e)
    {
        InitFlags();
    }

    private void FlagsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        InitFlags();
    }

    private void InitFlags()
    {
        // Only show the flag is it's checked, but keep collabsed if not
        if (flagButton.IsChecked)
        {
            flagButton.Visibility = Visibility.Visible;
        }
        if (retentionButton.IsChecked)
        {
            retentionButton.Visibility = Visibility.Visible;
        }
    }

    public void Show()
    {
        flagButton.Visibility = Visibility.Visible;
        retentionButton.Visibility = Visibility.Visible;
    }

    public void Hide()
    {

        // Hidden keeps the button's layout space, so the row does not shift when it disappears;
        // checked buttons stay visible.
        if (!flagButton.IsChecked)
        {
            flagButton.Visibility = Visibility.Hidden;
        }
        if (!retentionButton.IsChecked)
        {
            retentionButton.Visibility = Visibility.Hidden;
        }
    }
}
