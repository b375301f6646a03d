using System.Net;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// The body of a business merge request: the record to keep and the record to merge
/// away, by id.
/// </summary>
public sealed class BusinessMergeRequest
{
    /// <summary>The record to keep — the merge's destination.</summary>
    public string KeepId { get; set; } = string.Empty;

    /// <summary>The record to merge away. Deleted once nothing references it.</summary>
    public string OldId { get; set; } = string.Empty;
}

/// <summary>
/// One document the merge rewrote, by stored type and id, so a failed run names exactly
/// what already changed.
/// </summary>
/// <param name="DocType">The document's stored family, e.g. <c>"business"</c>, <c>"order"</c>.</param>
/// <param name="Id">The document's id.</param>
public sealed record BusinessMergeRef(string DocType, string Id);

/// <summary>
/// What the merge reports back. <see cref="Repointed"/> is every document touched, the
/// merge target included. <see cref="Keep"/> is the record the caller stays on, and
/// <see cref="DeletedId"/> is the old record's id once it is recycled.
/// </summary>
public sealed class BusinessMergeResult
{
    /// <summary>Whether the merge ran to the end. On failure <see cref="Message"/> is what to show.</summary>
    public bool Succeeded { get; set; }

    /// <summary>
    /// True when the old business was already gone — a retry that only repointed
    /// leftovers. Reported as success too.
    /// </summary>
    public bool AlreadyMerged { get; set; }

    /// <summary>The kept record as it stands after a successful merge.</summary>
    public business Keep { get; set; }

    /// <summary>The merged-away record's id, or <see langword="null"/> if it was not recycled.</summary>
    public string DeletedId { get; set; }

    /// <summary>The server status — <c>200</c> success, or the failing call's outcome.</summary>
    public int Status { get; set; } = (int)HttpStatusCode.OK;

    /// <summary>User-facing summary on success, or the reason for <see cref="Status"/> on failure.</summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>Every document rewritten, the merge target included, in the order they were saved.</summary>
    public List<BusinessMergeRef> Repointed { get; set; } = new();

    /// <summary>
    /// An identified failure. <paramref name="done"/> is what had already been saved, so
    /// the caller can say exactly that much changed.
    /// <paramref name="failedId"/> names the document a save turned down; a read failure
    /// has no such document.
    /// </summary>
    public static BusinessMergeResult Fail(HttpStatusCode status, string message,
            List<BusinessMergeRef> done = null, string failedId = null)
    {
        // A null done becomes an empty list, so Repointed is never null.
        return new BusinessMergeResult
        {
            Succeeded = false,
            Status = (int)status,
            Message = message,
            FailedId = failedId,
            Repointed = done ?? new(),
        };
    }

    /// <summary>The document a save could not write, when there was one.</summary>
    public string FailedId { get; set; }
}

/// <summary>
/// How documents refer to a business, and how those references are read and rewritten
/// by a merge.
/// </summary>
public static class BusinessReferences
{
    /// <summary>Whether the id names a business, so a missing record is answered with a 404.</summary>
    public static bool IsBusinessId(string id) => ExpectedTypes(id) is not null;

    /// <summary>
    /// Whether the stored family of a record that could not be loaded is one the id's
    /// prefix allows, so the record is there but unreadable rather than absent.
    /// </summary>
    /// <param name="id">The id the load was for.</param>
    /// <param name="storedDocType">The stored family, e.g. <c>"customer"</c>; <see langword="null"/> when nothing is stored there.</param>
    public static bool IsStoredBusiness(string id, string storedDocType)
    {
        return storedDocType is not null
            && ExpectedTypes(id) is { } types
            && Array.Exists(types, t => string.Equals(t, storedDocType, StringComparison.Ordinal));
    }

    private static string[] ExpectedTypes(string id)
    {
        // A null or empty id names no business, so the merge refuses it before any load.
        if (string.IsNullOrEmpty(id)) return null;
        var sep = id.IndexOf('~');
        // The id must have a non-empty prefix and a non-empty tail around the first '~'. So
        // "customer~12" allows customer or business, while "~12" and "customer~" name no business.
        if (sep <= 0 || sep == id.Length - 1) return null;
        return id[..sep] switch
        {
            "customer" => new[] { "customer", "business" },
            "vender" => new[] { "vender", "business" },
            "business" => new[] { "customer", "vender", "business" },
            _ => null,
        };
    }

    /// <summary>Whether a persisted document points at a business through its customer, sold-to or prospect.</summary>
    /// <param name="businessId">The id being checked.</param>
    public static bool Refers(TDocument doc, string businessId)
    {
        if (string.IsNullOrEmpty(businessId)) return false;
        return doc switch
        {
            bid b => b.customer?.Id == businessId || b.soldtoId == businessId,
            job j => j.customer?.Id == businessId || j.soldtoId == businessId,
            orderbase o => o.prospect?.Id == businessId,
            _ => false,
        };
    }

    /// <summary>
    /// Points the document's every business reference that names <paramref name="oldId"/>
    /// at <paramref name="keep"/>.
    /// </summary>
    /// <param name="oldId">The id being merged away.</param>
    /// <returns>Whether anything changed, so the caller can skip documents that needed nothing.</returns>
    public static bool Repoint(TDocument doc, business keep, string oldId)
    {
        if (string.IsNullOrEmpty(oldId) || keep is null) return false;
        var changed = false;
        switch (doc)
        {
            case bid b:
                if (b.customer?.Id == oldId) { b.customer = keep; changed = true; }
                if (b.soldtoId == oldId) { b.soldtoId = keep.Id; changed = true; }
                break;
            case job j:
                if (j.customer?.Id == oldId) { j.customer = keep; changed = true; }
                if (j.soldtoId == oldId) { j.soldtoId = keep.Id; changed = true; }
                break;
            case orderbase o:
                // Orders hold a link built from keep, not keep itself.
                if (o.prospect?.Id == oldId) { o.prospect = businessLink.Create(keep); changed = true; }
                break;
        }
        return changed;
    }

    /// <summary>
    /// Renames glue stubs that link to one of <paramref name="orderIds"/> and still show
    /// the old record's name.
    /// </summary>
    public static bool RefreshGlueNames(TDocument doc, IReadOnlySet<string> orderIds,
            string oldName, string newName)
    {
        if (string.IsNullOrEmpty(oldName) || string.Equals(oldName, newName, StringComparison.Ordinal))
            return false;

        var changed = false;
        foreach (var g in GlueOf(doc))
        {
            if (g.LinkToId is { } linked && orderIds.Contains(linked)
                && string.Equals(g.Name, oldName, StringComparison.Ordinal))
            {
                // A null new name is written as an empty string.
                g.Name = newName ?? string.Empty;
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// The document's glue. Documents that do not implement <see cref="IGlueable"/> are
    /// read through a <c>Glue</c> property by reflection.
    /// </summary>
    private static IEnumerable<Glue> GlueOf(TDocument doc)
    {
        if (doc is IGlueable glueable) return glueable.Glue ?? Enumerable.Empty<Glue>();
        var prop = doc.GetType().GetProperty("Glue");
        return prop?.GetValue(doc) as IEnumerable<Glue> ?? Array.Empty<Glue>();
    }

    /// <summary>
    /// Copies the old record's contact people and contact info onto the merge target:
    /// people the target does not already have by <c>Id</c>, and info entries the target
    /// does not already have with the same type and value.
    /// </summary>
    public static bool MergeContactsInto(business keep, business old)
    {
        var changed = false;
        foreach (var c in (old.Contacts ?? new()).ToList())
        {
            // People are matched by Id only. Either record's list may be null; keep's is created
            // when needed.
            if (c is not null && !(keep.Contacts ??= new()).Any(k => k.Id == c.Id))
            {
                keep.Contacts.Add(c);
                changed = true;
            }
        }
        foreach (var c in (old.communications ?? new()).ToList())
        {
            if (c is not null && !(keep.communications ??= new()).Any(
                    k => k.type == c.type && SameValue(k.value, c.value)))
            {
                keep.communications.Add(c);
                changed = true;
            }
        }
        return changed;
    }

    private static bool SameValue(string a, string b) =>
        string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(),
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The role a merge would drop, as a word for the refusal message — or
    /// <see langword="null"/> when the kept record carries every role the old one has.
    /// </summary>
    public static string MissingKind(business keep, business old)
    {
        if (old.IsCustomer && !keep.IsCustomer) return "customer";
        if (old.IsVendor && !keep.IsVendor) return "vendor";
        return null;
    }

    /// <summary>
    /// The stored field names a business reference is kept in.
    /// </summary>
    public static readonly IReadOnlyList<string> Fields =
        ["customer.Id", "customer.id", "prospect.id", "prospect.Id", "vender.id", "vender.Id", "soldtoId"];
}

/// <summary>
/// Server-side business merge: repoints every document that refers to the old record,
/// merges its contacts into the kept record, and recycles the old record.
/// </summary>
public static class BusinessMerge
{
    private const string KeepNotFound = "The record to keep was not found. It may have been deleted.";
    private const string OldNotFound = "The record to merge was not found.";

    /// <summary>The refusal shown when a dual-role merge lacks either edit right.</summary>
    public const string DualRoleRightsMessage =
        "Merging a customer that is also a vendor needs both Customers and Vendors edit rights.";

    /// <summary>
    /// Merges <paramref name="oldId"/> into <paramref name="keepId"/>: enumerate referrers,
    /// re-point them, merge contact people + info lists, save the keep then each doc, then
    /// recycle old.
    /// </summary>
    /// <remarks>
    /// A write that fails stops the merge; <see cref="BusinessMergeResult.Repointed"/> lists
    /// what had already been saved. A retry from a half-finished run is safe: repointing an
    /// already-repointed document is a no-op, merging contacts skips entries already present,
    /// and an old record that is no longer stored is reported as already merged.
    /// </remarks>
    public static async Task<BusinessMergeResult> RunAsync(IBusinessMergeStore store, user u,
            string keepId, string oldId)
    {
        if (string.IsNullOrWhiteSpace(keepId) || string.IsNullOrWhiteSpace(oldId))
            return BusinessMergeResult.Fail(HttpStatusCode.BadRequest, "Choose the record to keep and the record to merge.");

        if (string.Equals(keepId, oldId, StringComparison.Ordinal))
            return BusinessMergeResult.Fail(HttpStatusCode.BadRequest, "A record cannot be merged into itself.");

        if (!BusinessReferences.IsBusinessId(keepId))
            return BusinessMergeResult.Fail(HttpStatusCode.NotFound, KeepNotFound);

        if (!BusinessReferences.IsBusinessId(oldId))
            return BusinessMergeResult.Fail(HttpStatusCode.NotFound, OldNotFound);

        var done = new List<BusinessMergeRef>();
        // The old record's version as loaded, so recycling it fails if it changed since.
        string oldEtag;

        try
        {
            var keep = await store.LoadBusiness(keepId);
            if (keep is null)
            {
                // Something stored under the id that could not be loaded is a read failure,
                // not a missing record. Either way nothing has been saved yet.
                var storedType = await store.StoredType(keepId);
                return BusinessReferences.IsStoredBusiness(keepId, storedType)
                    ? BusinessMergeResult.Fail(HttpStatusCode.ServiceUnavailable,
                        "The record to keep could not be read. Try again.")
                    : BusinessMergeResult.Fail(HttpStatusCode.NotFound, KeepNotFound);
            }

            var old = await store.LoadBusiness(oldId);
            if (old is null)
            {
                // Nothing stored means an earlier run already recycled it, and the merge
                // goes on to repoint leftovers; anything stored that failed to load stops here.
                var storedType = await store.StoredType(oldId);
                // Only a null stored type means "already gone". In that case old stays null and
                // the run continues as a leftover-repointing retry.
                if (storedType is not null)
                {
                    return BusinessReferences.IsStoredBusiness(oldId, storedType)
                        ? BusinessMergeResult.Fail(HttpStatusCode.ServiceUnavailable,
                            "The record to merge could not be read. Try again.")
                        : BusinessMergeResult.Fail(HttpStatusCode.NotFound, OldNotFound);
                }
            }

            // Kinds are settled from the ids before MissingKind and the dual-role check read
            // IsCustomer and IsVendor.
            keep.EnsureKindFromId();
            old?.EnsureKindFromId();

            // Read before anything below can write it — see the note above.
            oldEtag = old?.ETag;

            // The role check needs the old record, so a retry after recycling skips it.
            if (old is not null && BusinessReferences.MissingKind(keep, old) is { } missing)
            {
                return BusinessMergeResult.Fail(HttpStatusCode.BadRequest,
                    $"{Display(old)} is a {missing} and {Display(keep)} is not. " +
                    $"Merge it into a {missing} record so it keeps that role.");
            }

            if (!await CardsAuthorization.SaveAuthorized(u, keep)
                || (old is not null && !await CardsAuthorization.SaveAuthorized(u, old)))
            {
                return BusinessMergeResult.Fail(HttpStatusCode.Forbidden,
                    "You need edit permission on both records to merge them.");
            }

            if (!HasDualRoleMergeRights(u, keep, old))
            {
                return BusinessMergeResult.Fail(HttpStatusCode.Forbidden, DualRoleRightsMessage);
            }

            var referrers = await store.FindReferencing(oldId);
            var docs = new Dictionary<string, TDocument>(StringComparer.Ordinal);
            // Keying by id collapses a document returned more than once into a single save.
            foreach (var referrer in referrers)
                docs[referrer.Id] = referrer;

            var oldName = old?.name;
            var glueOnly = new HashSet<string>(StringComparer.Ordinal);
            IReadOnlySet<string> orderIds = new HashSet<string>(StringComparer.Ordinal);
            // Glue renaming runs only when the old name is non-empty and differs from the kept
            // name. Otherwise nothing shows the old name to replace.
            if (old is not null && !string.IsNullOrEmpty(oldName)
                && !string.Equals(oldName, keep.name, StringComparison.Ordinal))
            {
                var ids = new HashSet<string>(
                    referrers.OfType<orderbase>().Select(o => o.Id), StringComparer.Ordinal);
                // The kept record's orders are included because an earlier, partial run may
                // already have repointed some of the old record's orders to it.
                ids.UnionWith(await store.FindOrderIds(keepId));
                orderIds = ids;

                if (ids.Count > 0)
                {
                    foreach (var doc in await store.FindGlueNamed(oldName))
                    {
                        // Referrers are skipped here because the main loop renames their glue
                        // alongside the repoint.
                        if (docs.ContainsKey(doc.Id)) continue;
                        if (BusinessReferences.RefreshGlueNames(doc, ids, oldName, keep.name))
                        {
                            docs[doc.Id] = doc;
                            // These documents have already been renamed and hold no business
                            // reference, so the save loop must not repoint them.
                            glueOnly.Add(doc.Id);
                        }
                    }
                }
            }

            // Every document type's save permission is checked before anything writes.
            var denied = new List<string>();
            // Only the first document of each runtime type is checked, on the rule that save
            // rights go by document type.
            foreach (var group in docs.Values.GroupBy(d => d.GetType()))
            {
                if (!await CardsAuthorization.SaveAuthorized(u, group.First()))
                    denied.Add(group.First().docType);
            }
            if (denied.Count > 0)
            {
                return BusinessMergeResult.Fail(HttpStatusCode.Forbidden,
                    "You need edit permission on " +
                    string.Join(", ", denied.Distinct()) + " to merge. Nothing was changed.");
            }

            // The kept record is saved before any referrer. If that save fails, nothing else has
            // been written yet.
            if (old is not null && BusinessReferences.MergeContactsInto(keep, old))
            {
                var (savedContacts, kept) = await store.Save(keep);
                if (!savedContacts)
                    return BusinessMergeResult.Fail(HttpStatusCode.Conflict,
                        $"Saving {Display(keep)} failed. Nothing else was changed; " +
                        $"{Display(old)} was not deleted.", done, keep.Id);

                // Continue with the saved copy when the store returns one.
                if (kept is business saved) keep = saved;

                done.Add(new BusinessMergeRef(keep.docType, keep.Id));
            }

            foreach (var d in docs.Values)
            {
                if (!glueOnly.Contains(d.Id))
                {
                    // The change flag is ignored, and every collected document is saved even if
                    // repointing changed nothing.
                    BusinessReferences.Repoint(d, keep, oldId);
                    BusinessReferences.RefreshGlueNames(d, orderIds, oldName, keep.name);
                }

                var (saved, _) = await store.Save(d);
                if (!saved)
                    return BusinessMergeResult.Fail(HttpStatusCode.Conflict,
                        $"Updating {d.docType} {d.Id} failed after {done.Count} change(s). " +
                        $"{(old is null ? "" : $"{Display(old)} was not deleted. ")}" +
                        "Run the merge again to finish.", done, d.Id);

                done.Add(new BusinessMergeRef(d.docType, d.Id));
            }

            // Verify: any remaining referrer means the merge failed even if the per-document
            // save calls did not raise — do not recycle the old record.
            var leftover = await store.FindReferencing(oldId);
            if (leftover.Count > 0)
            {
                return BusinessMergeResult.Fail(HttpStatusCode.Conflict,
                    $"{leftover.Count} document(s) still reference the merged record " +
                    $"({string.Join(", ", leftover.Take(5).Select(l => l.Id))}). " +
                    "It was not deleted. Run the merge again to finish.", done);
            }

            string deleted = null;
            if (old is not null)
            {
                // A missing version is treated as a failed recycle, so the old record is never
                // deleted without a version check.
                if (string.IsNullOrEmpty(oldEtag) || !await store.Recycle(old, oldEtag))
                {
                    // A stored version that no longer matches means the old record was edited
                    // after this merge loaded it; the message says which case happened.
                    var current = await store.LoadBusiness(old.Id);
                    // A current record that cannot be loaded, or whose version still matches, gets
                    // the generic delete-failed message.
                    if (current is not null && !string.Equals(current.ETag, oldEtag, StringComparison.Ordinal))
                    {
                        return BusinessMergeResult.Fail(HttpStatusCode.Conflict,
                            $"{Display(old)} changed during the merge, so nothing was deleted. " +
                            "Run the merge again to bring over the change.", done, old.Id);
                    }
                    return BusinessMergeResult.Fail(HttpStatusCode.Conflict,
                        $"Every reference now points at {Display(keep)}, but deleting {Display(old)} failed. " +
                        "Run the merge again to finish.", done, old.Id);
                }
                deleted = old.Id;
            }

            return new BusinessMergeResult
            {
                Succeeded = true,
                Status = (int)HttpStatusCode.OK,
                AlreadyMerged = old is null,
                Keep = keep,
                DeletedId = deleted,
                Repointed = done,
                Message = old is null
                    ? $"Already merged. {done.Count} leftover reference(s) repointed to {Display(keep)}."
                    : $"Merged {Display(old)} into {Display(keep)}. " +
                      $"{done.Count(r => r.Id != keep.Id)} document(s) repointed.",
            };
        }
        catch (Exception ex)
        {
            // Whatever was saved before the exception is still reported through done. No FailedId
            // is set, because the failing call is not known here.
            return BusinessMergeResult.Fail(HttpStatusCode.InternalServerError,
                $"The merge stopped: {ex.Message}. The merged record was not deleted. " +
                "Run the merge again to finish.", done, null);
        }
    }

    /// <summary>
    /// A merge involving a dual-role record needs both component rights (<c>Customers</c>
    /// and <c>Vendors</c>), not either one. Single-role pairs keep the ordinary save check.
    /// </summary>
    public static bool HasDualRoleMergeRights(user u, business keep, business old)
    {
        // A missing old record is not dual-role, so a retry after recycling depends only on the
        // kept record.
        if (!IsDualRole(keep) && !IsDualRole(old)) return true;
        return u is not null
            && CardsAuthorization.IsEditAuthorized(u, "Customers")
            && CardsAuthorization.IsEditAuthorized(u, "Vendors");
    }

    private static bool IsDualRole(business b)
    {
        if (b is null) return false;
        var stored = b.IdStringParts().Item1;
        // Only a record whose id prefix is "business" can count as dual-role. A customer~ or
        // vender~ id never does, whatever its flags say.
        return stored != "customer" && stored != "vender" && b.IsCustomer && b.IsVendor;
    }

    /// <summary>
    /// A blank name falls back to the id, so messages always name something.
    /// </summary>
    private static string Display(business b) => string.IsNullOrWhiteSpace(b.name) ? b.Id : b.name;
}
