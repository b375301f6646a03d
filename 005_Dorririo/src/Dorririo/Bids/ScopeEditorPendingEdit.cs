namespace DorriRio.Bids;

/// <summary>
/// The record and property a scope editor's unsaved edit was typed for. The first edit fixes
/// them, so an edit still pending when the editor moves to another record is written to the
/// record it belongs to.
/// </summary>
public sealed class ScopeEditorPendingEdit
{
    object? _source;
    string? _propertyName;

    public bool HasEdit { get; private set; }

    public void Begin(object? source, string? sourcePropertyName)
    {
        if (HasEdit)
            return;
        _source = source;
        _propertyName = sourcePropertyName;
        HasEdit = true;
    }

    public bool BelongsTo(object? source) => ReferenceEquals(_source, source);

    /// <summary>Writes the text to the edited record's property; the record, or null when there is none to write to.</summary>
    public object? WriteTo(string text)
    {
        if (!HasEdit || _source is null || string.IsNullOrEmpty(_propertyName))
            return null;
        var property = _source.GetType().GetProperty(_propertyName);
        if (property is null || !property.CanWrite)
            return null;
        property.SetValue(_source, text);
        return _source;
    }

    public void Clear()
    {
        _source = null;
        _propertyName = null;
        HasEdit = false;
    }
}
