/*
 * Sequence extension methods: a zip that runs to the end of the longer input, plus select and
 * filter helpers that tolerate null sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Tools;

public static class LinqExtensions
{
    /// <summary>
    /// Unlike Enumerable.Zip, keeps going until both inputs end and passes default for the
    /// exhausted side. For example, [1, 2, 3] with ["a"] calls Action with (1, a), (2, null) and
    /// (3, null). Null inputs count as empty, and results are produced lazily as the caller
    /// enumerates.
    /// </summary>
    public static IEnumerable<TResult> ZipAdv<TFirst, TSecond, TResult>(
        this IEnumerable<TFirst> first, IEnumerable<TSecond> second,
        Func<TFirst, TSecond, TResult> Action)
    {
        if (first == null)
            first = Enumerable.Empty<TFirst>();
        if (second == null)
            second = Enumerable.Empty<TSecond>();

        var torx = first.GetEnumerator();
        var tory = second.GetEnumerator();

        // Both enumerators advance together each round, so Action must cope with default values
        // whenever the inputs differ in length.
        bool moreFirst = torx.MoveNext(), moreSecond = tory.MoveNext();
        while (moreFirst || moreSecond)
        {
            var input1 = moreFirst ? torx.Current : default(TFirst);
            var input2 = moreSecond ? tory.Current : default(TSecond);
            yield return Action(input1, input2);
            moreFirst = torx.MoveNext();
            moreSecond = tory.MoveNext();
        }
    }

    /// <summary>
    /// notnull selector
    /// </summary>
    public static IEnumerable<K> SelectNN<T, K>(this IEnumerable<T> source, Func<T, K> transform)
        => (source != null) ? source.Select(transform).NotNull() : Enumerable.Empty<K>();

    /// <summary>
    /// NotNull filter and select
    /// </summary>
    public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source)
        => (source != null) ? source.Where(item => item != null).Select(item => item) : Enumerable.Empty<T>();

}
