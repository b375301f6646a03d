namespace Calteto.Blazor
{
    /// <summary>
    /// An object that JavaScript tells about clicks outside an open dropdown (see CaltetoJsInterop.StartDropdownWatcher).
    /// </summary>
    public interface IJSClickWatcher
    {
    }
}
