// Stand-in for the DevExpress.Mvvm namespaces (DevExpress MVVM framework). The program only imports them
// (using directives and an XAML xmlns); nothing from them is called, so they hold no members.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm")]

namespace DevExpress.Mvvm
{
    internal static class Namespace
    {
    }
}

namespace DevExpress.Mvvm.DataAnnotations
{
    internal static class Namespace
    {
    }
}

namespace DevExpress.Mvvm.Native
{
    internal static class Namespace
    {
    }
}

namespace DevExpress.Xpf.Dialogs
{
    internal static class Namespace
    {
    }
}
