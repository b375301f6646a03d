using DynamicData;

using System.Linq.Expressions;

using Calteto.Documents;
using Calteto.Services;
using Calteto.Tools;

namespace Calteto.Repository
{
    public static class IDocumentEX
    {
        /// <summary>
        /// any repository has saved this item, so update it
        /// there might be more repositories than are actually saving this item
        /// </summary>
        internal static void Saved(this IDocument doc,ILocator loc)
        {
            // Every repository listed on the document is told, even ones that may not have saved
            // it, so each one drops its pending change for this item.
            foreach (var rep in Repositories(doc, loc))
            {
                rep.MarkItemSaved(doc);
            }
        }

        /// <summary>
        /// After saving most documents will have a new Id
        /// </summary>
        public static void SetNewId (this IDocument doc)
        {
            if (doc != null)
            {
                // A null document is ignored rather than thrown on; the id becomes the runtime
                // type name, a tilde, then a fresh guid.
                doc.Id = GenerateId (doc.GetType ().Name);
            }
        }


        /// <summary>
        /// this guid will be cast to a string and used as the id, the guid will not be altered and 
        /// so will this item have the guid in the id
        /// </summary>
        public static void SetId (this IDocument doc, string guid)
        {
            // The given text is kept as is after the type prefix, so an id of "Order" with "abc"
            // becomes "Order~abc".
            doc.Id = IdString (doc.GetType ().Name, guid);
        }

        /// <summary>
        /// some item might have been saved and this will create a new guid for it
        /// the same guid cam be called for two different items, so its unlikely that both would need to be saved
        /// </summary>
        public static string GetNewId<T> (this IDocument doc)
        {
            // The prefix comes from T, not from the document's own type, and the document itself
            // is not changed.
            return GenerateId<T> ();
        }

        /// <summary>
        /// removes this item from the repository
        /// </summary>
        public static void Delete<T>(this T doc, ILocator loc) where T : class, IDocument
        {
            // Only the first repository gets Delete, which records a deletion to be saved; the
            // others only Remove their copy, so one delete reaches storage.
            var reps = Repositories(doc, loc);
            bool first = true;
            foreach (var rep in reps)
            {
                if (first)
                {
                    rep.Delete(doc);
                    first = false;
                }
                else
                {
                    rep.Remove(doc);
                }
            }
        }


        /// <summary>
        /// returns the repositories for this document based on the document's Repository property
        /// </summary>
        public static IEnumerable<IRepository> Repositories(this IDocument doc, IRepository loc)
        {
            return Repositories(doc, loc.Locator);
        }
        public static IEnumerable<IRepository> Repositories(this IDocument doc, ILocator loc)
        {
            // Subdocuments have no repositories of their own and borrow them from their parent
            // chain.
            if (doc is ISubDocument sub) return Repositories(sub, loc);

            var ret = new List<IRepository>();
            foreach (var repid in doc.Repositories)
            {
                // Ids that no repository is registered under are skipped, so the result can be
                // shorter than the document's list or empty.
                var rep = loc.ExactRepository(repid);
                if (rep != null)
                {
                    ret.Add(rep);
                }
                }
            return ret;
        }



        // === TypeCache helpers ===

        /// <summary>
        /// Exact cache registered for the document's own type
        /// </summary>
        public static ITypeCache<T> GetCache<T>(this IDocument doc, ILocator loc) where T : class, IDocument
        {
            // Type caches are registered as singletons, so every caller of the same T shares one
            // cache instance.
            return loc.Current!.Resolve<ITypeCache<T>>();
        }

        /// <summary>
        /// Exact cache for a known document type
        /// </summary>
        public static object GetCache(this IDocument doc, Type doctype, ILocator loc)
        {
            var ctype = typeof(ITypeCache<>).MakeGenericType(doctype);
            // Returns object because the closed generic type is only known at run time; callers
            // must cast to ITypeCache of that type.
            return loc.Current!.Resolve(ctype);
        }


        public static object GetCache(this ILocator loc, Type doctype)
        {
            var ctype = typeof(ITypeCache<>).MakeGenericType(doctype);
            return loc.Current!.Resolve(ctype);
        }

        /// <summary>
        /// Exact cache for this instance — use when pulling a loose document
        /// (typed property, list item, subdocument)
        /// </summary>
        public static ITypeCache<T> TypeCache<T>(this T doc, ILocator loc) where T : class, IDocument
        {
            return loc.Current!.Resolve<ITypeCache<T>>();
        }


        public static ITypeCache<T> TypeCache<T>(this ILocator loc) where T : class, IDocument
        {
            return loc.Current!.Resolve<ITypeCache<T>>();
        }

        /// <summary>
        /// Query is evaluated when the returned DocumentSet is enumerated, not at call time
        /// </summary>
        public static DocumentSet<T> QueryCache<T>(this IDocument doc,  Func<T, bool> filter, ILocator loc) where T : class, IDocument
        {
            return doc.GetCache<T>(loc).Query(filter);
        }
      
        /// <summary>
        /// Query evaluated when the returned DocumentSet is enumerated, not at call time
        /// only use when document type is not known, such as with subdocuments were the declared type is IDocument
        /// if document type is known, better to use doc.QueryCache<type>(filter)
        /// </summary>
        public static DocumentSet<T> QueryCache<T>(this ILocator loc, Func<T, bool> filter) where T : class, IDocument
        {
            return loc.GetCache<T>().Query(filter);
        }

        /// <summary>
        /// Query is evaluated when the returned DocumentSet is enumerated, not at call time
        /// </summary>
        public static DocumentSet<T> Query<T>(this ITypeCache<T> cache, Func<T, bool> filter) where T : class, IDocument
        {
            // Items whose filtered property changes later are not re-tested; use RefreshQuery when
            // the filter reads mutable properties.
            return  cache.Connect().Filter(filter).DocumentSet();
        }

        /// <summary>
        /// Query evaluated the instant the cache changes — no need to call Recalculate
        /// </summary>
        public static DocumentSet<T> RefreshQuery<T, TRefresh>(this ITypeCache<T> cache, Expression<Func<T, TRefresh>> propertyAccessor, Func<T, bool> filter) where T : class, IDocument
        {
            // AutoRefresh re-runs the filter when the named property changes, so an item can move
            // in or out of the set without a new cache change.
            return cache.Connect().AutoRefresh(propertyAccessor).Filter(filter).DocumentSet();
        }


        //=== miscellanious ========================================

        public static string? LastRepositoryId(this IDocument doc)
        {
            if (doc != null && doc.Repositories.Any())
            {
                // The last entry in the list, which need not be the only or the primary
                // repository.
                return doc.Repositories.Last();
            }
            return null;
        }

        /// <summary>
        /// Tell the document's repositories to store this new item
        /// </summary>
        public static bool StoreNew(this IDocument doc, IDocument newItem, IRepository loc)
        {
            return StoreNew(doc, newItem, loc.Locator);
        }
        public static bool StoreNew(this IDocument doc, IDocument newItem, ILocator loc)
        {
            foreach (var repo in Repositories (doc, loc))
            {
                repo.StoreNewItem(newItem);
            }
            // Always true, even when the document has no repositories and nothing was stored.
            return true;
        }


        public static object StoreDocument(this IDocument doc, IDocument newdoc , IRepository rep)
        {
            return StoreDocument(doc, newdoc, rep.Locator);
        }
        /// <summary>
        /// This document is the parent of the item that is to be stored
        /// The repositories that this document stores into will be used to store the item
        /// actual storage is delayed until SaveChanges is called
        /// </summary>
        public static object StoreDocument(this IDocument doc, IDocument newdoc, ILocator loc)
        {
            try
            {
                foreach (var rep in Repositories(doc, loc))
                {
                    rep.StoreDocument(newdoc);
                }
                // The stored item is read back through the locator's cache by its id; on any
                // exception the error is sent and null is returned.
                return loc.CacheItem(newdoc.Id);
            }
            catch (Exception e)
            {
                loc.SendError(e);
            }
            return null;
        }

        public static void TransferRepositories(this IDocument fromdoc, IDocument todoc)
        {
            foreach (var rep in fromdoc.Repositories)
            {
                // Adding is left to the target document, so whether duplicates are kept depends on
                // its AddRepository.
                todoc.AddRepository (rep);
            }
        }

        public static IRepository? FirstRepository(this IDocument doc, ILocator loc)
        {
            if (doc != null && doc.Repositories.Any())
            {
                var rep = doc.Repositories.First();
                // Looked up with Repository, not ExactRepository as Repositories does.
                return loc.Repository(rep);
            }
            return null;
        }

        public static bool AnyRepositories (this IDocument doc)
        {
            if (doc != null && doc.Repositories.Any())
            {
                return true;
            }
            return false;
        }

        // === SubDocs ==========================================

        public static IEnumerable<IRepository> Repositories(this ISubDocument s, ILocator loc)
        {
            var pdoc = s.GetParentDoc();
            if (pdoc is IMainDocument m)
            {
                // Recursion climbs parents until a main document or a parentless subdocument is
                // reached.
                return m.Repositories(loc);
            }
            else if (pdoc is ISubDocument ms)
            {
                return ms.Repositories(loc);
            }
            else if (pdoc == null)
            {
                // A subdocument with no parent falls back to the repository registered as DEFAULT.
                return [loc.Repository ("DEFAULT")];
            }

            return null;
        }



        //================================================

        /// <summary>
        /// this format has a typename in it so that id can be used across different types
        /// </summary>
        public static string FormatId<T>(object id)
        {
            if (id == null) return null;
            // The id always takes the form TypeName~value, so the same raw value gives distinct
            // ids across types; Guid, int and long are formatted as is.
            if (id is Guid g) return IdString<Guid>(typeof(T).Name, g);
            if (id is int i) return IdString<int>(typeof(T).Name, i);
            if (id is long l) return IdString<long>(typeof(T).Name, l);
            if (id is string s)
            { 
                var tp = typeof(T).Name;
                // An incoming string that already carries this type's prefix with ~, \ or / has it
                // stripped first, so "Order~5" is not turned into "Order~Order~5".
                s = s.Replace(tp + "~", "").Replace(tp + @"\","").Replace(tp + "/", "");
                return IdString<string>(tp, s);
            }
            // Any other id type is returned as its ToString with no type prefix.
            return id.ToString()!;
        }


        public static string GenerateId<T>()
        {
            return IdString<Guid> (typeof(T).Name, Guid.NewGuid());
        }

        public static string GenerateId<T>(string id)
        {
            return IdString<string>(typeof(T).Name, id);
        }

        public static string GenerateId(string typename)
        {
            return IdString<Guid>(typename, Guid.NewGuid());
        }

        static string IdString<T>(string name, T id)
        {
            return name + "~" +id;
        }


        /// <summary>
        /// remove the typename part of the guid
        /// </summary>
        public static string GuidIdString (this IDocument doc)
        {
            var id = doc.Id;
            // Ids with no tilde are returned whole; with more than one tilde only the second part
            // is returned.
            var parts = id.Split ('~');

            if (parts.Length > 1)
            {
                return parts[1];
            }
            else
            {
                return id;
            }
        }


        public static (string typename, string guid) IdStringParts(this IDocument doc)
        {
            var id = doc.Id;
            if (id == null || id.Length == 0)
            {
                // An empty or null id gives two empty strings rather than throwing.
                return ("", "");
            }
            var parts = id.Split('~');
            // An id without a tilde has only one part, so it is returned whole as the guid part.
            return parts.Length > 1 ? (parts[0], parts[1]) : ("", id);
        }

        /// <summary>
        /// Return all subdocuments
        /// Uses mine if I have them, otherwise iterates through the portions of this document to find all subdocs
        /// </summary>
        public static IEnumerable<IDocument> GetSubDocuments(this IDocument doc, IErrorService err)
        {
            var mysubs = doc.GetMySubDocuments();
            // A document that supplies its own list short-circuits the reflection walk below.
            if (mysubs != null)
            {
                return mysubs;
            }

            var children = new Queue<IDocument>();

            //===============================

            void AddSubDocs(IDocument d1)
            {
                // Each subdocument is added before its own descendants, so parents come before
                // their children in the result.
                children.Enqueue(d1); //add the first subdoc in the hierarchy

                var r = GetSubDocuments(d1, err);
                children.AddRange(r);
            }

            //==============================

            foreach (var p in doc.Properties())
            {
                if (!p.Ignore)
                {
                    // Properties typed as object are checked too, since they may hold a document
                    // or a list of them at run time.
                    if (p.IsDocument || p.IsSubDocumentEnumerable || p.PropertyType == typeof(object))
                    {
                        var o = p.Get();
                        if (o is IDocument sub)
                        {
                            AddSubDocs(sub);
                        }

                        if (o is System.Collections.IEnumerable enu)
                        {   
                            // Copied to a list before walking so the recursion does not enumerate
                            // the live collection.
                            foreach (var child in enu.OfType<IDocument>().ToList())
                            {
                                AddSubDocs(child);
                            }
                        }
                    }
                }
            }

           
            return children;
        }
    }


}
