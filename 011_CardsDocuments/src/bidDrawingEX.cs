/*
 * Clones a bidNest into a new document via CloneNew.
 */
using Cards.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
    public static class bidDrawingEX
    {
        public static bidNest Copy(this bidNest bd) => bd.CloneNew<bidNest>();
    }
}
