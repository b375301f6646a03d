/*
 * Wraps a HistoryCollection<T> so that it can serve as a document collection, passing document,
 * change-tracking and list members straight through to it. It also records history automatically:
 * once it is attached to a parent document with a watch property, it listens to the parent's
 * PropertyChanged and appends that property's new value through AddNew. The constructor subscribes
 * to the collection's ParentInfoChanged, so any later re-parenting of the wrapped collection runs
 * SetParentDoc again. At most one parent subscription is held at a time, because SetParentDoc
 * removes the previous handler before it adds a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Calteto.Repository;

namespace Cards.Documents {
    public class HistoryCollectionVM<T> : IDocumentCollection<History<T>> where T : class, IDocument {
        public event PropertyChangedEventHandler? PropertyChanged;
        public event PropertyChangingEventHandler? PropertyChanging;
        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        /// <summary>
        /// Passed to AddNew by the watch handler, so recorded entries take their date and user from
        /// this locator.
        /// </summary>
        private readonly ILocator _loc;
        private readonly HistoryCollection<T> _collection;
        /// <summary>
        /// The parent and the handler are stored together so that the exact same delegate can be
        /// unsubscribed later.
        /// </summary>
        private INotifyPropertyChanged? _watchedParent;
        private PropertyChangedEventHandler? _watchHandler;

        public ParentInfo ParentInfo => _collection.ParentInfo;
        public string Id { get => _collection.Id; set => _collection.Id = value; }

        public string docType => _collection.docType;
        public bool IsDeserializing => _collection.IsDeserializing;
        public string? ETag { get => _collection.ETag; set => _collection.ETag = value; }
        public DateTime? createdOn { get => _collection.createdOn; set => _collection.createdOn = value; }
        public DateTime timestamp { get => _collection.timestamp; set => _collection.timestamp = value; }
        public IEnumerable<string> Repositories => _collection.Repositories;
        public bool IsMapping => _collection.IsMapping;

        IDocument doc => _collection;

        public bool? IsNew {
            get => doc.IsNew;
            set => doc.IsNew = value;
        }
        public int Count => _collection.Count;
        //never used but are required for interfaces
        public object SyncRoot => ((System.Collections.ICollection)_collection).SyncRoot;
        public bool IsFixedSize => ((System.Collections.IList)_collection).IsFixedSize;
        public bool IsReadOnly => ((System.Collections.IList)_collection).IsReadOnly;
        public bool IsSynchronized => ((System.Collections.ICollection)_collection).IsSynchronized;
        /// <summary>
        /// The getter returns the entry boxed as object. The setter drops the value, so writing
        /// through the indexer has no effect.
        /// </summary>
        public object? this[int index] {
            get => _collection[index];
            set { }
        }
        /// <summary>
        /// Because the wrapper subscribes here, parent info that is set on the collection after
        /// construction still reaches SetParentDoc.
        /// </summary>
        public HistoryCollectionVM(HistoryCollection<T> collection, ILocator loc) {
            _loc = loc;
            _collection = collection;
            _collection.ParentInfoChanged += _collection_ParentInfoChanged;
        }
        private void _collection_ParentInfoChanged(ParentInfo info) {
            SetParentDoc(info.Parent, info.Property, info.WatchProperty);
        }
        /// <summary>
        /// The old subscription is always removed first. A new one is made only when watchProp is
        /// given and the parent actually has that property, so calling with a null watchProp just
        /// stops watching.
        /// </summary>
        public void SetParentDoc(IDocument doc,
            [System.Runtime.CompilerServices.CallerMemberName] string prop = null, string watchProp = null) {
            var old = _watchedParent;
            if (old != null && _watchHandler != null) {
                old.PropertyChanged -= _watchHandler;
            }
            _watchedParent = null;
            _watchHandler = null;
            // When watchProp is non-null, doc must be non-null, because doc.Property is called on
            // it.
            if (watchProp != null && doc.Property(watchProp) != null) {
                _watchHandler = (s, e) => {
                    // Changes are recorded only while the parent reports IsLoaded() and only for
                    // the watched property name. Other property changes on the same parent are
                    // ignored.
                    if (((IDocumentBase)doc).IsLoaded() && e.PropertyName == watchProp) {
                        // The value is converted with as, so a null value or a value of another
                        // type is skipped rather than recorded.
                        var v = doc.GetProperty(watchProp) as T;
                        if (v != null) {
                            // Uses the quantity-1 overload. An unchanged status is still dropped
                            // by AddNew's comparison with the last entry.
                            _collection.AddNew(v, _loc);
                        }
                    }
                };
                // Assumes the parent implements INotifyPropertyChanged. If it does not, the cast
                // throws InvalidCastException.
                _watchedParent = (INotifyPropertyChanged)doc;
                _watchedParent.PropertyChanged += _watchHandler;
            }
        }
        public IDocument GetParentDoc() => _collection.GetParentDoc();
        public void AddRepository(string repid) => _collection.AddRepository(repid);
        public void RemoveRepository(string repid) => _collection.RemoveRepository(repid);
        public void ClearRepositories() => _collection.ClearRepositories();
        public void StartMapping() => ((IDocumentBase)doc).StartMapping();
        public void EndMapping() => ((IDocumentBase)doc).EndMapping();
        public IEnumerable<ISubDocument> GetMySubDocuments() => _collection.GetMySubDocuments();
        public void RequestSave(string property) => _collection.RequestSave(property);
        public void ProcessChange(string property, object? oldValue, object? newValue, DocumentChangeAction action, int index) => _collection.ProcessChange(property, oldValue, newValue, action, index);
        public IObservable<DocumentChange> Changes() => _collection.Changes();
        public IEnumerable<DocumentChange> CurrentChanges() => _collection.CurrentChanges();
        public bool HasChanges() => _collection.HasChanges();
        public void AcceptChanges() => _collection.AcceptChanges();
        public void DisableTracking() => _collection.DisableTracking();
        public void EnableTracking() => _collection.EnableTracking();
        /// <summary>
        /// Returns the new entry's index. A value that is not a History&lt;T&gt; is not added, and
        /// the method returns -1.
        /// </summary>
        public int Add(object? value) {
            if (value is History<T> doc) {
                _collection.Add(doc);
                return _collection.IndexOf(doc);
            }
            return -1;
        }
        public void Clear() {
            _collection.Clear();
        }
        public bool Contains(object? value) {
            if (value is History<T> doc) {
                return _collection.Contains(doc);
            }
            return false;
        }
        public int IndexOf(object? value) {
            if (value is History<T> doc) {
                return _collection.IndexOf(doc);
            }
            return -1;
        }

        /// <summary>
        /// Unlike Add and Remove, this casts directly, so a value of the wrong type throws
        /// InvalidCastException instead of being ignored.
        /// </summary>
        public void Insert(int index, object? value) {
            _collection.Insert(index, (History<T>)value);
        }
        public void Remove(object? value) {
            if (value is History<T> doc) {
                _collection.Remove(doc);
            }
        }
        /// <summary>
        /// An out-of-range index is ignored rather than throwing.
        /// </summary>
        public void RemoveAt(int index) {
            if (index >= 0 && index < _collection.Count) {
                _collection.RemoveAt(index);
            }
        }
        /// <summary>
        /// Only a History&lt;T&gt;[] array is accepted. Any other array type throws
        /// ArgumentException.
        /// </summary>
        public void CopyTo(Array array, int index) {
            if (array is History<T>[] sum) {
                _collection.CopyTo(sum, index);
            } else {
                throw new ArgumentException("Invalid array type");
            }
        }
        /// <summary>
        /// The non-generic enumerator is the collection's own generic enumerator, so both ways of
        /// iterating see the same entries.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<History<T>> GetEnumerator() => _collection.GetEnumerator();

        public T1? AdditionalData<T1>(string prop) => _collection.AdditionalData<T1>(prop);
        public string? AdditionalStringData(string prop) => _collection.AdditionalStringData(prop);
    }
}
