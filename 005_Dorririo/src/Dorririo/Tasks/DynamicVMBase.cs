/*
 * Lets a view bind to a document through a view model that adds its own properties. A member the
 * view model declares is read normally. Any other name goes through TryGetMember and TrySetMember
 * to FastGetValue and FastSetValue, which look up a public property on the document's runtime
 * type. IDocument members pass straight to the wrapped document, and SetDocument replaces that
 * document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cards.Documents;
using Calteto.Repository;

namespace DorriRio.Tasks
{
    /// <summary>
    /// A view model over a document whose properties it exposes dynamically: a binding to a member
    /// the view model does not declare reads and writes the document's property of that name.
    /// Changes of the document are raised as changes of the view model. As an IDocumentVM it
    /// answers for the document: identity, repositories, mapping and change tracking are the
    /// document's own.
    /// </summary>
    public class DynamicVMBase<T> : DynamicObject, IDynamicVMBase<T>, INotifyPropertyChanged, IDocumentVM
        where T : class, IDocument
    {
        /// <summary>
        /// The wrapped document, replaced only by SetDocument; every forwarding member reads it at
        /// the time of the call.
        /// </summary>
        protected T _doc;
        private ILocator? _locator;

        public DynamicVMBase(T doc, IRepository rep)
        {
            _doc = doc;
            Repository = rep;
            // A document without INotifyPropertyChanged raises no change events through this view
            // model; one that has it has each change raised again with the same property name.
            if (doc is INotifyPropertyChanged changes)
                changes.PropertyChanged += (_, e) => OnPropertyChanged(e.PropertyName);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public IRepository Repository { get; }

        public string Id => _doc.Id;

        public T Document => _doc;

        /// <summary>This view model when it declares the property, otherwise the document.</summary>
        public object GetObjectForProperty(string property) =>
            GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance) != null ? this : _doc;

        public bool FastGetValue(string property, out object? value)
        {
            // The lookup uses the document's runtime type, so properties of a subclass of T are
            // found.
            var info = _doc.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
            value = info is { CanRead: true } ? info.GetValue(_doc) : null;
            // False, with a null value, when the document has no public readable property of that
            // name.
            return info is { CanRead: true };
        }

        public bool FastSetValue(string property, object? value)
        {
            var info = _doc.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
            // A missing or read-only property returns false and leaves the document unchanged.
            if (info is not { CanWrite: true }) return false;
            info.SetValue(_doc, value);
            return true;
        }

        /// <summary>
        /// Returning false lets the dynamic binder treat the member as missing.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object? result) => FastGetValue(binder.Name, out result);

        public override bool TrySetMember(SetMemberBinder binder, object? value) => FastSetValue(binder.Name, value);

        /// <summary>
        /// Lists the document's public properties, not those of the view model.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames() =>
            _doc.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name);

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>The repository's locator unless another is set.</summary>
        public ILocator Locator => _locator ?? Repository.Locator;
        public void SetLocator(ILocator locator) => _locator = locator;
        /// <summary>
        /// The cast throws when the document is not a T.
        /// </summary>
        public void SetDocument(IDocument doc) => _doc = (T)doc;
        IDocument IDocumentVM.Document => _doc;

        public event PropertyChangingEventHandler? PropertyChanging
        {
            // Handlers are attached to the document held at the time they are added.
            add => _doc.PropertyChanging += value;
            remove => _doc.PropertyChanging -= value;
        }
        /// <summary>
        /// The public Id is read-only; the document's Id can be set only through IDocumentBase.
        /// </summary>
        string IDocumentBase.Id { get => _doc.Id; set => _doc.Id = value; }
        public string docType => _doc.docType;
        public bool IsDeserializing => _doc.IsDeserializing;
        public string ETag { get => _doc.ETag; set => _doc.ETag = value; }
        public DateTime? createdOn { get => _doc.createdOn; set => _doc.createdOn = value; }
        public DateTime timestamp { get => _doc.timestamp; set => _doc.timestamp = value; }
        public IEnumerable<string> Repositories => _doc.Repositories;
        public void AddRepository(string repid) => _doc.AddRepository(repid);
        public void RemoveRepository(string repid) => _doc.RemoveRepository(repid);
        public void ClearRepositories() => _doc.ClearRepositories();
        public bool IsMapping => _doc.IsMapping;
        public bool? IsNew { get => _doc.IsNew; set => _doc.IsNew = value; }
        public void StartMapping() => _doc.StartMapping();
        public void EndMapping() => _doc.EndMapping();
        public IEnumerable<ISubDocument> GetMySubDocuments() => _doc.GetMySubDocuments();
        public TData AdditionalData<TData>(string prop) => _doc.AdditionalData<TData>(prop);
        public string AdditionalStringData(string prop) => _doc.AdditionalStringData(prop);
        public void RequestSave(string property) => _doc.RequestSave(property);
        public void ProcessChange(string property, object oldValue, object newValue, DocumentChangeAction action, int index) =>
            _doc.ProcessChange(property, oldValue, newValue, action, index);
        public IObservable<DocumentChange> Changes() => _doc.Changes();
        public IEnumerable<DocumentChange> CurrentChanges() => _doc.CurrentChanges();
        public bool HasChanges() => _doc.HasChanges();
        public void AcceptChanges() => _doc.AcceptChanges();
        public void DisableTracking() => _doc.DisableTracking();
        public void EnableTracking() => _doc.EnableTracking();

        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string? propertyName = null)
        {
            // An equal value neither changes the field nor raises PropertyChanged, and the call
            // returns false.
            if (EqualityComparer<TValue>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
