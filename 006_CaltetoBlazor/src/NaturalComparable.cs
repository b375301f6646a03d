/*
 * Makes any value sortable through ObjectNaturalComparer: another wrapper is unwrapped, and
 * anything else is compared as its string. A wrapped non-string therefore sorts before every
 * string and ties with other wrapped non-strings.
 */
using System;
using Calteto.Tools;

namespace Calteto.Blazor;

public class NaturalComparable : IComparable
{
    private object _value;
    private static ObjectNaturalComparer _comparer = new ObjectNaturalComparer();
    public NaturalComparable(object value)
    {
        _value = value;
    }
    public int CompareTo(object? obj)
    {
        return obj switch
        {
            NaturalComparable comparable => _comparer.Compare(_value, comparable._value),
            string strObj => _comparer.Compare(_value, strObj),
            object other => _comparer.Compare(_value, other.ToString()),
        };
    }
}
