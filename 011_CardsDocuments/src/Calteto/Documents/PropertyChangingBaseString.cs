/*
 * Adds PropertyChanging, raised before the field is written and carrying the incoming value, so
 * handlers can still read the old value from the object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Calteto.Documents
{
    public class PropertyChangingBase :PropertyChangedBase, INotifyPropertyChanging
    {
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void RaisePropertyChanging(object value,
            [System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanging?.Invoke(this, new ValuePropertyChangingEventArgs(property, value));
        }


        /// <summary>
        /// The base callback overload calls this virtual Set, so it also raises PropertyChanging;
        /// the order is always Changing, assignment, Changed.
        /// </summary>
        protected override bool Set<T>(ref T field, T value,
          [System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            RaisePropertyChanging(value, property);
            field = value;
            RaisePropertyChanged(property);
            return true;
        }


    }


    public class ValuePropertyChangingEventArgs : PropertyChangingEventArgs
    {
        public ValuePropertyChangingEventArgs(string propertyName, object newValue)
            : base(propertyName)
        {
            NewValue = newValue;
        }

        /// <summary>
        /// Proposed value, boxed as object.
        /// </summary>
        public object NewValue { get; }
    }

    
}
