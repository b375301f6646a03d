using Microsoft.Extensions.DependencyInjection;

namespace Dorririo.UI.Shell;

/// <summary>
/// The per-tab service container. The tab's root view model, its child
/// view-models and the other view-models it opens are created here, so a
/// record that is open in two tabs is two independent objects. The sync
/// service, the caches and every other service stay circuit-wide and are
/// resolved from the circuit's provider; the tab holds its own lease on the
/// shared repository cache.
/// </summary>
public sealed class ShellTabScope : IServiceScope
{
    private readonly IServiceScope _inner;
    private readonly TabProvider _provider;
    private readonly Func<string, bool>? _keyInUse;

    private int _disposed;

    // Instances that Blazor creates for this tab before its usual directive
    // scope has been registered, including the root context view model.
    private readonly List<object> _owned = [];

    /// <summary>
    /// Child view-models and state that every tab creates for itself, even
    /// where they are registered circuit-wide.
    /// </summary>
    private static readonly HashSet<Type> ChildViewModels =
    [
        typeof(ViewModels.SOVTakeoffViewModel),
        typeof(ViewModels.JobTasksViewModel),
        typeof(ViewModels.JobScopeViewModel),
        typeof(ViewModels.BidTakeoffViewModel),
        typeof(ViewModels.BidTasksViewModel),
        typeof(Services.BidReportViewerState),
    ];

    public ShellTabScope(
        IServiceScopeFactory scopes,
        IServiceProvider circuit,
        Type rootViewModel
    )
    {
        // With this constructor every type is resolved against the circuit provider, and no
        // host-shared filter or key check is applied on dispose.
        _inner = scopes.CreateScope();
        _provider = new(circuit, rootViewModel);
    }

    public ShellTabScope(
        IServiceScope inner,
        Type rootViewModel,
        Func<Type, bool> hostShared,
        Func<string, bool>? keyInUse = null
    )
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        _provider = new(inner.ServiceProvider, rootViewModel, hostShared);
        _keyInUse = keyInUse;
    }

    public int ReleaseCache(Func<string, bool>? keyInUse = null)
    {
        return _provider.ReleaseCache(keyInUse);
    }

    public bool UsesRepositoryKey(string key)
    {
        return _provider.UsesRepositoryKey(key);
    }

    public IServiceProvider ServiceProvider => _provider;

    public bool IsDisposed => Volatile.Read(ref _disposed) == 1;

    /// <summary>
    /// Take ownership of a disposable root view model created before
    /// Blazor's own view-model scope is available. A fallback provider
    /// creates the tab's child view-models; this list also covers the root
    /// view model when bindings are resolved before its scoped container is
    /// attached.
    /// </summary>
    public void Own(object? instance)
    {
        if (instance is null || IsDisposed)
        {
            return;
        }

        _owned.Add(instance);
    }

    /// <summary>
    /// Dispose every instance this tab created. Mudblazor services,
    /// <see cref="Cards.Services.ISyncService"/>, and the other circuit
    /// instance caches are shared with the deployment and are never
    /// disposed here. Disposal is best-effort.
    /// </summary>
    public void Dispose()
    {
        // Only the first call proceeds; later or concurrent calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1)
        {
            return;
        }

        // Shared across both lists, so an instance that is both owned and provider-created is
        // disposed only once.
        var disposed = new HashSet<object>(ReferenceEqualityComparer.Instance);
        DisposeAll(_owned, disposed);
        DisposeAll(_provider.Created, disposed);
        _owned.Clear();
        // Cache release runs after the tab's instances are disposed and before the inner scope, so
        // their dispose code can still reach repositories.
        _provider.ReleaseCache(_keyInUse);

        try
        {
            _inner.Dispose();
        }
        catch (Exception e)
        {
            Console.WriteLine($"Shell tab scope dispose failed: {e.Message}");
        }

    }

    private static void DisposeAll(IEnumerable<object?> instances, HashSet<object> seen)
    {
        // LIFO: an instance resolves its dependencies from the container at
        // dispose time, so a dependency must outlive its dependents.
        var ordered = instances as IList<object?> ?? instances.ToList();
        for (int i = ordered.Count - 1; i >= 0; i--)
        {
            // Nulls and instances already disposed through the other list are skipped.
            if (ordered[i] is not { } d || !seen.Add(d))
            {
                continue;
            }

            try
            {
                switch (d)
                {
                    // A type implementing both interfaces is disposed only synchronously.
                    case IDisposable x:
                        x.Dispose();
                        break;
                    case IAsyncDisposable y:
                        // Blocks on async disposal because Dispose here is synchronous.
                        y.DisposeAsync().AsTask().GetAwaiter().GetResult();
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Shell tab dispose failed: {e.Message}");
            }
        }
    }

    /// <summary>
    /// Resolves the only objects that need per-tab lifetime. Other
    /// services are deliberately resolved from the circuit container.
    /// </summary>
    private sealed class TabProvider(
        IServiceProvider circuit,
        Type root,
        Func<Type, bool>? hostShared = null
    ) : IServiceProvider
    {
        public IReadOnlyList<object> Created => [.. _local.Values];

        private TabRepositoryCache? _repositories;

        public object? GetService(Type serviceType)
        {
            // The tab provider hands out itself as IServiceProvider so services built here resolve
            // further dependencies per tab; scope creation still goes to the circuit.
            if (serviceType == typeof(IServiceProvider)
                || serviceType == typeof(IServiceScopeFactory))
            {
                return ReferenceEquals(serviceType, typeof(IServiceProvider))
                    ? this
                    : circuit.GetService(serviceType);
            }

            // Checked before the circuit-shared test, which would otherwise match this generic and
            // return the shared cache without this tab's lease.
            if (serviceType == typeof(Calteto.Repository.IKeyedServiceCache<Calteto.Repository.IRepository>))
            {
                return Repositories();
            }

            if (IsCircuitShared(serviceType) || hostShared?.Invoke(serviceType) == true)
            {
                return circuit.GetService(serviceType);
            }

            if (_local.TryGetValue(serviceType, out var existing))
            {
                return existing;
            }

            // Each tab gets its own locator bound to this provider, cached so repeated requests
            // return the same one.
            if (serviceType == typeof(Calteto.Repository.ILocator))
            {
                var locator = new Calteto.Repository.ScopedLocator(this);
                _local[serviceType] = locator;
                return locator;
            }

            // Anything not a view model of this tab is taken from the circuit, so e.g. a service
            // in another namespace stays single per circuit.
            if (!Owns(serviceType))
            {
                return circuit.GetService(serviceType);
            }

            // Dependencies are resolved through this provider, so a view model's own view-model
            // dependencies are also per tab.
            var instance = ActivatorUtilities.CreateInstance(this, serviceType);
            _local[serviceType] = instance;
            return instance;
        }

        private object? Repositories()
        {
            if (_repositories is not null)
            {
                return _repositories;
            }

            if (circuit.GetService(
                typeof(Calteto.Repository.IKeyedServiceCache<Calteto.Repository.IRepository>)
                ) is not Calteto.Repository.IKeyedServiceCache<Calteto.Repository.IRepository> shared)
            {
                return null;
            }

            // Without a lease service the wrapper uses an empty lease; the lease name carries the
            // root type's name.
            var owner = circuit.GetService(typeof(Calteto.Repository.ICacheLeases))
                is Calteto.Repository.ICacheLeases leases
                ? leases.Open($"tab:{root?.Name ?? "unknown"}")
                : Calteto.Repository.CacheLease.None;
            _repositories = new(shared, owner);
            return _repositories;
        }

        public int ReleaseCache(Func<string, bool>? keyInUse = null)
        {
            if (_repositories is not { } repositories)
            {
                return 0;
            }

            try
            {
                // Lease entries are released before the lease is disposed; the total counts both
                // those and repository entries released by key.
                var released = repositories.Lease.ReleaseAll();
                repositories.Lease.Dispose();
                return released + repositories.Release(
                    circuit.GetService(typeof(Calteto.Repository.ILocator)) as Calteto.Repository.ILocator,
                    keyInUse);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Shell tab cache release failed: {e.Message}");
                // A failed release reports zero released entries and does not stop scope disposal.
                return 0;
            }
        }

        public bool UsesRepositoryKey(string key)
        {
            return _repositories?.UsesKey(key) ?? false;
        }

        private readonly Dictionary<Type, object> _local = [];

        private bool Owns(Type type)
        {
            // Any concrete class in the view-model namespace is per tab, besides the root and the
            // listed types.
            return
                type == root ||
                ChildViewModels.Contains(type) ||
                (type is not null &&
                    type.IsClass &&
                    !type.IsAbstract &&
                    type.Namespace == "Dorririo.UI.ViewModels");
        }

        private static bool IsCircuitShared(Type type)
        {
            if (type == typeof(Cards.Services.ISyncService) ||
                type == typeof(Calteto.Repository.ICache) ||
                type == typeof(Cards.Services.IMTypeMSizeCache) ||
                type == typeof(Calteto.Repository.IKeyedServiceCache))
            {
                return true;
            }

            return
                type.IsGenericType &&
                type.GetGenericTypeDefinition() ==
                typeof(Calteto.Repository.IKeyedServiceCache<>);
        }
    }
}
