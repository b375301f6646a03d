/*
 * Code-behind for a XAML-defined rich editor; the constructor loads its markup, and it exposes an
 * RTF string property that defaults to null.
 */
using DevExpress.Xpf.RichEdit;
using System.Windows;

namespace DorriRio.Controls;

public partial class RichEditor
{
    public static readonly DependencyProperty RTFProperty =
        DependencyProperty.Register("RTF", typeof(string),
            typeof(RichEditor), new PropertyMetadata(null));

    public RichEditor()
    {
        InitializeComponent();
    }

    public string RTF
    {
        get => (string)GetValue(RTFProperty);
        set => SetValue(RTFProperty, value);
    }
}
