/*
 * Wraps values so that sort code can compare them through NumericSorter. NumericComparable holds a
 * value, NumericPropertyComparable reads a property of its object, and each unwraps the other kind
 * before comparing.
 */
using System;
using System.Numerics;
using Calteto.Repository;

namespace Calteto.Blazor;

public class NumericComparable(object value) : IComparable
{
    private object? _value = value;
    private NumericSorter _comparer = new();
    public object? Value => _value;
    public int CompareTo(object? obj)
    {
        if (obj is NumericComparable nc)
        {
            return _comparer.Compare(_value, nc._value);
        }
        else if (obj is NumericPropertyComparable npc)
        {
            return _comparer.Compare(_value, npc.PropertyValue);
        }
        else
        {
            // Any other argument, null included, is passed to NumericSorter unchanged.
            return _comparer.Compare(_value, obj);
        }
    }
}
public class NumericPropertyComparable(object? value, string property) : IComparable
{
    private object? _value = value;
    private string _property = property;
    private NumericSorter _comparer = new();
    /// <summary>
    /// Read anew on every call, so comparisons see the current property value.
    /// </summary>
    public object? PropertyValue => _value?.GetProperty(_property);
    public int CompareTo(object? obj)
    {
        if (obj is NumericComparable nc)
        {
            return _comparer.Compare(PropertyValue, nc.Value);
        }
        else if (obj is NumericPropertyComparable npc)
        {
            return _comparer.Compare(PropertyValue, npc.PropertyValue);
        }
        else
        {
            return _comparer.Compare(PropertyValue, obj);
        }
    }
}
