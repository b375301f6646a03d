/*
 * Base for change-notifying objects: property setters call Set, which stores a new value only when
 * it differs by the type's default equality, then raises PropertyChanged with the caller's member
 * name. A callback overload runs extra work after a successful change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Calteto.Tools;

namespace Calteto.Documents;

public class PropertyChangedBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void RaisePropertyChanged(
        [System.Runtime.CompilerServices.CallerMemberName] string property = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    protected virtual bool Set<T>(ref T field, T value,
        [System.Runtime.CompilerServices.CallerMemberName] string property = null)
    {
        // Equal values, including two nulls, change nothing and raise no event.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        RaisePropertyChanged(property);
        return true;
    }

    protected virtual bool Set<T>(ref T field, T value, Action<string, T> AfterChange,
        [System.Runtime.CompilerServices.CallerMemberName] string property = null)
    {
        if (Set(ref field, value, property))
        {
            AfterChange(property, field);
            return true;
        }

        return false;
    }
}
