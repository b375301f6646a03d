/*
 * Watches any number of change-notifying objects for one named property and invokes the
 * PropertyChanged callback with the sender when it changes. Each watched object keeps its
 * IDisposable subscription, so UnWatch can end it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cards.Documents.Tools;

public class PropertyChangedWatcher
{
    Dictionary<INotifyPropertyChanged, IDisposable> items = [];
    string _prop;
    public Action<object>? PropertyChanged;

    public PropertyChangedWatcher(string property)
    {
        _prop = property;
    }

    public void Watch(object obj)
    {
        if(obj is INotifyPropertyChanged inpc)
        {
            // Dropping any existing subscription first keeps Dictionary.Add from throwing when the
            // same object is watched twice.
            UnWatch(inpc);
            var handler = inpc.AddHandler<PropertyChangedEventArgs>(OnPropertyChanged);
            items.Add(inpc, handler);
        }
    }

    public void UnWatch(object obj)
    {
        if(obj is INotifyPropertyChanged inpc && items.ContainsKey(inpc))
        {
            items[inpc].Dispose();
            items.Remove(inpc);
        }
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == _prop)
        {
            PropertyChanged?.Invoke(sender!);
        }
    }
}
