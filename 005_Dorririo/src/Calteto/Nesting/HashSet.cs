/*
 * Keeps a set of values in a dictionary keyed by each value's hash code and enumerates the stored
 * values. Building from a sequence keeps the first value for each hash, while Add keeps the
 * latest.
 */
using System.Collections;
using System.Collections.Generic;

namespace Calteto.Nesting;

public class HashSet<T> : IEnumerable<T>
{
    /// <summary>
    /// Changes only when a key is added or removed, so it matches the dictionary's entry count.
    /// </summary>
    private int count;

    private Dictionary<int, T> items;

    public HashSet()
    {
        items = new Dictionary<int, T>();
    }

    public HashSet(IEnumerable<T> items)
        : this()
    {
        foreach (T item in items)
        {
            InternalAdd(item, overwrite: false);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator()
    {
        return items.Values.GetEnumerator();
    }

    public bool Contains(T item)
    {
        // Matching uses the hash code alone and never calls Equals.
        int key = item.GetHashCode();
        return items.ContainsKey(key);
    }

    public void Add(T item)
    {
        InternalAdd(item, overwrite: true);
    }

    private void InternalAdd(T item, bool overwrite = false)
    {
        int key = item.GetHashCode();
        if (items.ContainsKey(key))
        {
            // A replacement leaves count unchanged because the key already exists.
            if (overwrite)
            {
                items[key] = item;
            }
        }
        else
        {
            items.Add(key, item);
            count++;
        }
    }

    public void Remove(T item)
    {
        int key = item.GetHashCode();
        if (items.ContainsKey(key))
        {
            items.Remove(key);
            count--;
        }
    }

    public int Count => count;
}
