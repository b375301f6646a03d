using System;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository
{
    static public class UpsertService
    {
        /// <summary>
        /// Needs matching ids. Sub-documents skip Map, so no Start or EndMapping wraps the upsert.
        /// </summary>
        public static T UpsertSubDocFrom<T>(this T toDoc, T fromDoc, bool erasechanges = false) where T : class, ISubDocument
        {
            if(toDoc != null && fromDoc != null && toDoc.Id == fromDoc.Id )
            {
                var mapping = new UpsertMapping<T>(toDoc, fromDoc);
                mapping.Upsert(erasechanges);
            }
            return toDoc;
        }
        public static T UpsertDocFrom<T>(this T toDoc, T fromDoc, bool erasechanges = false) where T : class, IMainDocument
        {
            if (toDoc != null && fromDoc != null && toDoc.Id == fromDoc.Id)
            {
                // Equal non-empty ETags skip the merge, even when erasechanges is true.
                if (toDoc.ETag.NotEmpty() && toDoc.ETag == fromDoc.ETag)
                    return toDoc;
                Map(toDoc, map => map.Upsert(erasechanges), fromDoc);
            }
            return toDoc;
        }
        /// <summary>
        /// No id check here, and erasechanges defaults to true, unlike the upsert methods.
        /// </summary>
        public static T CopyDocTo<T>(this T fromDoc, T toDoc, bool erasechanges = true) where T : class, IDocument
        {
            if (toDoc != null && fromDoc != null)
                Map(toDoc, map => map.UpsertCopy(erasechanges), fromDoc);
            return toDoc;
        }
        public static T CopyDocTo<T>(this T fromDoc, T toDoc, bool erasechanges , params string[] exclusions) where T : class, IDocument
        {
            if (toDoc != null && fromDoc != null)
                Map(toDoc, map => map.UpsertCopy(erasechanges, exclusions), fromDoc);
            return toDoc;
        }
        /// <summary>
        /// Like CopyDocTo but uses the full upsert copy path.
        /// </summary>
        public static T FullCopyDocTo<T>(this T fromDoc, T toDoc, bool erasechanges, params string[] exclusions) where T : class, IDocument
        {
            if (toDoc != null && fromDoc != null)
                Map(toDoc, map => map.FullUpsertCopy(erasechanges, exclusions), fromDoc);
            return toDoc;
        }
        public static T UpsertIDoc<T>(this T toDoc, T fromDoc, bool erasechanges = false) where T : IDocument
        {
            try
            {
                if (toDoc != null && fromDoc != null && toDoc.Id == fromDoc.Id)
                {
                    // Here erasechanges forces the merge even when the ETags are equal. An empty
                    // ETag can also match and skip, while a null one never does. Exceptions are
                    // reported rather than thrown.
                    if (!erasechanges && toDoc.ETag != null && toDoc.ETag == fromDoc.ETag)
                        return toDoc;
                    Map(toDoc, map => map.Upsert(erasechanges), fromDoc);
                }
            }
            catch (Exception e)
            {
                ErrorServiceFactory.Create(null).SendAsync(e);
            }
            return toDoc;
        }

        /// <summary>
        /// Suppress member-level change events while mapping one document shape onto another.
        /// </summary>
        static void Map<T>(T toDoc, Action<UpsertMapping<T>> apply, T fromDoc) where T : IDocument
        {
            // EndMapping sits in finally, so the mapping state is closed even when apply throws.
            toDoc.PublishChangesAfterMapping();
            toDoc.StartMapping();
            try
            {
                apply(new UpsertMapping<T>(toDoc, fromDoc));
            }
            finally
            {
                toDoc.EndMapping();
            }
        }
    }
}
