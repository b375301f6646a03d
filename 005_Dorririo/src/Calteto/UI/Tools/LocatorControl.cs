using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;

namespace Calteto.UI.Tools.BaseControls
{
    /// <summary>A control that reaches the program's locator through the application.</summary>
    public class LocatorControl : Control
    {
        public ILocator? Locator => (Application.Current as IHaveLocator)?.Locator;
    }
}
