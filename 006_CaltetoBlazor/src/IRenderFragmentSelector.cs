/*
 * Picks a render fragment per item; the generic form returns a fragment taking T.
 */
using Microsoft.AspNetCore.Components;

namespace Calteto.Blazor
{
    public interface IRenderFragmentSelector
    {
        RenderFragment Select(object item);
    }

    public interface IRenderFragmentSelector<T>
    {
        RenderFragment<T> Select(object item);
    }
}
