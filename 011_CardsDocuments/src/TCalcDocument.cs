/*
 * Calculation document holding the bid calculation, rates, ordering and hierarchy fields, plus
 * scope and exclusions text in pre, main and post parts. Each text setter stores ScopeMarkup.Store
 * of the value, and each getter returns ScopeMarkup.Present. JSON uses ScopeMarkupJsonConverter,
 * and after deserialization ScopeMarkup.NormalizeStoredScope runs on the document. Setters go
 * through Set. Calculation also passes CalculationChanged, and Scope goes through the overridable
 * SetScope.
 */
using NodaTime;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Cards.Services;
using Calteto.Repository;

namespace Cards.Documents;

public class TCalcDocument : TDocument, ICalculation
{
	BidCalculation _calculation;
	bool _fob;
	AUTO _galvanized;
	double _sortOrder;
	string _parentId;
	BidRates _rates;
	string _scope;
	string _exclusions;
	bool _autoCombineScope;
	string _prescope;
	string _postscope;
	string _preexclusions;
	string _postexclusions;
    /// <summary>
    /// Starts true, so a new document is active until set otherwise.
    /// </summary>
    bool _isActive = true;
	bool _isOwnScope;

	[JsonIgnore]
	public bool NeedsCalculating => _needsCalculating;

	/// <summary>
	/// Protected so subclasses can set it; NeedsCalculating only reads it and is left out of JSON.
	/// </summary>
	protected bool _needsCalculating = false;

		public BidCalculation Calculation
	{
		  get => _calculation;
		  // CalculationChanged is handed to Set as a callback; it does nothing here unless a
		  // subclass overrides it.
		  set => Set(ref _calculation, value, CalculationChanged);
	}   

    public bool NewLine
    {
        get => _newLine;
        set => Set(ref _newLine, value);
    }

    public bool NewParagraph
    {
        get => _newParagraph;
        set => Set(ref _newParagraph, value);
    } 
    
    public bool NewLineExclusions
    {
        get => _newLineEx;
        set => Set(ref _newLineEx, value);
    }

    public bool NewParagraphExclusions
    {
        get => _newParagraphEx;
        set => Set(ref _newParagraphEx, value);
    }

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public string PreScope
	{
		get => ScopeMarkup.Present(_prescope);
		set => Set(ref _prescope, ScopeMarkup.Store(value));
	}

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public virtual string Scope
	{
		get => ScopeMarkup.Present(_scope);
		set => SetScope(ref _scope, ScopeMarkup.Store(value));
	}

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public string PostScope
	{
		get => ScopeMarkup.Present(_postscope);
		set => Set(ref _postscope, ScopeMarkup.Store(value));
	}

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public string PreExclusions
	{
		get => ScopeMarkup.Present(_preexclusions);
		set => Set(ref _preexclusions, ScopeMarkup.Store(value));
	}

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public string Exclusions
	{
		get => ScopeMarkup.Present(_exclusions);
		set => Set(ref _exclusions, ScopeMarkup.Store(value));
	}

	[JsonConverter(typeof(ScopeMarkupJsonConverter))]
	public string PostExclusions
	{
		get => ScopeMarkup.Present(_postexclusions);
		set => Set(ref _postexclusions, ScopeMarkup.Store(value));
	}
   
	/// <summary>
	/// IsScopeEmpty is recomputed by SetScope whenever Scope changes.
	/// </summary>
	public bool IsScopeEmpty { get; set; }

    public bool IsExclusionsEmpty { get; set; }

    /// <summary>
    /// IsScopeEmpty is updated and announced only when Set reports a change, so assigning the same
    /// text leaves it untouched.
    /// </summary>
    protected virtual void SetScope(ref string field, string value)
	{
		if (Set(ref field, value))
		{
            IsScopeEmpty = string.IsNullOrWhiteSpace(value);
            RaisePropertyChanged(nameof(IsScopeEmpty));
        }
	}
	
	public virtual bool AutoCombineScope
	{
		get => _autoCombineScope;
		set => Set(ref _autoCombineScope, value);
	} 
	
	public virtual bool IsActive
	{
		get => _isActive;
		set => Set(ref _isActive, value);
	} 
	
	public virtual bool IsOwnScope
	{
		get => _isOwnScope;
		set => Set(ref _isOwnScope, value);
	}

	string hierarchyId;
	private bool _newLine;
	private bool _newParagraph;
	private bool _newLineEx;
	private bool _newParagraphEx;
	public string HierarchyId
	{
		get => hierarchyId;
		set => Set(ref hierarchyId, value);
	}
	
	public virtual void RecalculationComplete(ILocator loc)
	{
		
	}

	public bool fob
	{
		get => _fob;
		set => Set(ref _fob, value);
	}
	
	public virtual BidRates Rates
	{
		get => _rates;
		set => Set(ref _rates, value);
	}
	
	public AUTO Galvanized
	{
		get => _galvanized;
		set => Set(ref _galvanized, value);
	}

	
	public double sortNumber
	{
		get => _sortOrder;
		set => Set(ref _sortOrder, value);
	}
	
	public virtual string parentId
	{
		get => _parentId;
		set => Set(ref _parentId, value);
	}

	List<string> _parentHeirarchy = null;

	[JsonIgnore]
	public virtual string PathName => _id;

	protected virtual void CalculationChanged(string prop, object calc) 
    {
    }   

    /// <summary>
    /// The base deserialization step runs before scope text is normalized.
    /// </summary>
    protected override void InternalOnDeserialized()
    {
	    base.InternalOnDeserialized();
	    ScopeMarkup.NormalizeStoredScope(this);
    }
}
