using System;
using System.Collections;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class NaturalComparable : IComparable
    {
        public NaturalComparable(object value)
        {
            _value = value;
        }

        static ObjectNaturalComparer _comparer = new ObjectNaturalComparer();

        object _value;

        /// <summary>
        /// Wrapped values are compared with each other, strings directly, and other objects by
        /// their ToString. A null argument matches no arm, so the switch expression throws.
        /// </summary>
        public int CompareTo(object? obj) => obj switch
        {
            NaturalComparable other => _comparer.Compare(_value, other._value),
            string str => _comparer.Compare(_value, str),
            not null => _comparer.Compare(_value, obj.ToString()),
        };
    }

    public class ObjectNaturalComparer : IComparer
    {
        /// <summary>
        /// Only string pairs reach NaturalComparer. A non-string x yields -1 against a string y and
        /// 0 against a non-string y. A string x with a non-string y yields 1.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x is not string xstring)
            {
                return y is string ? -1 : 0;
            }
            if (y is not string ystring)
            {
                return 1;
            }
            return comp.Compare(xstring, ystring);
        }

        NaturalComparer comp = new NaturalComparer();
    }
}
