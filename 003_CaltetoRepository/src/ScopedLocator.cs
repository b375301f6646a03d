/*
 * A locator over an IServiceProvider that resolves keyed repositories, type caches and the error
 * service from the provider in Current, and supplies a date that can be pinned. Repository,
 * NewRepository and ExactRepository all end in ExactRepository, which resolves an IRepository by
 * key and stamps the key on it as its Id. The SendError methods hand an exception or message to
 * the resolved IErrorService.
 */
using Calteto.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Calteto.Repository
{
    public class ScopedLocator : ILocator
    {
        /// <summary>
        /// Static, so a date set through one instance is seen by every ScopedLocator until
        /// ClearSystemDate resets it.
        /// </summary>
        private static DateTime? _systemDate;
        private IServiceProvider _accessor;

        public ScopedLocator(IServiceProvider accessor)
        {
            _accessor = accessor;
            this.Current = _accessor;
        }

        public IServiceProvider Current { get; set; }

        public T GetInstance<T>(string key) where T: class
        {
            return Current.Resolve<T>(key);
        }

        public IRepository Repository(string key = null)
        {
            // A null or empty key falls back to "DEFAULT", so callers without a key share that
            // repository.
            if (key.IsEmpty())
                key = "DEFAULT";
            return this.ExactRepository(key);
        }

        public IRepository NewRepository()
        {
            // A fresh GUID key asks the provider for a repository under a key no earlier call has
            // used.
            var key = Guid.NewGuid().ToString();
            return this.ExactRepository(key); ;
        }


        public IRepository ExactRepository(string key)
        {
            if (key.IsEmpty())
                throw new System.ArgumentNullException("key parameter must not be null or empty");
            var repository = this.GetInstance<IRepository>(key);

            // The resolved repository is tagged with the key it was requested under, overwriting
            // any Id it carried.
            repository.Id = key;
            return repository;
        }

        public ITypeCache<T> GetCache<T>() where T : class, IDocument
        {
            if (Current == null)
                throw new Exception("Current ServiceProvider is null in ScopedLocator");
            return Current.GetRequiredService<ITypeCache<T>>();
        }

        public async Task SendError(Exception ex)
        {
            await Current.Resolve<IErrorService>().SendAsync(ex);
        }

        public async System.Threading.Tasks.Task SendErrorAsync(string ex)
        {
            await Current.Resolve<IErrorService>().SendAsync(ex);
        }

        public async Task SendErrorAsync(Exception ex)
        {
            await Current.Resolve<IErrorService>().SendAsync(ex);
        }

        /// <summary>
        /// System date itself. Only do this for a mocking framework or any framework that queries the system date
        /// more than once within the same execution. Call ClearSystemDate to get the real system date.
        /// </summary>
        public DateTime SystemDate { get => _systemDate ?? DateTime.Now; set => _systemDate = value; }
        public void ClearSystemDate() => _systemDate = null;
    }
}
