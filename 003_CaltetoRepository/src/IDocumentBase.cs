/*
 * Declares the contract every repository document fulfils: identity, ETag and timestamps, the set
 * of repository ids it belongs to, a mapping phase bracketed by StartMapping and EndMapping, and
 * change reporting through ProcessChange and RequestSave.
 */
using System.ComponentModel;
using System.Reactive;

namespace Calteto.Repository;

public interface IDocumentBase : IHaveId, INotifyPropertyChanged, INotifyPropertyChanging, IDocumentChangeTracker
{
    string Id { get; set; }

    string docType { get; }

    bool IsDeserializing { get; }

    string ETag { get; set; }
    DateTime? createdOn { get; set; }

    DateTime timestamp { get; set; }
    IEnumerable<string> Repositories { get; }
    void AddRepository(string repid);
    void RemoveRepository(string repid);
    void ClearRepositories();

    bool IsMapping { get; }
    bool? IsNew { get; set; }

    void StartMapping();
    void EndMapping();
    IEnumerable<ISubDocument> GetMySubDocuments();
    T AdditionalData<T>(string prop);
    string AdditionalStringData(string prop);
    void RequestSave(string property);
    void ProcessChange(string property, object oldValue, object newValue, DocumentChangeAction action, int index);

    public bool IsLoaded()
    {
        // A document counts as loaded only when it is neither deserializing nor mapping, so both
        // flags must be clear.
        return !IsDeserializing && !IsMapping;
    }


    public void PublishChangesAfterMapping()
    {
    }
}
