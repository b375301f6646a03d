using System;
using System.Runtime.CompilerServices;

namespace DorriRio.Blazor;

/// <summary>
/// Maps a failed WebView host to the replacement that the surrounding shell
/// should render, so an in-flight assignment finds the new instance.
/// </summary>
public sealed class WebViewReplacementMap
{
    /// <summary>
    /// Weak keys let a dead host be collected once nothing else holds it, without the map keeping
    /// it alive.
    /// </summary>
    readonly ConditionalWeakTable<object, Slot> _slots = new();

    /// <summary>Current replacement for host; host itself when none is linked.</summary>
    public object Current(object host)
    {
        ArgumentNullException.ThrowIfNull(host);
        return _slots.TryGetValue(host, out var slot) && slot.Current is { } current
            ? current
            : host;
    }

    /// <summary>Point every alias of an earlier host at next.</summary>
    public void Link(object dead, object next)
    {
        ArgumentNullException.ThrowIfNull(dead);
        ArgumentNullException.ThrowIfNull(next);

        var slot = SlotFor(dead);
        // All hosts linked earlier share this slot object, so one assignment redirects every alias
        // at once.
        slot.Current = next;

        // Sharing the slot with next lets a later Link(next, ...) move the whole chain forward
        // too.
        if (!_slots.TryGetValue(next, out _))
            _slots.Add(next, slot);
    }

    Slot SlotFor(object host)
    {
        if (_slots.TryGetValue(host, out var existing))
            return existing;

        var slot = new Slot { Current = host };
        _slots.Add(host, slot);
        return slot;
    }

    sealed class Slot
    {
        public object? Current;
    }
}
