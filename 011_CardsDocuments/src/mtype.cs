/*
 * Defines the type document that sizes link to through mtypeId. It holds default cost and weight
 * designations, a default grade, a description, a size definition and a nesting setting, plus
 * observable collections of aliases, grades and nesting lengths. The nesting lengths are the list
 * a size falls back to. The constructor creates the collections bound to this document and sets
 * both designations to EA.
 */
using System.Linq;
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents;

public class mtype : TDocument
{
    private ObservableDocumentCollection<SearchProperty> _aliases;
    private ObservableDocumentCollection<SearchProperty> _mGrades;
    private ObservableDocumentCollection<IntProperty> _nestinglengths;
    private weightdesig    _defaultWeightDesig;
    private string?         _description;
    private Nestable        _nestable;
    private string?         _sizeDef;
    private string?         _defaultGrade;
    private costdesig       _defaultCostDesig = costdesig.EA;

    public mtype()
    {
        // The cost designation is also set in its field initializer; the weight designation is set
        // only here.
        _defaultCostDesig =costdesig.EA;
        _defaultWeightDesig = weightdesig.EA;
        
        _aliases= new ObservableDocumentCollection<SearchProperty>(this);
        _mGrades= new ObservableDocumentCollection<SearchProperty>(this);
        _nestinglengths = new ObservableDocumentCollection<IntProperty>(this);
    } 
    
    /// <summary>
    /// Ignored by JSON because it is derived from Aliases.
    /// </summary>
    [JsonIgnore]
    public string FirstAlias => Aliases.FirstOrDefault()!;
    
    public ObservableDocumentCollection<SearchProperty> Aliases
    {
        get { return _aliases; }
        set { SetCollection(ref _aliases, value); }
    }
    
    public costdesig    DefaultCostDesig    { get => _defaultCostDesig;    set => Set(ref _defaultCostDesig, value); }
    public string?       defaultGrade        { get => _defaultGrade;        set => Set(ref _defaultGrade, value); }
    public weightdesig  DefaultWeightDesig  { get => _defaultWeightDesig;  set => Set(ref _defaultWeightDesig, value); }
    public string?       description         { get => _description;         set => Set(ref _description, value); }
    
    public ObservableDocumentCollection<SearchProperty>  MGrades
    {
        get { return _mGrades; }
        set { SetCollection(ref _mGrades, value); }
    }

    /// <summary>
    /// Unlike msize.nestable, this is not nullable, so every type carries a nesting setting.
    /// </summary>
    public Nestable     nestable            { get => _nestable;       set => Set(ref _nestable, value); }

    public ObservableDocumentCollection<IntProperty> NestingLengths
    {
        get { return _nestinglengths; }
        set { SetCollection(ref _nestinglengths, value); }
    }

    public string? sizeDef { get=>_sizeDef; set=>Set(ref _sizeDef, value); }
}
