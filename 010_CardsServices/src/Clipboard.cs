using System.Collections;
using Cards.Documents;
using Calteto.Tools;
namespace Cards.Services;

/// <summary>
/// A per-type clipboard. A second copy or cut replaces the first.
/// </summary>
public class Clipboard<T>:IClipboard 
{
    List<T> copiedItems;
    bool cut;

    public void Copy(IEnumerable<T> codes)
    {
        cut = false;
        copiedItems = codes.ToList();

    }
    public void Cut(IEnumerable<T> codes)
    {
        cut = true;
        copiedItems = codes.ToList();
    }
    /// <summary>
    /// Returns a new list every time, so callers can change it without touching the stored items;
    /// Cut stays set, so repeated pastes still read as a move.
    /// </summary>
    public IPaste<T> Paste()
    {
        var results = new Paster<T>(cut);

        if (copiedItems != null && copiedItems.Any())
            results.AddRange(copiedItems);

        return results;
    }
    public void Copy(IEnumerable items)
    {
        // Items that are not T are quietly skipped rather than failing.
        var objs = items.OfType<T>();
        Copy(objs);
    }
    public void Cut(IEnumerable items)
    {
        var objs = items.OfType<T>();
        Cut(objs);
    }
    public IPaste Paste(Type t) {
        // A type other than T gets an empty result rather than an error.
        return t == typeof(T) ? Paste() : Paster<T>.Empty;
    }
}

public class Paster<T> : List<T>, IPaste<T>
{
    bool _cut;

    public Paster(bool cut)
    {
        _cut = cut;
    }

    public bool Cut => _cut;

    /// <summary>
    /// A new instance on each access, so callers changing one empty result never affect another.
    /// </summary>
    public static Paster<T> Empty => new(false);
}



/// <summary>
/// Keeps one clipboard per item type and remembers which one was used last, for pastes that do not
/// know the type.
/// </summary>
public class InternalClipboardService : IInternalClipboardService
{
    private Dictionary<Type, IClipboard> clipboards;
    private IClipboard lastCopy;
    private Type _lastCopyType;

    public InternalClipboardService()
    {
        clipboards = new Dictionary<Type, IClipboard>();
    }
    /// <summary>
    /// Copies many items of type T, replacing anything previously copied for T.
    /// </summary>
    public void Copy<T>(IEnumerable<T> items)
    {
        var board = clipboards.SafeGet(typeof(T));
        if (board == null)
        {
            board = new Clipboard<T>();
            clipboards.Add(typeof(T), board);
        }
        board.Copy(items);
        lastCopy = board;
        _lastCopyType = typeof(T);
    }
    /// <summary>
    /// Copies many items of type T for moving later.
    /// </summary>
    public void Cut<T>(IEnumerable<T> items)
    {
        var board = clipboards.SafeGet(typeof(T));
        if (board == null)
        {
            board = new Clipboard<T>();
            clipboards.Add(typeof(T), board);
        }
        board.Cut(items);
        lastCopy = board;
        _lastCopyType = typeof(T);
    }
    /// <summary>
    /// Copies one item of type T, replacing anything previously copied for T.
    /// </summary>
    public void CopyItem<T>(T item)
    {
        var board = clipboards.SafeGet(typeof(T));
        if (board == null)
        {
            board = new Clipboard<T>();
            clipboards.Add(typeof(T), board);
        }
        board.Copy(new[] { item });
        lastCopy = board;
        _lastCopyType = typeof(T);
    }
    /// <summary>
    /// Pastes one item of type T only when exactly one was copied.
    /// Multiple copied items return empty.
    /// </summary>
    public IPaste<T> PasteItem<T>()
    {
        if (clipboards.SafeGet(typeof(T)) is Clipboard<T> board)
        {
            var paste = board.Paste();
            // More than one copied item returns empty instead of picking one of them.
            if (paste.Count() == 1)
                return new Paster<T>(paste.Cut) { paste.First() };
        }
        return Paster<T>.Empty;
    }
    /// <summary>
    /// Gets whatever items of type T were last copied.
    /// </summary>
    public IPaste<T> Paste<T>()
    {
        if (clipboards.SafeGet(typeof(T)) is Clipboard<T> board)
            return board.Paste();
        return Paster<T>.Empty;
    }
    /// <summary>
    /// Gets whatever was last copied, without needing to know the type.
    /// </summary>
    public IPaste PasteLast()
    {
        if(lastCopy != null && _lastCopyType != null)
            return lastCopy.Paste(_lastCopyType);
        return Paster<object>.Empty;
    }
    /// <summary>
    /// Empties the last clipboard used and clears the last-copy state.
    /// </summary>
    public void Clear()
    {
        // Only the last-used clipboard is emptied; boards for other types keep their items and
        // Paste<T> still returns them.
        lastCopy?.Copy(Array.Empty<object>());
        lastCopy = null;
        _lastCopyType = null;
    }
}
