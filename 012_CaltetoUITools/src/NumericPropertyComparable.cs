/*
 * Like NumericComparable, but the compared value is a named property read from the wrapped object,
 * so rows can be ordered by one of their members through NumericSorter. A wrapper of either type
 * on the other side is unwrapped before comparing.
 */
using System;
using System.Windows.Controls;
using Calteto.Repository;
using Calteto.Tools;

namespace Calteto.UI.Tools
{
    public class NumericPropertyComparable : IComparable
    {
        private object _value;
        private string _property;
        private NumericSorter _comparer;

        public NumericPropertyComparable(object value, string property)
        {
            this._value = value;
            this._property = property;
            this._comparer = new NumericSorter();
        }

        public object PropertyValue
        {
            // Read again on every access through the GetProperty extension; a null wrapped object
            // yields null without a lookup.
            get { return this._value?.GetProperty(this._property); }
        }

        public int CompareTo(object obj)
        {
            NumericComparable tobj = obj as NumericComparable;
            if (tobj != null)
            {
                return this._comparer.Compare(this.PropertyValue, tobj.Value);
            }
            NumericPropertyComparable _tobj = obj as NumericPropertyComparable;
            if (_tobj != null)
            {
                return this._comparer.Compare(this.PropertyValue, _tobj.PropertyValue);
            }
            return this._comparer.Compare(this.PropertyValue, obj);
        }
    }
}
