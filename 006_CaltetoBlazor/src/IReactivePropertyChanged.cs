/*
 * Reports property changes as an observable of source-and-name pairs.
 */
using System;

namespace Calteto.Blazor
{
    public interface IReactivePropertyChanged
    {
        IObservable<(object source, string prop)> PropertyChanged { get; }
    }
}
