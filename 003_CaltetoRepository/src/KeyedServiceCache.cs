/*
 * Holds one lazily created instance per key, with keys matched case-insensitively. The generic and
 * object overloads share one dictionary, and TryRemove drops an entry so that the next request
 * runs its factory again.
 */
using System.Collections.Concurrent;

namespace Calteto.Repository
{
    public sealed class KeyedServiceCache<T> : IKeyedServiceCache<T>, IKeyedServiceCache
        where T : class
    {
        private readonly ConcurrentDictionary<string, Lazy<T>> _items
            = new(StringComparer.OrdinalIgnoreCase);

        public T GetOrCreate(string key, Func<T> factory)
        {
            ArgumentException.ThrowIfNullOrEmpty(key);
            ArgumentNullException.ThrowIfNull(factory);

            // GetOrAdd may build a spare Lazy under a race, but only the stored one is read, and
            // ExecutionAndPublication runs its factory once. An exception it throws stays cached
            // for that key until TryRemove.
            var lazy = _items.GetOrAdd(key, _ => new Lazy<T>(
                factory,
                LazyThreadSafetyMode.ExecutionAndPublication));

            return lazy.Value;
        }

        /// <summary>
        /// implements IKeyedServiceCache
        /// </summary>
        public object GetOrCreate(string key, Func<object> factory)
        {
            var lazy = _items.GetOrAdd(key, _ => new Lazy<T>(
                () =>
                {
                    var created = factory();

                    // The type check runs inside the Lazy, so a wrong type throws on first read,
                    // and for a key already present this factory is never called.
                    if (created is not T typed)
                    {
                        throw new InvalidCastException(
                            $"The factory for key '{key}' returned an object of type " +
                            $"'{created?.GetType().FullName ?? "null"}', which cannot be cast " +
                            $"to the expected type '{typeof(T).FullName}'.");
                    }

                    return typed;
                },
                LazyThreadSafetyMode.ExecutionAndPublication));

            return lazy.Value;
        }

        public bool TryRemove(string key)
        {
            return !string.IsNullOrEmpty(key) && _items.TryRemove(key, out _);
        }
    }
}
