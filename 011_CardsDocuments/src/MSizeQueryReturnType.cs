/*
 * Selects whether a size query returns MSize, MType, or the alias of either one.
 */
namespace Cards.Documents
{
    public enum MSizeQueryReturnType
    {
        MSize, MType, MSizeAlias, MTypeAlias
    }
}
