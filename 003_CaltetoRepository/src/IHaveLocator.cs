/*
 * Exposes an ILocator and lets a new one be assigned.
 */
namespace Calteto.Repository
{
    public interface IHaveLocator
    {
        ILocator Locator { get; }
        public void SetLocator(ILocator locator);
    }
}
