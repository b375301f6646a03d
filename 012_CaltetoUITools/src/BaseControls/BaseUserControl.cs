using System.Windows.Controls;

namespace Calteto.UI.Tools.BaseControls;

/// <summary>
/// The base of the program's views.
/// </summary>
public class BaseUserControl : UserControl
{
}

/// <summary>
/// A view that is built by the locator rather than by XAML alone.
/// </summary>
public class LocatorUserControl : BaseUserControl
{
    /// <summary>The locator of the view model the view shows.</summary>
    public Calteto.Repository.ILocator? Locator => (DataContext as Calteto.Repository.IHaveLocator)?.Locator;
}
