/*
 * Extension helpers that use dictionaries as get-or-create stores, as multimaps of collections, or
 * as upsert targets, plus small stack and async sequence helpers. Each lookup checks ContainsKey
 * first, so a missing key gives a default or a new entry instead of an exception. When the key
 * already exists, the upsert variants keep the stored object and pass it to Mapper along with the
 * incoming value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Calteto.Tools
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Treats the dictionary as a multimap. The first item for a key creates and stores an
        /// empty TList, and later items append to that same collection. For example, adding x and
        /// then y under key k leaves dict[k] holding [x, y].
        /// </summary>
        public static void AddItem<TKey, TList, TItem>(this IDictionary<TKey, TList> dict, TKey key, TItem item)
            where TList : ICollection<TItem>, new()
        {
            if (!dict.ContainsKey(key))
                dict.Add(key, new TList());

            dict[key].Add(item);
        }

        /// <summary>
        /// Removes one occurrence of item. A missing key or a null collection is a no-op, and a
        /// collection emptied this way stays in the dictionary.
        /// </summary>
        public static void RemoveItem<TKey, TList, TItem>(this IDictionary<TKey, TList> dict, TKey key, TItem item)
                    where TList : ICollection<TItem>, new()
        {
            if (dict.ContainsKey(key))
            {
                var list = dict[key];
                if (list is not null && list.Contains(item))
                    list.Remove(item);
            }
        }

        /// <summary>
        /// Inserts or replaces, so repeating a key overwrites the value instead of throwing as Add
        /// would.
        /// </summary>
        public static void SafeAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if (dict.ContainsKey(key))
                dict[key] = value;
            else
                dict.Add(key, value);
        }

        /// <summary>
        /// Awaits the predicate on one item at a time, in order, and stops at the first true
        /// result. Later items are never tested, and no match gives default(T).
        /// </summary>
        public static async Task<T> FirstOrDefaultAsync<T>(this IEnumerable<T> items, Func<T, Task<bool>> test)
        {
            foreach (T item in items)
            {
                if (await test(item) == true)
                    return item;
            }
            return default;
        }

        /// <summary>
        /// Awaits each test before starting the next and keeps the matches in source order.
        /// </summary>
        public static async Task<IEnumerable<T>> WhereAsync<T>(this IEnumerable<T> items, Func<T, Task<bool>> test)
        {
            var res = new List<T>();
            foreach (T item in items)
            {
                if (await test(item) == true)
                    res.Add(item);
            }
            return res;
        }

        private static object upsertlock = new();

        /// <summary>
        /// If the key exists, the stored instance stays in place and goes to Mapper.Map as the
        /// second argument, with the incoming value first. If the key is absent, the incoming
        /// object itself is stored.
        /// </summary>
        public static void SafeUpsert<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue from)
        {
            if (dict.ContainsKey(key))
            {
                var ptr = dict[key];
                Mapper.Map(from, ptr);
            }
            else
                dict.Add(key, from);
        }

        public static void SafeJsonUpsert<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue from)
        {
            if (dict.ContainsKey(key))
            {
                var ptr = dict[key];
                Mapper.JsonMap(from, ptr);
            }
            else
                dict.Add(key, from);
        }

        /// <summary>
        /// An absent key is ignored, not added.
        /// </summary>
        public static void SafeUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue from)
        {
            if (dict.ContainsKey(key))
            {
                var ptr = dict[key];
                Mapper.Map(from, ptr);
            }
        }

        /// <summary>
        /// An empty stack gives default(T), which looks the same as a stored default value.
        /// </summary>
        public static T TryPeek<T>(this Stack<T> stack)
        {
            if (stack.Count > 0)
                return stack.Peek();
            return default;
        }

        public static T TryPop<T>(this Stack<T> stack)
        {
            if (stack.Count > 0)
                return stack.Pop();
            return default;
        }


        private static void UpdateRef<TValue>(ref TValue ptr, TValue newVal) where TValue : class
        {
            ptr = newVal;
        }

        /// <summary>
        /// A null key returns default before ContainsKey, which would throw for Dictionary.
        /// </summary>
        public static TValue SafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            if (key is not null)
                if (dict.ContainsKey(key))
                    return dict[key];
            return default;
        }

        public static void SafeRemove<TKey, TItem>(this IDictionary<TKey, TItem> dict, TKey key)
        {
            if (dict == null) return;
            if (dict.ContainsKey(key))
                dict.Remove(key);
        }


        /// <summary>
        /// For a missing key, stores a new empty TList and returns that same instance, so later
        /// changes to it show through the dictionary.
        /// </summary>
        public static TList Items<TKey, TList>(this IDictionary<TKey, TList> dict, TKey key)
            where TList : IEnumerable, new()
        {
            if (!dict.ContainsKey(key))
                dict.Add(key, new TList());
            return dict[key];
        }


        public static Dictionary<TKey, TSource> ToSafeDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.ToSafeDictionary(keySelector, (TSource item) => item);
        }

        /// <summary>
        /// Unlike Enumerable.ToDictionary, this does not throw on duplicate keys: the indexer lets
        /// a later item overwrite an earlier one. With keys a, b, a, key a maps to the third item.
        /// </summary>
        public static Dictionary<TKey, TElement> ToSafeDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }
            if (elementSelector == null)
            {
                throw new ArgumentNullException("elementSelector");
            }
            Dictionary<TKey, TElement> dictionary = new();
            foreach (TSource item in source)
            {
                // Dictionary cannot hold a null key, so a null key throws here.
                TKey key = keySelector(item) ?? throw new ArgumentNullException("key");

                dictionary[key] = elementSelector(item);
            }
            return dictionary;
        }
    }
}
