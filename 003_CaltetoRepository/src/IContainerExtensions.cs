/*
 * Resolves services from an IServiceProvider or from an ILocator's current provider. Keyed
 * resolution goes through an IKeyedServiceCache closed over the requested type. GetOrCreate is
 * given the key and a factory that resolves the type from the provider. ResolveVM finds a
 * document's view-model type, resolves it keyed by the document Id, and then attaches the
 * document.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Calteto.Repository
{
    public static class IContainerExtensions
    {
        public static T Resolve<T>(this IServiceProvider c, string key) where T : class
        {
            var locator = c.GetRequiredService<IKeyedServiceCache<T>>();
            return locator?.GetOrCreate(key, () => c.GetRequiredService<T>());
        }



        public static object Resolve(this IServiceProvider c, Type doctype, string key)
        {
            var arg = typeof(IKeyedServiceCache<>);
            // Builds the cache type from the requested type, for example Foo gives
            // IKeyedServiceCache<Foo>.
            var keyed = arg.MakeGenericType(doctype);
            var locator = c.GetRequiredService(keyed) as IKeyedServiceCache;
            return locator?.GetOrCreate(key, () => c.GetRequiredService(doctype));
        }

        public static object Resolve(this ILocator c, Type doctype, string key)
        {
            return c.Current.Resolve(doctype, key);
        }

        public static T Resolve<T>(this IServiceProvider c) where T : class
        {
            return c.GetRequiredService<T>();
        }

        public static object Resolve(this IServiceProvider c, Type t)
        {
            if (t == null)
                return null;
            return c.GetRequiredService(t);
        }

        public static T Resolve<T>(this ILocator c) where T : class
        {
            return c.Current.GetRequiredService<T>();
        }

        public static T Resolve<T>(this ILocator c, string key) where T : class
        {
            return c.Current.Resolve<T>(key);
        }

        public static T ResolveVM<T>(this ILocator c, IDocument doc) where T : class, IDocumentVM
        {
            return c.ResolveVM(typeof(T), doc) as T;
        }

        public static IDocumentVM ResolveVM(this ILocator c, IDocument doc)
        {

            // Any failure, including a document with no view-model type, is reported through
            // SendError and null is returned.
            try
            {
                var vmtype = doc.GetVMType();

                if (vmtype == null)
                    throw new InvalidOperationException($"No ViewModel type registered for document type {doc.GetType().FullName}");

                return c.ResolveVM(vmtype, doc);
            }
            catch (Exception e)
            {
               c.SendError(e);
            }
            return null;

        }

        public static IDocumentVM ResolveVM(this ILocator locator, Type vmType, IDocument doc)
        {
            if (typeof(IDocumentVM).IsAssignableFrom(vmType) == false)
            {
                throw new InvalidOperationException($"Type {vmType.FullName} is not an IDocumentVM");
            }
            // The view model is keyed by the document's Id, so the same Id always goes through the
            // same cache key, and SetDocument runs on every call.
            IDocumentVM vm = locator.Resolve(vmType, doc.Id) as IDocumentVM;
            vm.SetDocument(doc);
            return vm;
            
        }

        public static object Resolve(this ILocator c, Type t)
        {
            if (t == null)
                return null;
            return c.Current.GetRequiredService(t);
        }



    }
}
