/*
 * Kinds of document change: a property edit, an insertion or a removal.
 */
namespace Calteto.Repository
{
    public enum DocumentChangeAction
    {
        Property,
        Insert,
        Remove
    }
}
