using Cards.Documents;

using Calteto.Repository;

namespace DorriRio.Tasks
{
    public static class DataVM_Extensions
    {
        /// <summary>
        /// False when vm is null or its document cannot hold glue.
        /// </summary>
        public static bool GlueExists<T>(this IDataVM<T> vm, Glue g) where T : IDocument
        {
            if (vm != null && vm.GetDocument() is IGlueable gg)
                return gg.HasGlued(g);
            return false;
        }
    }

    public interface IDataVM<out T> where T : IDocument
    {
        IDocument GetDocument();
        void DeleteGlue(Glue g);
        void GlueAdded(Glue g);

        /// <summary>
        /// Adds glue only when none exists yet, so calling this twice for the same target creates
        /// one link and raises GlueAdded once.
        /// </summary>
        public void GlueTo(IGlueTarget sw, ILocator loc, string label)
        {
            if (GetDocument() is IGlueable gg)
                if (!gg.LocalGlueExists(sw))
                {
                    Glue g = gg.GlueTo(sw, loc, label);
                    GlueAdded(g);
                }
        }
    }
}
