/*
 * Row contract bound to a grid and width panel, collecting cells through AddCell.
 */
namespace Calteto.Blazor
{
    public interface IViewRow
    {
        TEditGrid Grid { get; set; }

        TWidthPanel WidthPanel { get; set; }

        object Item { get; set; }
        void AddCell(ITCell cell);
    }
}
