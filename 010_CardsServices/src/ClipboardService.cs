/*
 * Keeps one clipboard per element type and remembers which one was used most recently. Copy, Cut
 * and CopyItem find or lazily create the clipboard for T and record it as the last one. The typed
 * paste methods read back only from the clipboard for their own T, while PasteLast replays
 * whichever type was copied or cut last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Tools;

namespace Cards.Services;

public class ClipboardService
{
    /// <summary>
    /// Keyed by typeof(T); each value is a Clipboard&lt;T&gt; for that same T, which is what lets
    /// the paste methods cast it back.
    /// </summary>
    private Dictionary<Type, IClipboard> clipboards;
    /// <summary>
    /// Set together with lastCopyType on every copy or cut, so PasteLast can paste without knowing
    /// T.
    /// </summary>
    private IClipboard lastCopy;
    private Type lastCopyType;
    public ClipboardService()
    {
        clipboards = new Dictionary<Type, IClipboard>();
    }

    public void Copy<T>(IEnumerable<T> items)
    {
        var x = clipboards.SafeGet(typeof(T));
        if(x == null)
        {
            x = new Clipboard<T>();
            clipboards.Add(typeof(T), x);
        }
        x.Copy(items);
        lastCopy = x;
        lastCopyType = typeof(T);
    }

    public void Cut<T>(IEnumerable<T> items)
    {
        var x = clipboards.SafeGet(typeof(T));
        if (x == null)
        {
            x = new Clipboard<T>();
            clipboards.Add(typeof(T), x);
        }
        x.Cut(items);
        lastCopy = x;
        lastCopyType = typeof(T);
    }

    public void CopyItem<T>(T item)
    {
        var x = clipboards.SafeGet(typeof(T));
        if (x == null)
        {
            x = new Clipboard<T>();
            clipboards.Add(typeof(T), x);
        }
        x.Copy(new[] {item});
        lastCopy = x;
        lastCopyType = typeof(T);
    }

    /// <summary>
    /// Returns a paste only when the clipboard for T holds exactly one item; zero or several items,
    /// or no clipboard for T, give Paster&lt;T&gt;.Empty.
    /// </summary>
    public IPaste<T> PasteItem<T>()
    {
        var clipboard = clipboards.SafeGet(typeof(T)) as Clipboard<T>;
        if (clipboard != null)
        {
            var paste = clipboard.Paste();
            if (paste.Count() == 1)
            {
                // Carries over the Cut flag of the underlying paste.
                return new Paster<T>(paste.Cut) {paste.First()};
            }
        }
        return Paster<T>.Empty;
    }
    public IPaste<T> Paste<T>()
    {
        var clipboard = clipboards.SafeGet(typeof(T)) as Clipboard<T>;
        // Gives Paster<T>.Empty when nothing of type T has ever been copied or cut.
        var paste = clipboard?.Paste() ?? Paster<T>.Empty;
        return paste;
    }

    public IPaste PasteLast()
    {
        if (lastCopy == null || lastCopyType == null)
        {
            return Paster<object>.Empty;
        }
        return lastCopy.Paste(lastCopyType);
    }
}
