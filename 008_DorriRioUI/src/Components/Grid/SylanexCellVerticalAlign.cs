/*
 * Names the three vertical placements of a grid cell's content.
 */
namespace Dorririo.UI.Components.Grid;

public enum SylanexCellVerticalAlign
{
    Top,
    Center,
    Bottom,
}
