/*
 * Validates material records against cached material types (mtype) and sizes (msize), and serves
 * alias lists, grade lists, size searches and purchaseable nesting items from that cache. Lookups
 * first await any load still running (Loading or LoadingMTypes) and then query loc.Cache. Writes
 * go to rep under mtypelock or msizelock. ValidateSize normalises a material's type, size and
 * grade, links it through mtypeId and msizeId, and writes field errors. ToStorage and LoadStorage
 * snapshot and restore the items, and UseCompany empties the cache when the company changes.
 */
using Cards.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

partial class MTypeMSizeCache
{
    /// <summary>
    /// Time at which the last completed load started, used as the "changed since" point for
    /// incremental loads; null means the next load fetches everything.
    /// </summary>
    private DateTime? lastLoad;
    private string? companyId;

    private DateTime Now => DateTime.Now;

    public async Task<mtype?> FindMType(IMaterial mat)
    {
        // The material key supplies the type alias; only the type part is used here.
        var key = mat.Key();
        return await FindMTypeByAlias(key.type);
    }

    public async Task<IEnumerable<string>> GetMSizeAliases(string type)
    {
        await Loading();
        var mt = await LocalFindMType(type);
        if (mt != null)
        {
            // Sizes are matched to the type by mtypeId and their alias display names are
            // de-duplicated; Where and SelectMany are deferred, so the filtering runs when the
            // caller enumerates the result.
            var result = loc.Cache<msize>().AllItems().Where(ms => ms.mtypeId == mt.Id).SelectMany(ms => ms.Aliases.Select(a => a.Name)).Distinct();
            return result;
        }
        return [];
    }

    public async Task<IEnumerable<string>> GetMTypeAliases()
    {
        await Loading();
        var result = loc.Cache<mtype>().AllItems().SelectMany(ms => ms.Aliases.Select(a => a.Name)).Distinct();
        return result;
    }
    public async Task<IEnumerable<string>> GetGrades(string type, string size)
    {
        // Resolves type and size by alias; an unknown type or size gives an empty grade list
        // rather than null.
        var msize = await FindMSize(type, size);
        if (msize != null)
            return await msize.AllGrades(this);
        return [];
    }

    public async Task<mtype?> FindMTypeByAlias(string? mtypeAlias)
    {
        if (mtypeAlias == null)
            return null;
        // Only the type load is awaited, so a size load still in progress does not delay a type
        // lookup.
        await LoadingMTypes();
        var m = await LocalFindMType(mtypeAlias);
        if (m != null)
            return m;
        return null;
    }

    private mtype? StoreMType(mtype type)
    {
        // Takes the same lock as LoadMTypes, so a single store never interleaves with a bulk load
        // writing mtypes.
        lock (mtypelock)
        {
            return rep.StoreItem(type);
        }
    }

    private msize? StoreMSize(msize size)
    {
        lock (msizelock)
        {
            return rep.StoreItem(size);
        }
    }

    public async Task<mtype?> FindMTypeById(string? mtypeId)
    {
        try
        {
            // Null, empty or whitespace ids return null before any load is awaited.
            if (mtypeId.IsNullOrWhiteSpace())
                return null;
            await Loading();
            return loc.Cache<mtype>().AllItems().Where(m => m.Id == mtypeId).FirstOrDefault();
        }
        catch (Exception ex)
        {
            // Failures, including a faulted load, are reported through loc.SendError and turn into
            // a null result.
            await loc.SendError(ex);
        }
        return null;
    }

    internal static void ClearMaterialErrors(IMaterial mat)
    {
        mat.ClearError("type");
        mat.ClearError("size");
        mat.ClearError("grade");
    }

    const string gradeError = "grade is invalid";
    const string sizeError = "size is invalid";
    const string typeError = "type is invalid";

    /// <summary>
    /// For purchase order lines, PurchaseOrderTypeSizeRule supplies the errors and the generic type
    /// or size message is not added; otherwise typeMissing chooses between the type error and the
    /// size error.
    /// </summary>
    internal static void AddMaterialErrors(IMaterial mat, bool purchaseOrderLine, bool typeMissing, List<(string Name, string Error)> errors)
    {
        if (purchaseOrderLine)
        {
            foreach ((string name, string error) in PurchaseOrderTypeSizeRule.Errors(mat.type, false))
                errors.Add((name, error));
            return;
        }

        if (typeMissing)
            errors.Add(("type", typeError));
        else
            errors.Add(("size", sizeError));
    }

    public Task ValidateSize(IMaterial mat)
    {
        return ValidateSize(mat, false);
    }

    public Task ValidatePurchaseOrderLine(IMaterial mat)
    {
        return ValidateSize(mat, true);
    }

    /// <summary>
    /// Steps run in a fixed order: the purchase order exemption, then the empty type, then full
    /// validation. Errors are written only after the catalog link has been cleared, so a material
    /// that carries errors never keeps stale mtypeId or msizeId values.
    /// </summary>
    private async Task ValidateSize(IMaterial mat, bool purchaseOrderLine)
    {
        try
        {
            if (purchaseOrderLine && !PurchaseOrderTypeSizeRule.RequiresValidSize(mat.type))
            {
                ClearMaterialErrors(mat);
                // An exempt line with an empty type keeps its ids; only a non-empty, exempt type
                // drops the link.
                if (!mat.type.IsEmpty())
                    ClearCatalogLink(mat);
                return;
            }

            // An empty type counts as "nothing to check": errors are cleared but any existing link
            // is left as it is.
            if (mat.type.IsEmpty())
            {
                ClearMaterialErrors(mat);
                return;
            }

            var validation = await InternalValidateSize(mat, purchaseOrderLine);
            if (validation.ok)
            {
                ClearMaterialErrors(mat);
                return;
            }

            ClearCatalogLink(mat);
            foreach ((string name, string error) in validation.errors)
                mat.SetError(name, error);
        }
        catch (Exception ex)
        {
            await loc.SendError(ex);
        }
    }

    /// <summary>
    /// Detaches the material from the catalog and sets Nestable to EA, the same value SetMSize uses
    /// when no size is found.
    /// </summary>
    private static void ClearCatalogLink(IMaterial mat)
    {
        mat.msizeId = null;
        mat.mtypeId = null;
        mat.Nestable = Nestable.EA;
    }

    /// <summary>
    /// Returns (true, no errors) for a null material; otherwise valid becomes false only when the
    /// type, the size or the grade cannot be resolved.
    /// </summary>
    private async Task<(bool ok, IList<(string Name, string Error)> errors)> InternalValidateSize(IMaterial mat, bool purchaseOrderLine)
    {
        var valid = true;
        List<(string, string)> errors = new List<(string, string)>();
        if (mat != null)
        {
            if (purchaseOrderLine && !PurchaseOrderTypeSizeRule.RequiresValidSize(mat.type))
            {
                if (!mat.type.IsEmpty())
                    ClearCatalogLink(mat);
                return (true, errors);
            }

            // The type is stored back as trimmed upper case before lookup, so " pl " is saved on
            // the material as "PL".
            var mtypealias = mat.type.TrimNull().ToUpper();
            mat.SetType(mtypealias);

            var type = await FindMType(mat);
            if (type != null)
            {
                mat.mtypeId = type.Id;
                var linkedSizeId = mat.msizeId;
                // ProcessSize gives the display form (FullSize) written back to the material;
                // FindMSize then processes that stored size again and matches its size part
                // against the aliases.
                var plainFormated = type.ProcessSize(mat.size.TrimNull());
                mat.SetSize(plainFormated.FullSize);
                var grade = mat.grade.TrimNull();
                var size = await FindMSize(mat);
                if (size != null)
                {
                    mat.msizeId = size.Id;
                    mat.Nestable = size.nestable ?? type.nestable;
                    if (grade.NotEmpty())
                    {
                        // Grades are compared in normalised form: the input is reduced with
                        // LettersOrDigits and compared with each grade's normal value. On a match
                        // the grade's canonical Name replaces what the user typed.
                        var search = grade.LettersOrDigits();
                        var found = (await size.FullGrades(this)).FirstOrDefault(g => g.normal == search);
                        valid = found != null;
                        if (!valid)
                            errors.Add(("grade", gradeError));
                        else
                        {
                            mat.SetGrade(found.Name);
                        }
                    }
                    else if (!purchaseOrderLine || !string.Equals(linkedSizeId, size.Id, StringComparison.Ordinal))
                        mat.SetGrade(size.defaultGrade ?? type.defaultGrade);
                    // A cost designation is filled in only when none is set, so an explicit choice
                    // is never overwritten.
                    if (mat.costdesig == costdesig.NONE)
                        mat.costdesig = type.DefaultCostDesig;
                }
                else
                {
                    valid = false;
                    AddMaterialErrors(mat, purchaseOrderLine, false, errors);
                }
                
            }
            else
            {
                valid = false;
                AddMaterialErrors(mat, purchaseOrderLine, true, errors);
            }
        }
            
        return (valid, errors);
    }

    /// <summary>
    /// Only types nested in one dimension produce items, one per nesting length of the size; an
    /// unknown id or any other nestable kind gives an empty list.
    /// </summary>
    public async Task<IEnumerable<INestingItem>> GetPurchaseable(string msizeId, string? grade = null)
    {
        var res = await FindMSizeById(msizeId);
        var pur = new List<INestingItem>();
        if (res.size != null)
        {
            var type = res.Type;
            if (type != null)
            {
                if (type.nestable == Nestable.ONE_DIMENSION)
                {
                    var lengths = await res.size.NestingLengths(this, type);
                    foreach (var length in lengths)
                    {
                        var item = new NestingItem(length, 100, 0);
                        item.msizeId = res.size.Id;
                        item.type = type.Aliases.FirstOrDefault();
                        item.size = res.size.FirstAlias;
                        item.grade = grade;
                        item.SetNewId();
                        pur.Add(item);
                    }
                }
            }
        }
        return pur;
    }


    /// <summary>
    /// AddRange appends to the collection without clearing it, so callers refilling a list must
    /// empty it first; the same holds for the two methods below.
    /// </summary>
    public async Task FillMTypeAliases(ObservableCollection<String> col)
    {
        var v = await GetMTypeAliases();
        col.AddRange(v);
    }

    public async Task FillMSizeAliases(ObservableCollection<String> col, string type)
    {
        var v = await GetMSizeAliases(type);
        col.AddRange(v);
    }

    public async Task FillMSizeGrades(ObservableCollection<String> col, string type, string size)
    {
        var v = await GetGrades(type, size);
        col.AddRange(v);
    }

    /// <summary>
    /// Filter cases: type and size give a substring search on size aliases within that type; type
    /// alone gives all sizes of the type; size alone searches across all types. An unknown type, or
    /// no filters at all, gives an empty result.
    /// </summary>
    public async Task<IEnumerable<IDocument>> FindMSizes(string mTypeFilter, string mSizeFilter)
    {
        await Loading();

        if (mTypeFilter.NotEmpty())
        {
            var table = await FindMTypeByAlias(mTypeFilter);

            if (table != null)
            {
                var r = Array.Empty<IDocument>().AsEnumerable();
                if (mSizeFilter.NotEmpty())
                {
                    r = LocalFindMSizes(table, mSizeFilter);
                }
                else
                {
                    r = LocalFindMSizes(table);
                }
                return r;
            }
        }
        else
        if (mSizeFilter.NotEmpty())
        {
            return LocalFindMSizes(mSizeFilter);
        }
        return Array.Empty<IDocument>().AsEnumerable();
    }

    public MTypeCacheStorage ToStorage()
    {
        return new MTypeCacheStorage
        {
            // Before any completed load the snapshot claims no date, so a restore still loads everything.
            TimeStamp = lastLoad ?? DateTime.MinValue,
            MTypes = rep.Items<mtype>().ToList(),
            Msizes = rep.Items<msize>().ToList()
        };
    }

    /// <summary>
    /// Switching company empties both repositories and resets lastLoad, so the next load is a full
    /// one. Calling it again with the same company keeps the cache. The locks are nested in
    /// mtype-then-msize order, and any other code that holds both must take them in that order.
    /// </summary>
    public void UseCompany(string? company)
    {
        lock (mtypelock)
        {
            lock (msizelock)
            {
                if (string.Equals(companyId, company, StringComparison.Ordinal))
                    return;

                rep.Clear<mtype>();
                rep.Clear<msize>();
                lastLoad = null;
                companyId = company;
            }
        }
    }

    /// <summary>
    /// Items are merged per id rather than replacing the cache. If any step throws, lastLoad is
    /// reset to null so the next load fetches everything instead of trusting a partial restore.
    /// </summary>
    public void LoadStorage(MTypeCacheStorage store)
    {
        try
        {
            lock (mtypelock)
            {
                StoreItemsIfNewer(store.MTypes);
            }

            lock (msizelock)
            {
                StoreItemsIfNewer(store.Msizes);
            }

            // The restored timestamp becomes the point for the next incremental load.
            lastLoad = store.TimeStamp;
        }
        catch
        {
            lastLoad = null;
        }
    }

    private void StoreItemsIfNewer(IEnumerable<mtype> items)
    {
        foreach (var item in items)
        {
            // Null items and items without an id are skipped, because they cannot be keyed in rep.
            if (item == null || string.IsNullOrEmpty(item.Id))
                continue;

            var current = rep.Item(item.Id, typeof(mtype)) as mtype;
            if (current == null || PreferIncoming(item, current))
                rep.StoreItem(item);
        }
    }

    private void StoreItemsIfNewer(IEnumerable<msize> items)
    {
        foreach (var item in items)
        {
            if (item == null || string.IsNullOrEmpty(item.Id))
                continue;

            var current = rep.Item(item.Id, typeof(msize)) as msize;
            if (current == null || PreferIncoming(item, current))
                rep.StoreItem(item);
        }
    }

    /// <summary>
    /// The later timestamp wins. On a tie, createdOn decides, with null ordered before any date.
    /// For example, equal timestamps with candidate createdOn set and current createdOn null
    /// replace the stored item. Fully equal items keep the current copy.
    /// </summary>
    private static bool PreferIncoming(IDocument candidate, IDocument current)
    {
        var timestampCompare = candidate.timestamp.CompareTo(current.timestamp);
        if (timestampCompare != 0)
            return timestampCompare > 0;

        var createdOnCompare = Nullable.Compare(candidate.createdOn, current.createdOn);
        return createdOnCompare != 0 && createdOnCompare > 0;
    }
}
