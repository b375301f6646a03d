using System;

namespace Calteto.Repository
{
    /// <summary>
    /// Hands the same provider to every locator that asks, so they share its singleton services.
    /// </summary>
    public class SingletonServiceProvider : IServiceProviderAccessor
    {
        private IServiceProvider _serviceProvider;
        
        /// <summary>
        /// the services are mostly singleton global services 
        /// this is a singleton service provider to share across Locators
        /// </summary>
        public SingletonServiceProvider(IServiceProvider sp) {  _serviceProvider = sp; }

        /// <summary>
        /// Always returns the same provider it was built with.
        /// </summary>
        public IServiceProvider GetServiceProvider()
        {
            return _serviceProvider;
        }       
    }
}
