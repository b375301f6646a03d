/*
 * Declares the contract for looking up material types (mtype) and sizes (msize). Lookups are
 * asynchronous and work by material, alias, id or free-text description. Alias and grade lists are
 * either returned or written into caller-owned ObservableCollections. The contract also covers
 * validation of materials, and export and import of the cache contents as an MTypeCacheStorage
 * snapshot. UseCompany carries a default body, so implementers may leave it out.
 */
using Calteto.Repository;
using Cards.Documents;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cards.Services;

/// <summary>
/// A description resolved to the catalog's own type, size and grade.
/// </summary>
public record DescriptionResult(mtype Type, msize Size, string Grade);

public interface IMTypeMSizeCache
{
    Task SetMSize(IMaterial mat);
    /// <summary>
    /// Because the default is null!, a caller that omits type passes null, so an implementation
    /// must handle a missing type.
    /// </summary>
    Task<msize?> FindMSize(IMaterial mat, mtype type = null!);
    Task Loading();
    Task Refresh();
    Task<msize?> FindMSize(string mtypeAlias, string msizeAlias);
    Task<msize?> FindMSize(mtype mt, string msizeAlias);
    /// <summary>
    /// Either half of the returned pair may be null.
    /// </summary>
    Task<(mtype? Type, msize? size)> FindMSizeById(string msizeId);
    Task<(mtype? Type, msize? size)> FindMTypeMSize(string mtypeAlias, string msizeAlias);
    Task<mtype?> FindMType(IMaterial mat);
    Task<IEnumerable<string>> GetMSizeAliases(string type);
    Task<IEnumerable<string>> GetMTypeAliases();
    Task<IEnumerable<string>> GetGrades(string type, string size);
    Task<IEnumerable<INestingItem>> GetPurchaseable(string msizeId, string grade = null);
    Task<mtype?> FindMTypeByAlias(string mtypeAlias);
    Task<mtype?> FindMTypeById(string mtypeId);
    Task ValidateSize(IMaterial mat);
    Task ValidatePurchaseOrderLine(IMaterial mat);
    Task FillMTypeAliases(ObservableCollection<string> col);
    Task FillMSizeAliases(ObservableCollection<string> col, string type);
    Task FillMSizeGrades(ObservableCollection<string> col, string type, string size);
    ObservableCollection<string> MTypeAliases();
    ObservableCollection<string> MSizeAliases(string type);
    ObservableCollection<string> MSizeGrades(string type, string size);
    Task<IEnumerable<IDocument>> FindMSizes(string mTypeFilter, string mSizeFilter);
    
    /// <summary>
    /// ToStorage and LoadStorage pair up to move the cache contents out to a snapshot and back in.
    /// </summary>
    MTypeCacheStorage ToStorage();  
    void LoadStorage(MTypeCacheStorage storage);
    /// <summary>
    /// Resolve a description into the catalog's own type/size/grade.
    /// </summary>
    Task<DescriptionResult> FindMTypeMSize(string description);

    /// <summary>
    /// Scope the cache to a company. The default does nothing.
    /// </summary>
    void UseCompany(string companyId) { }
}
