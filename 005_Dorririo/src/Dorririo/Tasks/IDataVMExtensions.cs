using System;
using Cards.Documents;
using DynamicData;
using Calteto.Repository;

namespace DorriRio.Tasks
{
    /// <summary>
    /// Live views over the glue of a view model's document, split by label: the manager links
    /// apart from the general ones (a glue with no label counts as general).
    /// </summary>
    public static class IDataVMExtensions
    {
        public static DocumentSet<Glue>? GeneralGlue<T>(this IDataVM<T> vm) where T : IDocument
            => Labelled(vm, g => string.IsNullOrEmpty(g.Label) || g.Label == GlueLabels.General);

        public static DocumentSet<Glue>? ManagerGlue<T>(this IDataVM<T> vm) where T : IDocument
            => Labelled(vm, g => g.Label == GlueLabels.Manager);

        /// <summary>
        /// Null when the document holds no glue; otherwise the collection is created if missing, so
        /// glue added later shows up.
        /// </summary>
        static DocumentSet<Glue>? Labelled<T>(IDataVM<T> vm, Func<Glue, bool> label) where T : IDocument
        {
            if (vm?.GetDocument() is not IGlueable gl)
                return null;
            gl.Glue ??= new ObservableDocumentCollection<Glue>();
            return IRepositoryEX.DocumentSet(gl.Glue.Observe().AutoRefresh().Filter(label));
        }
    }
}
