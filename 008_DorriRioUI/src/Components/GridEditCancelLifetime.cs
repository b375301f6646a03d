using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Dorririo.UI.Components;
/// <summary>
/// Guarantees the cancel-callback reference is disposed on EVERY exit path.
/// Unbind is attempted first; even if that call throws, the reference IS disposed.
/// </summary>
public static class GridEditCancelLifetime
{
    /// <summary>Exactly one dispatch result owns the exposed reference.</summary>
    public static DotNetObjectReference<T>? PublishedRef<T>(DotNetObjectReference<T> created, bool bound) where T : class
    {
        // When binding did not happen the caller gets null and the reference is disposed here, so
        // no unpublished reference outlives the call.
        if (bound) return created;
        created.Dispose();
        return null;
    }

    public static async ValueTask ReleaseAsync(Func<ValueTask> unbind, IDisposable? reference)
    {
        // A null reference means nothing was published, so unbind is not attempted either.
        if (reference == null) return;
        try
        {
            await unbind();
        }
        finally
        {
            // Runs even when unbind throws; the exception still propagates after disposal.
            reference.Dispose();
        }
    }
}
