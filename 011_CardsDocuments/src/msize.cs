/*
 * Defines the size document: its type link, weight and dimension values, and observable
 * collections of aliases, grades and nesting lengths. Every property setter goes through Set or
 * SetCollection, and the constructor creates each collection with this document passed in, so the
 * collection properties start non-null. A static helper finds a size in a dictionary by
 * case-insensitive, whole-key matching, collapsing runs of whitespace in the search key to single
 * spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Repository; 
using Calteto.Tools;
namespace Cards.Documents;

public class msize : TDocument, IMsize {

    private ObservableDocumentCollection<SearchProperty> _aliases;
    private ObservableDocumentCollection<SearchProperty> _mGrades;
    private ObservableDocumentCollection<IntProperty> _nestinglengths;    private string          _mtypeId;
    private string          _defaultGrade;
    private DateTime        _lastModifiedOn;
    private decimal         _weightPer;
    private weightdesig     _weightDesig=weightdesig.EA;
    private decimal         _sFperLF;
    private decimal?        _thickness1;
    private decimal?        _thickness2;
    private decimal?        _height;
    private decimal?        _width;
    private decimal?        _kFlange;
    private decimal?        _kWeb;
    private int?            _category;
    /// <summary>
    /// Only an explicit true counts in NestingLengths(); null acts like false, though a size with
    /// no lengths of its own still falls back to the type's lengths.
    /// </summary>
    private bool?           _useTypeLengths;
    private bool?           _useTypeGrades;
    private Nestable?       _nestable;

    private static readonly object aliasLock = new();
    
    public msize()
    {
        _aliases = new ObservableDocumentCollection<SearchProperty>(this);
        _nestinglengths = new ObservableDocumentCollection<IntProperty>(this);
        _mGrades = new ObservableDocumentCollection<SearchProperty>(this);
    }
    
    public string? FirstAlias => Aliases.FirstOrDefault();
    public string?      mtypeId                   { get => _mtypeId;                 set => Set(ref _mtypeId, value); }
    /// <summary>
    /// Excluded from JSON, so it is not round-tripped with the document.
    /// </summary>
    [JsonIgnore]
    public DateTime     LastModifiedOn                 { get => _lastModifiedOn;                set => Set(ref _lastModifiedOn, value); }
    public decimal      weightPer                 { get => _weightPer;                 set => Set(ref _weightPer, value); }
    public string?       defaultGrade              { get => _defaultGrade;              set => Set(ref _defaultGrade, value); }
    public weightdesig  weightDesig               { get => _weightDesig;               set => Set(ref _weightDesig, value); }
    public decimal      SFperLF                   { get => _sFperLF;                   set => Set(ref _sFperLF, value); }
    public decimal? thickness1                { get => _thickness1;                set => Set(ref _thickness1, value); }
    public decimal? thickness2                { get => _thickness2;                set => Set(ref _thickness2, value); }
    public decimal? height                    { get => _height;                    set => Set(ref _height, value); }
    public decimal? width                     { get => _width;                     set => Set(ref _width, value); }
    public decimal? kFlange                   { get => _kFlange;                   set => Set(ref _kFlange, value); }
    public decimal? kWeb                      { get => _kWeb;                      set => Set(ref _kWeb, value); }
    public int? category                  { get => _category;                  set => Set(ref _category, value); }
    public bool? useTypeLengths               { get => _useTypeLengths;                set => Set(ref _useTypeLengths, value); }
    public bool? useTypeGrades                { get => _useTypeGrades;                 set => Set(ref _useTypeGrades, value); }
    public Nestable? nestable  { get=>_nestable; set=>Set(ref _nestable, value); }

    public ObservableDocumentCollection<SearchProperty>  Aliases
    {
        get { return _aliases; }
        set { SetCollection(ref _aliases, value); }
    }
    public ObservableDocumentCollection<IntProperty> NestingLengths
    {
        get { return _nestinglengths; }
        set { SetCollection(ref _nestinglengths, value); } }
     public ObservableDocumentCollection<SearchProperty>  MGrades
    {
        get { return _mGrades; }
        set { SetCollection(ref _mGrades, value); } }
    
    /// <summary>
    /// Builds an anchored regex that must match the whole text. Runs of whitespace become one space
    /// and everything is escaped literally, so "2  x 4" becomes ^2\ x\ 4$.
    /// </summary>
    public static System.Text.RegularExpressions.Regex ToRegEx(string size, System.Text.RegularExpressions.RegexOptions options=System.Text.RegularExpressions.RegexOptions.None)
    {
        System.Text.RegularExpressions.Regex r = new(@"\s+");
        string size2 = r.Replace(size, " ");
        size2 = System.Text.RegularExpressions.Regex.Escape(size2);
        return new($"^{size2}$", options);
    }
    
    /// <summary>
    /// Scans keys in enumeration order and returns the first that matches as a whole, ignoring
    /// case; key "w8X10" finds "W8x10". Extra spaces in the search key are tolerated, but extra
    /// spaces in dictionary keys are not. When nothing matches it returns false with ms set to
    /// null.
    /// </summary>
    public static bool TryRegExKeyMatch( IDictionary<string, msize> dict, string key, out msize? ms)
    {
        var r = ToRegEx(key, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (dict.Keys.FirstOrDefault(k => r.IsMatch(k)) is not { } realKEy)
        {
            ms = null;
            return false;
        }
                    
        ms = dict[realKEy];
        return true;
    }
}
