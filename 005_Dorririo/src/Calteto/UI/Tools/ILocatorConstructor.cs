namespace Calteto.UI.Tools.BaseControls
{
    /// <summary>
    /// Marks a view that BootStrapper constructs with the locator (a constructor taking ILocator)
    /// because it needs services that constructor injection cannot give it.
    /// </summary>
    public interface ILocatorConstructor
    {
    }
}
