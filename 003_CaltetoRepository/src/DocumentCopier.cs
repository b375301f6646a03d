using Calteto.Repository;

namespace Calteto.Repository
{
    /// <summary>
    /// Copies Documents
    /// </summary>
    public static class DocumentCopier
    {
        public static object CloneNew(object item)
        {
            //Deep copy/clone including subdocs
            var clone = ObjectCopier.Clone(item);
            if (clone is IDocument doc)
                doc.SetAsNew();
            return clone;
        }
    }
}
