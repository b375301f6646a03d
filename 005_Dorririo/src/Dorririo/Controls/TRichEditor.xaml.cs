/*
 * User control that wraps a rich-text editor named Editor. It exposes the editor's document and a
 * bindable HTML string, and its bold, italic and underline click handlers toggle that formatting
 * on the editor.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Documents.Model;

namespace DorriRio.Controls;

public partial class TRichEditor : UserControl
{
    public RadDocument Document => Editor.Document;

    /// <summary>
    /// Registered as a dependency property so XAML can bind it. Its default is an empty string
    /// rather than null.
    /// </summary>
    public static readonly DependencyProperty HtmlContentProperty =
        DependencyProperty.Register(nameof(HtmlContent), typeof(string), typeof(TRichEditor),
            new PropertyMetadata(string.Empty));

    public string HtmlContent
    {
        get => (string)GetValue(HtmlContentProperty);
        set => SetValue(HtmlContentProperty, value);
    }

    public TRichEditor()
    {
        InitializeComponent();
    }

    private void Bold_Click(object sender, RoutedEventArgs e)
    {
        Editor.ToggleBold();
    }

    private void Italic_Click(object sender, RoutedEventArgs e)
    {
        Editor.ToggleItalic();
    }

    private void Underline_Click(object sender, RoutedEventArgs e)
    {
        Editor.ToggleUnderline();
    }
}
