// Stand-in for DevExpress.Xpf.Core.ThemedWindow (DevExpress WPF core): a plain Window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/core", "dx")]

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
    }
}
