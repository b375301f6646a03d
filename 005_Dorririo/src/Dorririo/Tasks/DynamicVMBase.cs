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
    /// Changes of the document are raised as changes of the view model.
    /// </summary>
    public class DynamicVMBase<T> : DynamicObject, IDynamicVMBase<T>, INotifyPropertyChanged
        where T : class, IDocument
    {
        protected readonly T _doc;

        public DynamicVMBase(T doc, IRepository rep)
        {
            _doc = doc;
            Repository = rep;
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
            var info = _doc.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
            value = info is { CanRead: true } ? info.GetValue(_doc) : null;
            return info is { CanRead: true };
        }

        public bool FastSetValue(string property, object? value)
        {
            var info = _doc.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance);
            if (info is not { CanWrite: true }) return false;
            info.SetValue(_doc, value);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object? result) => FastGetValue(binder.Name, out result);

        public override bool TrySetMember(SetMemberBinder binder, object? value) => FastSetValue(binder.Name, value);

        public override IEnumerable<string> GetDynamicMemberNames() =>
            _doc.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(p => p.Name);

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
