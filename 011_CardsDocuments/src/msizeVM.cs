/*
 * Wraps a size record and adds a cached type name taken from its related type. The related type
 * comes from doc.MTypeValue as a LazyAsync built with the injected cache and the setType callback.
 * When the record calls setType, the first alias of the type is stored in _mtype and a change is
 * raised for type. Setting type stores the new name and, only when Set reports true, asks the
 * record to switch its type through the same cache. All other properties forward to the record.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Text.Json.Serialization;
using Cards.Documents.Extensions;
using Calteto.Repository;
using Cards.Services;

namespace Cards.Documents;

public class msizeVM : MainDocumentVM<msize>, IMsizeVM
{
    /// <summary>
    /// Both constructors store the injected cache here, and it is passed to every type lookup and
    /// type change below.
    /// </summary>
    private readonly IMTypeMSizeCache _cache;
    /// <summary>
    /// The displayed type name. Null means not known yet, so the type getter tries again to read it
    /// from mtype.
    /// </summary>
    private string? _mtype;

    [ActivatorUtilitiesConstructor]
    public msizeVM(ILocator loc, IMTypeMSizeCache cache) : base(loc)
    {
        _cache = cache;
    }

    public msizeVM(msize doc, ILocator loc, IMTypeMSizeCache cache) : base(doc, loc)
    {
        _cache = cache;
    }

    /// <summary>
    /// JsonIgnore keeps this derived name out of System.Text.Json output.
    /// </summary>
    [JsonIgnore]
    public string? type
    {
        // Example: if _mtype is null and mtype.Value has aliases "W" then "WF", the getter stores
        // and returns "W". If Value is null or has no aliases, the result stays null and the next
        // read tries again.
        get => _mtype ??= this.mtype.Value?.Aliases.FirstOrDefault();
        set
        {
            // The record's type is changed only when Set returns true; otherwise SetMType is not
            // called.
            if (Set(ref _mtype, value))
                doc.SetMType(_mtype, _cache);
        }

    }

    public string? FirstAlias => doc.FirstAlias;

    /// <summary>
    /// Each read calls MTypeValue again. Passing setType lets the record push the resolved type
    /// back into _mtype.
    /// </summary>
    public LazyAsync<mtype> mtype => doc.MTypeValue(_cache, setType);

    public int? category
    {
        get => doc.category;
        set => doc.category = value;
    }

    public string? defaultGrade
    {
        get => doc.defaultGrade;
        set => doc.defaultGrade = value;
    }

    public decimal? height
    {
        get => doc.height;
        set => doc.height = value;
    }

    public decimal? kFlange
    {
        get => doc.kFlange;
        set => doc.kFlange = value;
    }

    public decimal? kWeb
    {
        get => doc.kWeb;
        set => doc.kWeb = value;
    }

    public System.DateTime LastModifiedOn
    {
        get => doc.LastModifiedOn;
        set => doc.LastModifiedOn = value;
    }

    public ObservableDocumentCollection<SearchProperty> MGrades
        => doc.MGrades;

    public string? mtypeId
    {
        get => doc.mtypeId;
        set => doc.mtypeId = value;
    }

    public Nestable? nestable
    {
        get => doc.nestable;
        set => doc.nestable = value;
    }

    public ObservableDocumentCollection<IntProperty> NestingLengths
        => doc.NestingLengths;

    public decimal SFperLF
    {
        get => doc.SFperLF;
        set => doc.SFperLF = value;
    }

    public decimal? thickness1
    {
        get => doc.thickness1;
        set => doc.thickness1 = value;
    }

    public decimal? thickness2
    {
        get => doc.thickness2;
        set => doc.thickness2 = value;
    }

    public bool? useTypeGrades
    {
        get => doc.useTypeGrades;
        set => doc.useTypeGrades = value;
    }

    public bool? useTypeLengths
    {
        get => doc.useTypeLengths;
        set => doc.useTypeLengths = value;
    }

    public weightdesig weightDesig
    {
        get => doc.weightDesig;
        set => doc.weightDesig = value;
    }

    public decimal weightPer
    {
        get => doc.weightPer;
        set => doc.weightPer = value;
    }

    public decimal? width
    {
        get => doc.width;
        set => doc.width = value;
    }

    /// <summary>
    /// A null type clears _mtype, so the next read of type looks up the name again. Raising the
    /// change tells bound views to read the type getter again.
    /// </summary>
    private void setType(mtype? obj)
    {
        _mtype = obj is null
            ? null
            : obj.Aliases.FirstOrDefault();
        RaisePropertyChanged(nameof(type));
    }
}
