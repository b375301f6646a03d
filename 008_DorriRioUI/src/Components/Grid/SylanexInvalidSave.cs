/*
 * Names three options for an invalid grid save: KeepOld, KeepEntered or Block.
 */
namespace Dorririo.UI.Components.Grid;

public enum SylanexInvalidSave
{
    KeepOld,
    KeepEntered,
    Block,
}
