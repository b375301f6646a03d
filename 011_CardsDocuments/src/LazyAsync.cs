using System.Threading.Tasks;

namespace Cards.Documents;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// Provides a lazily populated value, fetched asynchronously and created on a per-instance basis.
/// </summary>
/// <typeparam name="T">The lazily populated value's type.</typeparam>
public class LazyAsync<T> : INotifyPropertyChanged {
    public LazyAsync(Task<T> task, Action<T> afterLoaded = null) {
        _task = task;
        _afterLoaded = afterLoaded;

        // Init is not awaited. The constructor returns at once, and Value stays default(T) until
        // the task completes.
        Init();
    }

    private async Task Init() {
        // Without ConfigureAwait this resumes on the captured synchronization context. Under a UI
        // context, PropertyChanged is therefore raised on that thread.
        Value = await _task;

        // Runs only after Value is assigned and any change notification has fired.
        _afterLoaded?.Invoke(Value);
    }

    private Task<T> _task;
    private T _value;
    private Action<T> _afterLoaded;
    public T Value { get => _value; set => Set(ref _value, value); }

    #region INotifyPropertyChanged implementation
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for a specified property.
    /// </summary>
    /// <param name="prop">The changed property's name.</param>
    private void RaisePropertyChanged(string prop) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
    }

    /// <summary>
    /// Sets a property and raises the <see cref="PropertyChanged"/> event for that property, only if the current and new
    /// values differ.
    /// </summary>
    /// <typeparam name="K">The type of the property.</typeparam>
    /// <param name="field">A reference to the field backing the property.</param>
    /// <param name="value">The new prospective value.</param>
    /// <param name="property">The name of the property.</param>
    /// <returns><c>true</c>, if the current and new values differed, and the <see cref="PropertyChanged"/> event was
    /// raised; false otherwise.</returns>
    protected virtual bool Set<K>(ref K field, K value, [CallerMemberName] string property = null) {
        // Uses object.Equals. Assigning an equal value, including default(T) when nothing was
        // loaded yet, raises no event.
        if (!Equals(field, value)) {
            field = value;
            RaisePropertyChanged(property);
            return true;
        }

        return false;
    }

    #endregion INotifyPropertyChanged implementation
}
