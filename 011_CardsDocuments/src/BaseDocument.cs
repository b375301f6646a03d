// ReSharper disable InconsistentNaming
// ReSharper disable RedundantArgumentDefaultValue

using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Base for persisted documents that turns property assignments into change notifications, recorded
/// changes and save requests. Subclass setters call the Set overloads. These compare the values,
/// assign, notify and relink sub-documents. Unless the document is loading or being mapped, they
/// also record a DocumentChange and set NeedsSaving. System.Text.Json drives OnDeserializing and
/// OnDeserialized, which keep a load silent and then relink children and reset the change state.
/// StartMapping and EndMapping bracket bulk copies the same way and can replay buffered
/// notifications at the end. JSON members with no matching property are kept in AdditionalJsonData
/// and handled through the AdditionalData helpers.
/// </summary>
public abstract class BaseDocument : ObservableObject, IDocument, IDocumentChangeTracker, IComparable, IJsonOnDeserialized, IJsonOnDeserializing
{
    /// <summary>
    /// Starts false, so ProcessChange records nothing until EnableTracking is called. NeedsSaving
    /// is still set either way.
    /// </summary>
    private bool _trackChanges;
    /// <summary>
    /// Set by PublishChangesAfterMapping and cleared by EndMapping. Property names are buffered
    /// during mapping only while it is set.
    /// </summary>
    private bool _publishMappedChanges;
    /// <summary>
    /// Depth counter that makes PublishMappedPropertyChanges return at once if a handler it
    /// notifies leads back into it.
    /// </summary>
    private int _publishingMappedChanges;
    /// <summary>
    /// Names buffered during mapping, created on first use. The ordinal set drops duplicates, so
    /// each name is raised at most once per pass.
    /// </summary>
    private HashSet<string>? _mappedProperties;
    private DateTime? _createdOn;

    protected BaseDocument() { }

    /// <summary>
    /// Holds this instance's DocumentChange records, which AcceptChanges clears.
    /// </summary>
    private ChangeTracker docChanges = new();

    public void PublishChangesAfterMapping()
    {
        _publishMappedChanges = true;
    }

    /// <summary>
    /// Raises only for names matching a public property of the runtime type, so unknown names are
    /// ignored.
    /// </summary>
    public void RequestPropertyChanged(string property)
    {
        if (GetType().GetProperty(property) != null)
        {
            RaisePropertyChanged(property);
        }
    }

    /// <summary>
    /// Suppressed while deserializing. While mapping, the name is buffered if publishing after
    /// mapping was requested, and dropped otherwise.
    /// </summary>
    internal virtual void RaisePropertyChanged([CallerMemberName] string? property = null)
    {
        if (IsDeserializing)
        {
            return;
        }

        if (IsMapping)
        {
            if (_publishMappedChanges && !string.IsNullOrEmpty(property))
            {
                (_mappedProperties ??= new HashSet<string>(StringComparer.Ordinal)).Add(property);
            }

            return;
        }

        OnPropertyChanged(property);
    }

    public bool IsLoaded() => !IsDeserializing && !IsMapping;

    /// <summary>
    /// Calls OnPropertyChanged directly, so unlike RaisePropertyChanged it also fires during
    /// deserializing and mapping. Names failing NotEmpty are skipped.
    /// </summary>
    internal virtual void RaisePropertiesChanged(params string[] properties)
    {
        foreach (var property in properties)
        {
            if (property.NotEmpty()) OnPropertyChanged(property);
        }
    }

    private IDictionary<string, JsonElement>? _additionalData;

    [JsonIgnore]
    public virtual bool? IsNew { get; set; }

    /// <summary>
    /// System.Text.Json stores members with no matching property here on read and writes them back
    /// on save, so unknown fields survive a round trip.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JsonElement>? AdditionalJsonData
    {
        get => _additionalData;
        set => _additionalData = value;
    }


    public bool ContainsAdditionalData(string prop)
    {
        return _additionalData != null && _additionalData.ContainsKey(prop);
    }

    /// <summary>
    /// A JSON null yields an empty string. GetString throws for elements that are neither strings
    /// nor null.
    /// </summary>
    public string AdditionalStringData(string prop)
    {
        if (_additionalData != null && _additionalData.ContainsKey(prop))
        {
            return _additionalData[prop].GetString() ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns default(T) when there is no data or no such key. The listed primitive types are read
    /// with the matching JsonElement getter, which throws if the element is the wrong kind; any
    /// other type is deserialized with default options. For example, a stored 5 read as int returns
    /// 5.
    /// </summary>
    public T? AdditionalData<T>(string prop)
    {
        if (_additionalData != null && _additionalData.ContainsKey(prop))
        {
            var value = _additionalData[prop];
            var type = typeof(T);
            if (type == typeof(string))
            {
                return (T?)(object)(value.GetString() ?? string.Empty);
            }

            if (type == typeof(int))
            {
                return (T?)(object)value.GetInt32();
            }

            if (type == typeof(long))
            {
                return (T?)(object)value.GetInt64();
            }

            if (type == typeof(bool))
            {
                return (T?)(object)value.GetBoolean();
            }

            if (type == typeof(decimal))
            {
                return (T?)(object)value.GetDecimal();
            }

            if (type == typeof(double))
            {
                return (T?)(object)value.GetDouble();
            }

            if (type == typeof(float))
            {
                return (T?)(object)value.GetSingle();
            }

            return JsonSerializer.Deserialize<T>(value);
        }

        return default;
    }

    /// <summary>
    /// Serializes obj with default options into a JsonElement. The dictionary is created on first
    /// use, and an existing entry is replaced.
    /// </summary>
    public void SetAdditionalData(string prop, object obj)
    {
        var elem = JsonSerializer.SerializeToElement(obj);
        if (_additionalData?.ContainsKey(prop) == true)
        {
            _additionalData[prop] = elem;
        }
        else
        {
            _additionalData ??= new Dictionary<string, JsonElement>();
            _additionalData.Add(prop, elem);
        }
    }

    public void RemoveAdditionalData(string prop)
    {
        if (_additionalData?.ContainsKey(prop) == true)
        {
            _additionalData.Remove(prop);
        }
    }

    /// <summary>
    /// Silenced under the same conditions as RaisePropertyChanged, but names are not buffered.
    /// </summary>
    protected virtual void RaisePropertyChanging([CallerMemberName] string? property = null)
    {
        if (IsDeserializing || IsMapping)
        {
            return;
        }

        OnPropertyChanging(property);
    }

    /// <summary>
    /// Emits each change as it is recorded, so subscribers see only changes added after they
    /// subscribe.
    /// </summary>
    public IObservable<DocumentChange> Changes()
    {
        return docChanges.AsObservable();
    }

    public IEnumerable<DocumentChange> CurrentChanges()
    {
        return docChanges.CurrentChanges;
    }

    /// <summary>
    /// Records only while tracking is enabled. The index is passed unchanged into the
    /// DocumentChange.
    /// </summary>
    public void ProcessChange(string property, object? oldValue, object? newValue, DocumentChangeAction action, int index)
    {
        if (this is IDocument document && _trackChanges)
        {
            docChanges.Add(new DocumentChange(document, property, oldValue, newValue, action, index));
        }
    }

    /// <summary>
    /// After a real change it calls success with the name and new value, but only while editable,
    /// so callbacks do not run during loads or mapping. Returns whether the value changed.
    /// </summary>
    protected bool Set<T>(ref T field, T value, Action<string, object?> success, bool track,
                          [CallerMemberName]
                          string? property = null)
    {
        if (Set(ref field, value, track, property))
        {
            if (IsEditable)
            {
                success.Invoke(property, field);
            }

            return true;
        }

        return false;
    }

    protected bool Set<T>(ref T field, T value, Action<string, object?> success,
                          [CallerMemberName]
                          string? property = null)
    {
        return Set(ref field, value, success, true, property);
    }

    /// <summary>
    /// Shared core of every setter. Equal values under EqualityComparer&lt;T&gt;.Default return
    /// false with no notification. Otherwise it raises changing, assigns, raises changed, and gives
    /// a new ISubDocument value its parent and property name.
    /// </summary>
    private bool InternalSet<T>(ref T field, T value, [CallerMemberName] string? property = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        RaisePropertyChanging(property);

        field = value;
        RaisePropertyChanged(property);

        if (field is ISubDocument sub)
        {
            sub!.SetParentDoc(this, property!);
        }

        return true;
    }

    /// <summary>
    /// Undoes the newest change not already undone. Returns false when none remains, otherwise
    /// whatever DocumentChange.Undo reports.
    /// </summary>
    public virtual bool UndoLastChange()
    {
        var last = CurrentChanges().Where(c => !c.Undone).LastOrDefault();
        if (last == null) return false;

        return last.Undo();
    }

    /// <summary>
    /// The setter the other overloads route through. The old value is captured before assignment so
    /// the recorded change carries both values. With track false, the value is still assigned and
    /// notified but neither recorded nor marked for saving.
    /// </summary>
    protected bool Set<T>(ref T field, T value, bool track,
                          [CallerMemberName]
                          string? property = null)
    {
        var oldValue = field;
        if (InternalSet(ref field, value, property))
        {
            // Don't track changes if we are loading from database
            if (IsDeserializing == false && IsMapping == false)
            {

                if (track)
                {
                    ProcessChange(property!, oldValue, value, DocumentChangeAction.Property, 0);
                    RequestSave(property!);
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Assigns and notifies without recording a change, requesting a save or checking editability.
    /// </summary>
    protected bool SimpleSet<T>(ref T field, T value, [CallerMemberName] string? property = null)
    {
        return InternalSet(ref field, value, property);
    }

    /// <summary>
    /// Rounds before comparing, so a value that rounds to the stored one counts as no change.
    /// </summary>
    protected bool SetRounded(ref decimal field, decimal value, int digits = 2, [CallerMemberName] string? property = null)
    {
        return Set(ref field, value.RoundTo(digits), property);
    }

    protected bool SetRounded(ref decimal field, decimal value, Action<string, object?> success, int digits = 2, [CallerMemberName] string? property = null)
    {
        return Set(ref field, value.RoundTo(digits), success, property);
    }

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? property = null)
    {
        return Set(ref field, value, true, property);
    }

    /// <summary>
    /// Extra names go through RaisePropertiesChanged, so they fire even while mapping or
    /// deserializing.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? property = default, params string[] additionalProperties)
    {
        if (Set(ref field, value, true, property))
        {
            RaisePropertiesChanged(additionalProperties);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The extra name goes through RaisePropertyChanged, so it is suppressed or buffered like the
    /// main one.
    /// </summary>
    protected bool Set<T>(ref T field, T value, string additionalProperty, [CallerMemberName] string property = null)
    {
        if (Set(ref field, value, true, property))
        {
            RaisePropertyChanged(additionalProperty);
            return true;
        }

        return false;
    }

    protected bool Set<T>(ref T field, T value, string additionalProperty, string additionalProperty2, [CallerMemberName] string? property = null)
    {
        if (Set(ref field, value, true, property))
        {
            RaisePropertyChanged(additionalProperty);
            RaisePropertyChanged(additionalProperty2);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A null value is replaced with an empty collection, so this setter never stores null. The
    /// stored collection is then linked to this document under the property name.
    /// </summary>
    protected bool SetCollection<T>(ref ObservableDocumentCollection<T> col, ObservableDocumentCollection<T> value, [CallerMemberName] string property = null)
        where T : class, ISubDocument
    {
        if (Set(ref col!, value ?? new ObservableDocumentCollection<T>(), property))
        {
            col?.SetParentDoc(this, property!);
            return true;
        }

        return false;
    }

    protected bool SetCollection<T>(ref HistoryCollection<T> col, HistoryCollection<T> value, [CallerMemberName] string property = null)
    {
        if (Set(ref col!, value, property))
        {
            col?.SetParentDoc(this, property!);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Until EndMapping, setters neither notify, record changes nor request saves.
    /// </summary>
    public virtual void StartMapping()
    {
        IsMapping = true;
    }

    /// <summary>
    /// The finally block ends mapping and clears the publish request even if a notified handler
    /// throws.
    /// </summary>
    public virtual void EndMapping()
    {
        try
        {
            if (_publishMappedChanges)
            {
                PublishMappedPropertyChanges();
            }
        }
        finally
        {
            _publishMappedChanges = false;
            IsMapping = false;
        }
    }

    /// <summary>
    /// Raises each buffered name. IsMapping is still true here, so handlers that set properties
    /// refill the buffer, and the loop runs again on those names for at most 16 passes. For
    /// example, a pass raising A whose handler sets B leads to a second pass raising B. Names still
    /// left after the cap are discarded.
    /// </summary>
    private void PublishMappedPropertyChanges()
    {
        if (_publishingMappedChanges > 0)
        {
            return;
        }

        _publishingMappedChanges++;
        try
        {
            var iterations = 0;
            while (_mappedProperties is { Count: > 0 })
            {
                if (iterations++ >= 16)
                {
                    break;
                }

                var properties = _mappedProperties.ToArray();
                _mappedProperties.Clear();

                foreach (var property in properties)
                {
                    OnPropertyChanged(property);
                }
            }
        }
        finally
        {
            _publishingMappedChanges--;
            _mappedProperties?.Clear();
        }
    }

    /// <summary>
    /// Called by System.Text.Json before it fills properties, so setters run during the load
    /// without notifying or tracking.
    /// </summary>
    public void OnDeserializing()
    {
        IsDeserializing = true;

        InternalOnDeserializing();
    }

    // after load
    public void OnDeserialized()
    {
        // restore the parent link, after load
        InternalOnDeserialized();

        // remove the _type, since it is no longer being used
        if (_additionalData != null)
        {
            _additionalData.Remove("_type");
            _additionalData.Remove("docType");
        }

        // Cleared before AcceptChanges so the loaded values become the baseline, with NeedsSaving
        // false and no recorded changes.
        IsDeserializing = false;
        AcceptChanges();

        DocumentEditBase.Remember(this);
    }

    protected virtual void InternalOnDeserializing()
    {

    }

    protected virtual void InternalOnDeserialized()
    {
        SyncSubDocumentParentLinks();
    }

    /// <summary>
    /// Performs the same parent relinking a load does, and can be called at any time.
    /// </summary>
    public void AttachChildren()
    {
        SyncSubDocumentParentLinks();
    }

    // have child objects link back to parent
    protected void SyncSubDocumentParentLinks()
    {
        // Walks public and non-public instance properties of the runtime type. A value that is
        // both a collection and a sub-document is handled as a collection.
        foreach (var propertyInfo in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
        {
            // Skip indexed properties to avoid TargetParameterCountException
            if (propertyInfo.GetIndexParameters().Length > 0)
            {
                continue;
            }

            var value = propertyInfo.GetValue(this);
            if (value is IDocumentCollection col)
            {
                col.SetParentDoc(this, propertyInfo.Name);
            }
            else if (value is ISubDocument sub)
            {
                sub.SetParentDoc(this, propertyInfo.Name);
            }
        }
    }

    public IEnumerable<ISubDocument> GetMySubDocuments()
    {
        return [];
    }

    #region IDocument interface

    /// <summary>
    /// Set by RequestSave and cleared by AcceptChanges. HasChanges returns it.
    /// </summary>
    [JsonIgnore]
    public bool NeedsSaving { get; protected set; }

    protected string _id = string.Empty;
    [JsonPropertyName("id")]
    public virtual string Id
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Computed from the runtime type name and written to JSON. The same key is removed from
    /// extension data after load.
    /// </summary>
    [JsonPropertyName("docType")]
    public virtual string docType => GetType().Name;

    [JsonIgnore]
    public bool IsDeserializing { get; private set; }

    [JsonIgnore]
    public bool IsMapping { get; private set; }

    [JsonIgnore]
    public bool IsEditable => !IsDeserializing && !IsMapping;


    // cosmos doesn't care about timestamps since it has its own _ts that we ignore
    [JsonConverter(typeof(UnixDateTimeConverter))]
    [JsonPropertyName("_ts")]
    public virtual DateTime timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Assigned through Set, so changing it after load records a change and requests a save.
    /// </summary>
    [JsonConverter(typeof(NullableDocumentDateConverter))]
    public DateTime? createdOn { get => _createdOn; set => Set(ref _createdOn, value); }

    // cosmos will maintain etags
    protected string _eTag = string.Empty;

    [JsonPropertyName("_etag")]
    public virtual string ETag
    {
        get => _eTag;
        set => _eTag = value;
    }


    private List<string> _repositories = new();

    [JsonIgnore]
    public IEnumerable<string> Repositories => _repositories.AsEnumerable();

    /// <summary>
    /// Raises Repositories through RaisePropertyChanged, so during mapping the notice is buffered
    /// or dropped.
    /// </summary>
    public void AddRepository(string repositoryId)
    {
        _repositories.SafeAdd(repositoryId);
        RaisePropertyChanged(nameof(Repositories));
    }

    public void RemoveRepository(string repositoryId)
    {
        _repositories.SafeRemove(repositoryId);
        RaisePropertyChanged(nameof(Repositories));
    }

    public void ClearRepositories()
    {
        _repositories.Clear();
        RaisePropertyChanged(nameof(Repositories));
    }


    protected Subject<(TDocument Doc, string Property)> saveNeeded { get; private set; } = new Subject<(TDocument Doc, string Property)>();

    [JsonIgnore] public IObservable<(TDocument Doc, string Property)> SaveNeeded => saveNeeded.AsObservable();

    /// <summary>
    /// Marks the document for saving and reports it to SyncRecalculation.
    /// </summary>
    public virtual void RequestSave(string property)
    {
        NeedsSaving = true;
        if (this is IDocument namedDocument)
        {
            SyncRecalculation.NoteSaveRequested(namedDocument);
        }
    }

    /// <summary>
    /// Resets the save flag and the recorded changes, so UndoLastChange has nothing to undo
    /// afterwards.
    /// </summary>
    public void AcceptChanges()
    {
        NeedsSaving = false;

        docChanges.Clear();
    }

    public bool HasChanges()
    {
        return NeedsSaving;
    }

    public void DisableTracking()
    {
        _trackChanges = false;
    }

    public void EnableTracking()
    {
        _trackChanges = true;
    }

    /// <summary>
    /// Gives the document a fresh identity: a new id, no ETag and current UTC times. createdOn goes
    /// through Set, so this also records a change and requests a save when it differs.
    /// </summary>
    public void SetBaseAsNew()
    {
        IDocumentEX.SetNewId(this);
        ETag = string.Empty;
        timestamp = DateTime.UtcNow;
        createdOn = DateTime.UtcNow;
    }

    #endregion

    #region comparison Functions

    /// <summary>
    /// Orders by Id using string.CompareTo, which is culture-sensitive. A dynamic object's Id is
    /// read by runtime binding, and any other object is compared through ToString. A null Id
    /// compares as equal to everything.
    /// </summary>
    public virtual int CompareTo(object? obj)
    {

        if (obj is IDocument doc)
        {
            return Id?.CompareTo(doc.Id) ?? 0;
        }
        else if (obj is System.Dynamic.DynamicObject)
        {
            dynamic d = obj;
            return Id?.CompareTo(d.Id) ?? 0;
        }

        return Id?.CompareTo(obj?.ToString()) ?? 0;
    }

    #endregion
}
