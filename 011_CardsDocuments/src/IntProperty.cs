using System;
using Calteto.Documents;

namespace Cards.Documents;

/// <summary>
/// Where desired, use this class to replace a string or number field with a sub-document
/// holding an int, with implicit conversions to and from int, decimal and string.
/// </summary>
public class IntProperty : SubDocument, IComparable<IntProperty>
{
    int _value;

    public int Value { get => _value; set => Set(ref _value, value); }

    public int CompareTo(IntProperty other)
    {
        var v = Value;
        // A null other counts as 0: Value 3 against null gives 1.
        return v.CompareTo(other?.Value ?? 0);
    }

    public static implicit operator IntProperty(int val)
    {
        return new IntProperty { Value = val };
    }

    public static implicit operator int(IntProperty val)
    {
        // Null converts to 0; the string conversion gives an empty string.
        return val?.Value ?? 0;
    }

    public static implicit operator IntProperty(decimal val)
    {
        // Truncates toward zero: 2.9m becomes 2 and -2.9m becomes -2; a value outside the int
        // range throws OverflowException.
        return new IntProperty { Value = (int)val };
    }

    public static implicit operator decimal(IntProperty val)
    {
        return val?.Value ?? 0.0m;
    }

    public static implicit operator IntProperty(string val)
    {
        // Null, non-numeric or out-of-range text gives 0; parsing uses the current culture.
        if (int.TryParse(val, out var i))
            return new IntProperty { Value = i };
        return new IntProperty { Value = 0 };
    }

    public static implicit operator string(IntProperty val)
    {
        return val?.Value.ToString()??string.Empty;
    }

}
