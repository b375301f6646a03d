/*
 * Declares a dynamic view model: its repository, id and covariant read-only document, per-property
 * object lookup, dynamic binder get/set hooks, and binder-free get/set by property name.
 */
using Cards.Documents;

using Calteto.Repository;

using System.Dynamic;
using System.Windows;

namespace DorriRio.Tasks
{
    public interface IDynamicVMBase<out T>
    {
        IRepository Repository { get; }
        string Id { get; }

        object GetObjectForProperty(string property);
        T Document { get; }

        bool TryGetMember(GetMemberBinder binder, out object result);

        bool TrySetMember(SetMemberBinder binder, object? value);

        bool FastGetValue(string property, out object? value);
        bool FastSetValue(string property, object? value);
    }
}
