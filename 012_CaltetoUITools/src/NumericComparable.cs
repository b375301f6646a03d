/*
 * Wraps a value as an IComparable that orders through NumericSorter, so numbers and strings can be
 * sorted together. Against a NumericPropertyComparable it uses that object's property value, and
 * any other object is compared directly.
 */
using System;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class NumericComparable : IComparable
    {
        private object _value;
        private NumericSorter _comparer;

        public NumericComparable(object value)
        {
            this._value = value;
            this._comparer = new NumericSorter();
        }

        public object Value
        {
            get { return _value; }
        }

        public int CompareTo(object obj)
        {
            // Both wrapper types are unwrapped first, so the sorter sees raw values on both sides
            // and not the wrappers.
            NumericComparable tobj = obj as NumericComparable;
            if (tobj != null)
            {
                return this._comparer.Compare(this._value, tobj._value);
            }
            NumericPropertyComparable _tobj = obj as NumericPropertyComparable;
            if (_tobj != null)
            {
                return this._comparer.Compare(this._value, _tobj.PropertyValue);
            }
            return this._comparer.Compare(this._value, obj);
        }
    }
}
