/*
 * Code-behind for the question view; it only loads its XAML.
 */
using System.Windows.Controls;
using System.Windows;


namespace DorriRio;

public partial class QuestionView : UserControl
{
    
    public QuestionView()
    {
        // Required to initialize variables
        this.InitializeComponent();
    }
}
