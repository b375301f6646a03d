/*
 * Shorthand lookups that resolve the error and clipboard services from a locator; the IHaveLocator
 * overload simply goes through that object's own Locator to the same lookup.
 */
using Calteto.Repository;
using Calteto.Services;

namespace Calteto.Repository
{
    public static class ILocatorExtensions
    {
        public static IErrorService ErrorService(this ILocator locator)
        {
            return locator.Resolve<IErrorService>();
        }

        public static ISystemClipboardService ClipboardService(this ILocator locator)
        {
            return locator.Resolve<ISystemClipboardService>();
        }



        public static IErrorService ErrorService(this IHaveLocator loc)
        {
            return loc.Locator.ErrorService();
        }
    }
}
