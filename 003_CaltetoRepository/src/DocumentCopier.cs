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

        public static T CloneNew<T>(this T item) where T : class, IDocument => (T)CloneNew((object)item);

        /// <summary>
        /// Deep copy of a main document, made new for the given user.
        /// </summary>
        public static IMainDocument CloneMainNew(this IMainDocument item, IUser u)
        {
            var clone = ObjectCopier.Clone(item);
            clone.SetMainAsNew(u);
            return clone;
        }
    }
}
