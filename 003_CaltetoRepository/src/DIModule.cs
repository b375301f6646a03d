/*
 * Lets a module add service registrations to an IServiceCollection, optionally followed by its
 * related modules. LoadModule runs Load, then LoadRelatedModules when asked, and records the
 * module in a static list. Once the provider is built, FinalizeModules gives each recorded module
 * the provider in load order.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Calteto.Repository
{
    /// <summary>
    /// A collection of injections
    /// </summary>
    public class DIModule 
    {
        protected virtual bool LoadModules
        {
            get;
            set;
        }

        internal void InternalLoad(IServiceCollection builder, bool loadModules = false)
        {
            Load(builder);
            // Related modules load if either the module's own flag or the caller's argument is
            // true; LoadModule passes true by default.
            if (LoadModules || loadModules)
                LoadRelatedModules(builder);
        }

        /// <summary>
        /// Virtual - override to register types
        /// </summary>
        /// <param name="builder"></param>
        protected virtual void Load(IServiceCollection builder)
        {
        }

        protected virtual void LoadRelatedModules(IServiceCollection builder)
        {
            
        }

        protected internal virtual void FinalizeLoad(IServiceProvider builder)
        {
        }
    }

    public static class DIModuleEX
    {
        /// <summary>
        /// This list is static and shared process-wide; every LoadModule call appends to it,
        /// including repeated loads of the same module type.
        /// </summary>
        public static IList<DIModule> LoadedModules { get; } = new List<DIModule>();

        public static IServiceCollection LoadModule(this IServiceCollection services, DIModule module, bool loadRelatedModules = true)
        {
            module.InternalLoad(services, loadRelatedModules);
            LoadedModules.Add(module);
            return services;
        }

        public static IServiceCollection LoadModule<TMod>(this IServiceCollection services, bool loadRelatedModules = true) where TMod : DIModule, new()
        {
            var mod = new TMod();
            mod.InternalLoad(services, loadRelatedModules);
            LoadedModules.Add(mod);
            return services;
        }

        /// <summary>
        /// Call this after the provider is built; modules are finalized in the order they were
        /// loaded.
        /// </summary>
        public static void FinalizeModules(this IServiceProvider provider)
        {
           foreach(var module in LoadedModules)
            {
                module.FinalizeLoad(provider);
            }
        }
    }
}
