/*
 * Code-behind for the quick add view; it only loads its XAML.
 */
namespace DorriRio;

public partial class QuickAddView
{
    public QuickAddView()
    {
        InitializeComponent();
    }
}
