/*
 * Code-behind for the IntDateTime view; it only loads its XAML.
 */
using Cards.Documents;
using System.Windows.Controls;

namespace DorriRio;

public partial class IntDateTimeView : UserControl
{

    public IntDateTimeView()
    {
        InitializeComponent();
    }

}
