/*
 * Binds an observable list of documents to a parent document and property name, and lets the list
 * pose as a document: its Id comes from the parent, and it keeps a set of repositories and a
 * change stream. The insert, remove and clear overrides pass the parent on to sub-documents. They
 * ask the parent to save with a path such as "Lines.Insert[2]", record a DocumentChange, and
 * subscribe to or unsubscribe from each item's PropertyChanged so that item edits show up as
 * Update changes. The serializer callbacks switch tracking off while loading and then clear
 * NeedsSaving.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public partial class ObservableDocumentCollection<T> : ObservableCollection<T>, IDocumentCollection<T>
    where T : class, IDocument
{
    public void StartMapping()
    {
        IsMapping = true;
    }

    public void EndMapping()
    {
        IsMapping = false;
    }

    public IDocument GetParentDoc()
    {
        return _parentDoc;
    }

    public virtual void SetParentDoc(IDocument value, [CallerMemberName] string? prop = null, string? watchProp = null)
    {
        _parentProp = prop;
        _parentDoc = value;
        _watchProp = watchProp;
    }

    /// <summary>
    /// Builds a new snapshot on each read.
    /// </summary>
    [JsonIgnore] public ParentInfo ParentInfo => new(_parentDoc, _parentProp, _watchProp);

    [JsonIgnore]
    public string? property
    {
        get => _parentProp; // for compatibility purposes
        set => _parentProp = value;
    }


    [JsonIgnore] public string? Id
    {
        get => _parentDoc?.Id;
        // Setting the Id is refused, because it is taken from the parent.
        set => throw new NotSupportedException();
    }


    /// <summary>
    /// Yields the generic type name "List`1" whatever T is.
    /// </summary>
    [JsonIgnore] public string _type => typeof(List<T>).Name;

    [JsonIgnore] public bool IsDeserializing => _parentDoc?.IsDeserializing ?? false;

    /// <summary>
    /// Reads always return empty, and writes are discarded.
    /// </summary>
    public string? ETag { get => string.Empty; set { } }

    [JsonIgnore]
    public IEnumerable<string> Repositories => _repositories.AsEnumerable();


    public void AddRepository(string repositoryId)
    {
        _repositories.SafeAdd(repositoryId);
    }

    public void RemoveRepository(string repositoryId)
    {
        _repositories.SafeRemove(repositoryId);
    }

    public void ClearRepositories()
    {
        _repositories.Clear();
    }
    public event PropertyChangingEventHandler? PropertyChanging;


    public IObservable<DocumentChange> Changes()
    {
        return docChanges.AsObservable();
    }

    public IEnumerable<DocumentChange> CurrentChanges()
    {
        return docChanges.CurrentChanges;
    }

    public void ProcessChange(string property, object? oldValue, object? newValue, DocumentChangeAction action, int index)
    {
        // Records nothing unless this collection is itself an IDocument.
        var parent = this as IDocument;
        if (parent == null) return;

        var change = new DocumentChange(parent, property, oldValue, newValue, action, index);
        docChanges.Add(change);
    }

    public void AcceptChanges()
    {
        NeedsSaving = false;
    }

    public void DisableTracking()
    {
        _trackChanges = false;
    }

    public void EnableTracking()
    {
        _trackChanges = true;
    }

    public bool HasChanges()
    {
        return NeedsSaving;
    }

    /// <summary>
    /// Takes a snapshot before clearing, because afterwards the items are gone. Clearing three
    /// items records Remove changes at 0, 1 and 2, and unless deserializing it sends three
    /// "prop.Remove[*]" save requests.
    /// </summary>
    protected override void ClearItems()
    {
        var oldItems = this.ToList();
        base.ClearItems();
        for (var index = 0; index < oldItems.Count; index++)
        {
            var item = oldItems[index];

            if (!IsDeserializing) RequestSave("Remove[*]");
            ProcessChange("Remove", item, null, DocumentChangeAction.Remove, index);
            UnWatchItem(item); // omg, I forgot this... Leading to a memory leak :-(
        }
    }

    public bool CanInsert(T item)
    {
        // Compares by Id. InsertItem does not call this, so callers must check first.
        return !this.Any(t => t.Id == item.Id);
    }

    protected override void InsertItem(int index, T item)
    {
        // The sub-document gets this collection's parent and property, not the collection itself.
        if (item is ISubDocument subDocument)
            subDocument.SetParentDoc(_parentDoc, _parentProp); // !!! overwrites parent of a nested sub-document !!!
        base.InsertItem(index, item);
        if (!IsDeserializing)
            RequestSave($"Insert[{index}]");
        ProcessChange("Insert", null, item, DocumentChangeAction.Insert, index);

        WatchItem(item);
    }

    private void WatchItem(T item)
    {
        if (item is IDocument doc) doc.PropertyChanged += ItemPropertyChanged;
    }

    private void UnWatchItem(T item)
    {
        if (item is INotifyPropertyChanged doc) doc.PropertyChanged -= ItemPropertyChanged;
    }

    /// <summary>
    /// Old value is always null and the index is always 0, whatever the item's position. The new
    /// value is read from the sender by the property name.
    /// </summary>
    private void ItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        ProcessChange(e.PropertyName!, null, sender.GetPropertyValue(e.PropertyName), DocumentChangeAction.Update, 0);
    }

    protected override void RemoveItem(int index)
    {
        // Captured before removal, because afterwards the index no longer points to it.
        var oldItem = this[index];
        base.RemoveItem(index);
        if (oldItem is ISubDocument subDocument)
            subDocument.SetParentDoc(null, null); // get rid of reference
        // Unlike insert, this runs whether or not deserialization is under way.
        RequestSave($"Remove[{index}]");
        ProcessChange("Remove", oldItem, null, DocumentChangeAction.Remove, index);

        UnWatchItem(oldItem);
    }


    [OnDeserializing]
    private void OnDeserializingMethod(StreamingContext context)
    {
        // Newtonsoft calls these around deserialization, so items loaded in between do not count
        // as edits.
        DisableTracking();
    }

    [OnDeserialized]
    private void OnDeserializedMethod(StreamingContext context)
    {
        // Marks the freshly loaded contents as saved.
        AcceptChanges();
        EnableTracking();
    }

    public IEnumerable<IDocument> GetMySubDocuments()
    {
        foreach (var d in this) yield return d;
    }


    /// <summary>
    /// Prefixes the property path with the parent property, e.g. "Lines" and "Remove[1]" become
    /// "Lines.Remove[1]". Without a parent, nothing happens.
    /// </summary>
    public void RequestSave(string property)
    {
        var parent = GetParentDoc();
        if (parent != null)
            parent.RequestSave(_parentProp + "." + property);
    }
}
