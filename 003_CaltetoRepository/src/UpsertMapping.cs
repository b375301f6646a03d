/*
 * Merges the property values of a source document into a target document, recursing into
 * subdocuments, nested documents and collections. Each public Upsert method walks the target's
 * properties, skips names on its exclusion list, and runs the whole walk as one callback through
 * DispatcherService.CurrentDispatcher.Invoke. UpdateProperty picks a strategy per property kind,
 * ProcessEnumerable handles collections, and MergeLists and MergeDocs pair list items by Id. The
 * erasechanges flag decides whether locally changed plain values may be overwritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calteto.Documents;
using Calteto.Tools;
using Calteto.Services;

namespace Calteto.Repository
{
    public class UpsertMapping<T> where T : IDocument
    {
        /// <summary>
        /// _todoc is mutated in place; _fromdoc is only read, but some of its items, such as new
        /// list entries and dictionary values, end up referenced by the target rather than copied.
        /// </summary>
        private readonly T _todoc;
        private readonly T _fromdoc;

        public UpsertMapping(T todoc, T fromdoc)
        {
            _todoc = todoc;
            _fromdoc = fromdoc;
        }


        /// <summary>
        /// Updates one target property from the source property of the same name; properties marked
        /// Ignore are left untouched.
        /// </summary>
        private void UpdateProperty(Property toProp, bool erasechanges = false)
        {

            if (!toProp.Ignore)
            {                

                var fromProp = _fromdoc.Property(toProp.Name);
                // A missing source property, or one whose PropertyType differs, leaves the target
                // property as it is.
                if (fromProp is null || fromProp.PropertyType != toProp.PropertyType)
                {
                    return;
                }

                // Enumerables are tested first, so a collection of documents goes through
                // ProcessEnumerable rather than the document branches below.
                if (toProp.IsEnumerable)
                {
                    ProcessEnumerable(toProp);
                }
                else if (toProp.IsSubDocument)
                {
                    //if subdocument, we need to check source documents subdocument for updates
                    var subDoc = toProp.Get() as ISubDocument;
                    var srcSubdoc = fromProp.Get() as ISubDocument;
                    if (subDoc != null && srcSubdoc != null)
                    {
                        // Both sides hold a subdocument: the source is copied into the existing
                        // target instance, which keeps its identity.
                        UpsertService.FullCopyDocTo(srcSubdoc, subDoc, erasechanges);
                    }
                    else if (srcSubdoc != null)
                    {
                        // The target has none: a clone is stored so the two documents do not share
                        // the subdocument instance.
                        subDoc = ObjectCopier.Clone(srcSubdoc);
                        toProp.Set(subDoc);
                    }
                    else //we didn't find a subdoc, so remove it
                    {
                        //check to see that is writable, or initalize and fill
                        if (srcSubdoc is null && toProp.CanWrite)
                        {
                            // The source has no subdocument: a writable target property is
                            // cleared; otherwise an existing target subdocument is reset by
                            // copying a freshly constructed default instance into it.
                            toProp.Set(null);
                        }
                        else if (srcSubdoc is null && subDoc != null && fromProp.HasDefaultConstructor)
                        {
                            UpsertService.FullCopyDocTo(Activator.CreateInstance(fromProp.PropertyType) as ISubDocument, subDoc, erasechanges);
                        }
                    }
                }
                else if (toProp.IsDocument)
                {
                    //if document, we need to check source documents subdocument for updates
                    var doc = toProp.Get() as IMainDocument;
                    var srcdoc = fromProp.Get() as IMainDocument;
                    if (doc != null && srcdoc != null)
                    {
                        // Both documents present: they are merged recursively rather than
                        // replaced.
                        UpsertService.UpsertDocFrom(doc, srcdoc, erasechanges);
                    }
                    else if (srcdoc != null) //no dest doc yet, so put a copy of the source into the dest
                    {
                        // Unlike the subdocument branch, a null source document leaves the
                        // target's document in place.
                        doc = ObjectCopier.Clone(srcdoc);
                        toProp.Set(doc);
                    }
                }
                else //other properites that don't require special processing.
                {
                    // Plain values are overwritten only when writable and either not reported
                    // changed by PropertyEX.IsChanged or erasechanges is true; e.g. with
                    // erasechanges false a locally edited value keeps its edit.
                    if (toProp.CanWrite && (!PropertyEX.IsChanged(toProp) || erasechanges)) //if it is unchanged, then just do property assign
                    {                        
                        toProp.Set(fromProp.Get());
                    }
                }

            }
        }

        /// <summary>
        /// Brings a collection property in line with the source. Arrays and lists of string, int,
        /// double or decimal are replaced wholesale, document collections and lists of documents
        /// are merged by Id, string-keyed document dictionaries are upserted per key, other
        /// writable properties are reassigned and read-only ones are copied in place.
        /// </summary>
        private void ProcessEnumerable(Property newProp)
        {
            try
            {
                var prop = _fromdoc.Property(newProp.Name);
                if (newProp.IsArray && newProp.CanWrite)
                {
                    // A null source array is replaced by the property's default array, so the
                    // target is emptied rather than left stale.
                    var ar = prop.Get() ?? prop.DefaultArray();
                    SetEnumerable((dynamic)newProp, (dynamic)ar);
                }
                else if (newProp.IsEnumerableOf<string>() || newProp.IsEnumerableOf<int>() || newProp.IsEnumerableOf<double>() || newProp.IsEnumerableOf<decimal>())
                {
                    var ar = prop.Get() ?? prop.DefaultEnumerable();
                    SetEnumerable((dynamic)newProp, (dynamic)ar);
                }
                else if (newProp.IsDocumentCollection())
                {
                    var doc = _fromdoc as IDocument;
                    var dest = _todoc as IDocument;
                    // A missing collection on either side is replaced by a default built for its
                    // owning document before merging.
                    var collection = MergeDocs((dynamic)newProp.Get() ?? newProp.DefaultEnumerable(dest, newProp.Name), (dynamic)prop.Get() ?? prop.DefaultEnumerable(doc, newProp.Name), newProp);
                    SetDocCollection((dynamic)newProp, (dynamic)collection);
                }
                else if (newProp.IsDictionaryOf<string, IDocument>())
                {
                    var destItems = newProp.Get() as IDictionary<string, IDocument>;
                    var sourceItems = prop.Get() as IDictionary<string, IDocument>;
                    if (destItems != null && sourceItems != null)
                    {
                        // The union of keys is walked, but only keys present in the source are
                        // acted on, so target-only entries survive; e.g. target {a, b} and source
                        // {b, c} keep a and write b and c from the source through SafeUpsert.
                        // Nothing happens if either dictionary is null.
                        foreach (var item in destItems.Keys.Concat(sourceItems.Keys).Distinct())
                        {
                            if (sourceItems.ContainsKey(item))
                            {
                                destItems.SafeUpsert(item,  sourceItems[item]);
                            }
                        }
                    }
                }
                else if (newProp.IsEnumerableOf<IDocument>())
                {
                    // Document lists that are not IDocumentCollection go through MergeLists
                    // directly, without parent information.
                    var lst = MergeLists((dynamic)newProp.Get() ?? newProp.DefaultEnumerable(), (dynamic)prop.Get() ?? prop.DefaultEnumerable());
                    SetEnumerable((dynamic)newProp, (dynamic)lst);
                }
                else if (newProp.CanWrite)
                {
                    newProp.Set(prop.Get());
                }
                else //we are dealing with an object instance
                {
                    // A read-only property outside the cases above is filled in place through
                    // EnumerableInPlaceCopy.TryCopy.
                    EnumerableInPlaceCopy.TryCopy(newProp.Get(), prop.Get());
                }
            }
            catch (Exception ex)
            {
                // A failure is sent to the error service without awaiting and is swallowed, so the
                // remaining properties are still processed.
                _ = ErrorServiceFactory.Create(null).SendAsync(ex);
            }
        }

        /// <summary>
        /// A writable document-collection property receives the new collection; otherwise an
        /// existing collection instance is cleared and refilled so the target keeps its own object.
        /// If neither applies, nothing changes.
        /// </summary>
        private void SetDocCollection<D>(Property p, IDocumentCollection<D> items) where D : class, IDocument
        {
            if (p.IsDocumentCollection() && p.CanWrite)
            {
                p.Set(items);
            }
            else if (p.Get() is IDocumentCollection<D> coll)
            {
                coll.Clear();
                foreach (var i in items)
                {
                    coll.Add(i);
                }
            }          
        }

        /// <summary>
        /// Writes items into an enumerable property. A read-only array is left as it is; an
        /// existing list or ICollection&lt;D&gt; is emptied and refilled in place; any other case
        /// goes through the property's SetEnumerable.
        /// </summary>
        private void SetEnumerable<D>(Property p, IEnumerable<D> items)
        {
            if (p.IsArray)
            {
                if (p.CanWrite)
                {
                    p.Set(items);
                }
            }
            else
            {
                if (p.IsList)
                {
                    if (p.Get() is IList lst)
                    {
                        lst.Clear();
                        foreach (var i in items)
                        {
                            lst.Add(i);
                        }
                    }
                    else
                    {
                        p.SetEnumerable(items);
                    }
                }
                else if (p.IsCollectionOf<D>())
                {
                    if (p.Get() is ICollection<D> cl)
                    {
                        cl.Clear();
                        foreach (var i in items)
                        {
                            cl.Add(i);
                        }
                    }
                    else
                    {
                        p.SetEnumerable(items);
                    }
                }
                else
                {
                    p.SetEnumerable(items);
                }

            }
        }

        /// <summary>
        /// Builds a fresh collection for the target from the merged items. Parent details come from
        /// the target's current collection, and its WatchProperty takes precedence over the
        /// property's own.
        /// </summary>
        private IDocumentCollection<D> MergeDocs<D>(IDocumentCollection<D> items, IDocumentCollection<D> updatedItems, Property p) where D : class, IDocument
        {
            var lst = MergeLists<D>(items, updatedItems);
            var col = p.DefaultEnumerable(_todoc, p.Name) as IDocumentCollection<D>;
            if (items != null)
            {
                var pr = items.ParentInfo;
                if (pr != null)
                {
                    var wp = pr.WatchProperty ?? p.WatchProperty; //yes, this is a tad confusing
                    col.SetParentDoc(_todoc, pr.Property, wp);
                }
            }
            foreach (var item in lst)
            {
                col.Add(item);
            }
            return col;
        }

        /// <summary>
        /// Pairs target items with source items by Id. The result has one entry per source key: a
        /// matching target item is kept and merged from its source twin, an unmatched source item
        /// is added as it is, and target items absent from the source are dropped.
        /// </summary>
        private IList<D> MergeLists<D>(IEnumerable<D> items, IEnumerable<D> updatedItems) where D : IDocument
        {
            // A null source yields null; a null target yields a copy of the source list.
            if (updatedItems is null) return null;

            if (items is null) return updatedItems.ToList();

            var result = new List<D>();

            // With duplicate Ids the first target item but the last source item wins. Items
            // without an Id get keys item0, item1 and so on, counted separately in each list, so
            // the n-th Id-less target item pairs with the n-th Id-less source item.
            Dictionary<string, D> itemsById = IndexById(items, keepFirst: true);
            Dictionary<string, D> updatesById = IndexById(updatedItems, keepFirst: false); // later wins

            foreach (var kvp in updatesById)
            {
                D updated = kvp.Value;
                string key = kvp.Key;

                // Example: target [A(1), B(2)] and source [A'(1), C(3)] give [A merged from A',
                // C]; B is dropped.
                if (itemsById.ContainsKey(key))
                {
                    D existing = itemsById[key];

                    // Case 1: Both subdocs
                    if (existing is ISubDocument sd && updated is ISubDocument usd)
                    {
                        UpsertService.UpsertSubDocFrom(sd, usd, false);
                    }
                    // Case 2: Both top-level docs
                    else if (existing is IMainDocument md && updated is IMainDocument umd)
                    {
                        UpsertService.UpsertDocFrom(md, umd, false);
                    }

                    // If the pair is not two subdocuments or two main documents, the target item
                    // is kept without merging.
                    result.Add(existing);
                    continue;
                }

                // Otherwise, just add the updated doc
                result.Add(updated);
            }

            return result;
        }
        /// <summary>
        /// Keys documents by Id, comparing ordinally and case-sensitively.
        /// </summary>
        private static Dictionary<string, D> IndexById<D>(IEnumerable<D> docs, bool keepFirst)
            where D : IDocument
        {
            var byId = new Dictionary<string, D>(StringComparer.Ordinal);

            int i = 0;
            foreach (var d in docs)
            {
                if (string.IsNullOrEmpty(d.Id))
                {
                    byId[$"item{i++}"] = d;
                    continue;
                }

                if (keepFirst) byId.TryAdd(d.Id, d);     // don't overwrite existing
                else byId[d.Id] = d;                     // last writer wins
            }
            return byId;
        }

        /// <summary>
        /// Merges every target property, keeping locally changed plain values unless erasechanges
        /// is set.
        /// </summary>
        public void Upsert(bool erasechanges = false)
        {
            Action toinvoke = new Action(() =>
            {
                foreach (var p in _todoc.Properties())
                {
                    UpdateProperty(p, erasechanges);
                }
            });
            // The whole property walk runs as a single callback on the current dispatcher.
            DispatcherService.CurrentDispatcher.Invoke(toinvoke);
        }
        public void UpsertCopy(bool erasechanges = true)
        {
            // Identity and storage metadata names are skipped so the target keeps its own values
            // for them; names must match exactly. erasechanges defaults to true here, so local
            // edits are overwritten.
            List<string> copyexclusions = ["Id", "ETag", "timestamp", "SelfLink", "createdBy", "ResourceId"];
            Action toinvoke = new Action(() =>
            {
                foreach (var p in _todoc.Properties())
                {
                    if (!copyexclusions.Contains(p.Name))
                    {
                        UpdateProperty(p, erasechanges);
                    }
                }
            });
            DispatcherService.CurrentDispatcher.Invoke(toinvoke);
        }

        /// <summary>
        /// Same as UpsertCopy, with caller-supplied property names added to the fixed exclusions.
        /// </summary>
        public void UpsertCopy(bool erasechanges, params string[] exclusions)
        {
            List<string> copyexclusions = ["Id", "ETag", "timestamp", "SelfLink", "createdBy", "ResourceId"];
            copyexclusions.AddRange(exclusions);
            Action toinvoke = new Action(() =>
            {
                foreach (var p in _todoc.Properties())
                {
                    if (!copyexclusions.Contains(p.Name))
                    {
                        UpdateProperty(p, erasechanges);
                    }
                }
            });
            DispatcherService.CurrentDispatcher.Invoke(toinvoke);
        }

        public void FullUpsertCopy(bool erasechanges, params string[] exclusions)
        {
            // Unlike UpsertCopy, Id is not excluded, so it is copied under the same rules as other
            // plain values.
            List<string> copyexclusions = ["ETag", "timestamp", "SelfLink", "createdBy", "ResourceId"];
            copyexclusions.AddRange(exclusions);
            Action toinvoke = new Action(() =>
            {
                foreach (var p in _todoc.Properties())
                {
                    if (!copyexclusions.Contains(p.Name))
                    {
                        UpdateProperty(p, erasechanges);
                    }
                }
            });
            DispatcherService.CurrentDispatcher.Invoke(toinvoke);
        }

    }
}
