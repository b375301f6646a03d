/*
 * Contract for a grid row holding an item, with deselection support.
 */
namespace Calteto.Blazor
{
    public interface IEditRow : IViewRow
    {
        object Item { get; set; }
        void UnSelect();
        bool Selected { get; }
    }
}
