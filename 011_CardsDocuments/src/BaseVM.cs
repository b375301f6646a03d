/*
 * A view model that wraps one change-notifying document. It re-raises the document's
 * PropertyChanging and PropertyChanged events as its own, and gives subclasses per-property hooks
 * that receive the locator. SetDocument swaps the wrapped document: it detaches handlers from the
 * old one, attaches them to the new one, then calls DocumentChanged. Dispose detaches from the
 * current document. SetLocator can replace the locator at any time, and later hooks see the new
 * one.
 */
using System;
using System.ComponentModel;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

public class BaseVM<T> : PropertyChangingBase, IDisposable, IHaveLocator
    where T : INotifyPropertyChanging, INotifyPropertyChanged, IDocument
{
    private T _doc = default!;
    private ILocator _loc;

    /// <summary>
    /// Chains to the locator constructor first, so Locator is already set when SetDocument calls
    /// DocumentChanged.
    /// </summary>
    public BaseVM(T doc, ILocator loc) : this(loc)
    {
        this.SetDocument(doc);
    }

    public BaseVM(ILocator loc)
    {
        _loc = loc;
    }

    public T doc { get { return _doc; } }

    public IDocument Document => _doc;

    public void SetDocument(T document)
    {
        var tmp = _doc;
        // Handlers are moved only when Set reports a change, so assigning the same document twice
        // does not subscribe twice.
        if (Set(ref _doc, document, nameof(SetDocument)))
        {
            UnSetDocument(tmp);
            _doc?.AddGlobalPropertyChanged(Pc_PropertyChanged);
            _doc?.AddGlobalPropertyChanging(Pc_PropertyChanging);
            DocumentChanged();
        }
    }

    /// <summary>
    /// Override point, called after each swap once the new document's handlers are attached.
    /// </summary>
    protected virtual void DocumentChanged()
    {
    }

    public K? AdditionalData<K>(string prop)
    {
        if (_doc is null) return default;
        return _doc.AdditionalData<K>(prop);
    }

    public string AdditionalStringData(string prop)
    {
        if (_doc is null) return string.Empty;

        return _doc.AdditionalStringData(prop);

    }

    private void UnSetDocument(T doc)
    {
        if (doc is null) return;

        doc.RemoveGlobalPropertyChanged(Pc_PropertyChanged);
        doc.RemoveGlobalPropertyChanging(Pc_PropertyChanging);
    }

    /// <summary>
    /// The setter discards its value, so Id always reads through to the document.
    /// </summary>
    public virtual string Id { get => doc.Id; set { } } 
    public ILocator Locator => _loc;

    public DateTime? createdOn { get => doc!.createdOn; set { doc!.createdOn = value; } }
    public string ETag { get => doc!.ETag; set { doc!.ETag = value; } }
    public DateTime timestamp { get => doc!.timestamp; set { doc!.timestamp = value; } }

    protected virtual Action<ILocator>? PropertyChangedAction(string property)
    {
        return null;
    }

    protected virtual Action<ILocator, object?>? PropertyChangingAction(string property, object? newvalue)
    {
        return null;
    }

    private void Pc_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The subclass hook runs before listeners of this view model are told, under the same
        // property name.
        OnDocPropertyChanged(e.PropertyName!);
        RaisePropertyChanged(e.PropertyName!);
    }

    private void Pc_PropertyChanging(object? sender, PropertyChangingEventArgs e)
    {
        // When the document's args carry the incoming value, it goes to the hook; otherwise the
        // hook gets null.
        if (e is ValuePropertyChangingEventArgs ve) OnDocPropertyChanging(e.PropertyName!, ve.NewValue);
        else OnDocPropertyChanging(e.PropertyName!);
        RaisePropertyChanging(e.PropertyName!, nameof(Pc_PropertyChanging));
    }

    protected virtual void OnDocPropertyChanged(string property)
    {
        PropertyChangedAction(property)?.Invoke(this.Locator);
    }

    protected virtual void OnDocPropertyChanging(string property, object? value = null)
    {
        PropertyChangingAction(property, value)?.Invoke(this.Locator, value);
    }

    public virtual void Dispose()
    {
        _doc?.RemoveGlobalPropertyChanged(Pc_PropertyChanged);
        _doc?.RemoveGlobalPropertyChanging(Pc_PropertyChanging);
    }

    public void SetLocator(ILocator locator)
    {
        _loc = locator;
    }
}
