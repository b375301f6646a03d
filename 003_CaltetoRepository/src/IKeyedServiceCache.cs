/*
 * Keyed service cache: GetOrCreate returns a key's entry, using the factory as needed; entries can
 * be removed.
 */
using System;

namespace Calteto.Repository;

public interface IKeyedServiceCache<T> : IKeyedServiceCache
{
    T GetOrCreate(string key, Func<T> factory);
}
public interface IKeyedServiceCache
{
    object GetOrCreate(string key, Func<object> factory);
    bool TryRemove(string key);
}
