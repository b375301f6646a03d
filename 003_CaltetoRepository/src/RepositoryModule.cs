/*
 * Registers the repository services. Each IRepository request builds a new CacheRepository. The
 * keyed service cache, the per-type caches (one instance per closed type) and the lease registry
 * are shared singletons, while WorkingSet is transient.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.DependencyInjection;

using Calteto.Documents;
using Calteto.Services;

namespace Calteto.Repository
{
    public class RepositoryModule :  DIModule
    {
        protected override void Load(IServiceCollection builder)
        {
            builder.AddTransient<IRepository, CacheRepository>();
            builder.AddSingleton(typeof(IKeyedServiceCache<>), typeof(KeyedServiceCache<>));
            builder.AddSingleton(typeof(ITypeCache<>), typeof(TypeCache<>));
            builder.AddSingleton<ICacheLeases, CacheLeases>();
            builder.AddTransient(typeof(WorkingSet<>));           
        }
    }
}
