namespace DorriRio.Bids;

/// <summary>
/// Lets a scope text through only when it differs from the last one let through, so markdown the
/// editor produced and that comes back from the record is not loaded again. Null counts as empty.
/// </summary>
public sealed class ScopeEditorContentGate
{
    string? _last;

    public static bool Same(string? a, string? b) => string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);

    public bool AcceptIfChanged(string? value)
    {
        if (_last is not null && Same(_last, value))
            return false;
        _last = value ?? string.Empty;
        return true;
    }

    public void Reset() => _last = null;
}
