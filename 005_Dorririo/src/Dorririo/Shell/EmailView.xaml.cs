/*
 * Code-behind for the e-mail composer; the send handler calls the view model's Send when the
 * DataContext is an EmailViewModel and does nothing otherwise.
 */
using DevExpress.Xpf.RichEdit;
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Shell;

/// <summary>
/// Interaction logic for EmailView.xaml
/// </summary>
public partial class EmailView : UserControl
{
    public EmailView()
    {
        InitializeComponent();
    }

    private void Send_Email(object sender, RoutedEventArgs e)
    {
        if (DataContext is EmailViewModel vm) vm.Send();
    }

    private void richeditor_DocumentLoaded(object sender, EventArgs e)
    {
    }

    private void barManager1_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
    }
}
