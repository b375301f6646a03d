using System;
using Calteto.Repository;
using Calteto.Tools;

namespace Calteto.Repository
{
    /// <summary>
    /// Locator built over the given service provider
    /// </summary>
    public class SingletonLocator : ScopedLocator, ILocator
    {
        /// <summary>
        /// Adds nothing to ScopedLocator beyond also declaring ILocator.
        /// </summary>
        public SingletonLocator(IServiceProvider accessor) :
            base(accessor)
        { }

    }


}
