/*
 * Holds a nesting job: parts to cut, available stock, nested results (stock pieces with parts
 * placed on them), unnested parts and prices per key and length, all as observable collections
 * owned by the document. Populate or PopulateResults copies collections from another Nest, then
 * Reprice walks every result, applies the matching price to the stock piece and each of its parts,
 * and recomputes weight and total cost. Nested quantities per part come from summing result parts
 * by partId. The grouped views are rebuilt on each read and announced through property change
 * notifications when their source collections change.
 */
using Cards.Documents;
using Cards.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Calteto.Repository;
using Calteto.Tools;
using System.Linq;

namespace Cards.Documents;

public partial class Nest:TDocument, INest
{
    private ObservableDocumentCollection<NestingItem> _parts;
    private ObservableDocumentCollection<NestingPrice> _prices;
    private ObservableDocumentCollection<NestedStock> _results;
    private ObservableDocumentCollection<NestingItem> _stock;
    private ObservableDocumentCollection<NestingItem> _unNestedParts;
    private bool? _generated;
    private string _job;
    private double _kerf;
    private string _description;
    private bool _complete;

    /// <summary>
    /// Defaults to true; only IsNested checks it, so the other nesting checks still report counts
    /// on an inactive nest.
    /// </summary>
    private bool _isActive = true;
    public bool IsActive
    {
        get { return _isActive; }
        set { Set(ref _isActive, value ); }
    }
    

    
    

    /// <summary>
    /// Returns a new empty collection on every read, registered under the UnNestedParts name; it is
    /// not serialized.
    /// </summary>
    [JsonIgnore]
    public ObservableDocumentCollection< NestingItem > NewUnNestedPartsCollection => new ObservableDocumentCollection<NestingItem>(this,nameof(UnNestedParts));

    private bool _autoAddPurchasable = true;
    public bool AutoAddPurchasable
    {
        get { return _autoAddPurchasable; }
        set { Set(ref _autoAddPurchasable, value); }
    }
    
    

    /// <summary>
    /// Replaces Parts, Stock, Results, UnNestedParts and SummaryText from the source but keeps this
    /// document's own Prices, so repricing uses local prices, and GetPrice adds zero-cost entries
    /// for missing key and length pairs.
    /// </summary>
    public async Task Populate(Nest nest, IMTypeMSizeCache sizeCache)
    {
        // Goes through CreatePartsCollection rather than the Parts setter so the new collection
        // gets the subscription that re-announces GroupedStock.
        CreatePartsCollection(nest.Parts);
        Stock = new ObservableDocumentCollection<NestingItem>(this, "Stock", nest.Stock);
        CreateResults(nest.Results);
        UnNestedParts = new ObservableDocumentCollection<NestingItem>(this, nameof(UnNestedParts), nest.UnNestedParts);
        SummaryText = nest.SummaryText;
        await Reprice(sizeCache);
    }


    /// <summary>
    /// Same as Populate except that the current Parts are kept.
    /// </summary>
    public async Task PopulateResults(Nest nest, IMTypeMSizeCache sizeCache)
    {
        Stock = new ObservableDocumentCollection<NestingItem>(this, "Stock", nest.Stock);
        CreateResults(nest.Results);
        UnNestedParts = new ObservableDocumentCollection<NestingItem>(this, nameof(UnNestedParts), nest.UnNestedParts);
        SummaryText = nest.SummaryText;
        await Reprice(sizeCache);
    }

    /// <summary>
    /// Reprices results one after another and announces GroupedResults once at the end, because
    /// groups are rebuilt from Results when read.
    /// </summary>
    public async Task Reprice(IMTypeMSizeCache sizeCache)
    {
        foreach (var r in Results)
        {
            await RepriceStock(r, sizeCache);
        }
        RaisePropertyChanged(nameof(GroupedResults));
    }

    /// <summary>
    /// Reprices only the group's items, then has that group raise its own total change instead of
    /// rebuilding every group.
    /// </summary>
    public async Task Reprice(NestingResultGroup g, IMTypeMSizeCache sizeCache)
    {
        foreach (var r in g.Items)
        {
            await RepriceStock(r, sizeCache);
        }
        g.RaiseTotalPriceChanged();


    }


    private string? _summaryText;

    public string? SummaryText
    {
        get { return _summaryText; } 
        set { Set(ref _summaryText, value); }
    }
    public Nest()
    {
        OnCreated();
    }

    /// <summary>
    /// One price lookup by the stock's key and length is applied to the stock and to every part on
    /// it; e.g. a stock with two parts gives three items with the same costdesig and costper.
    /// </summary>
    private async Task RepriceStock( NestedStock stock, IMTypeMSizeCache sizeCache )
    {
        var price = GetPrice( stock.key, stock.length );
        await RepriceItem( stock, price, sizeCache );

        foreach( NestingItem part in stock.Parts )
        {
            await RepriceItem( part, price, sizeCache );
        }
    }

    /// <summary>
    /// Price fields are assigned before the weight refresh and the total calculation, so the total
    /// is computed after both price and weight are current.
    /// </summary>
    private async Task RepriceItem(NestingItem item, NestingPrice price, IMTypeMSizeCache sizeCache )
    {
        item.costdesig = price.costdesig;
        item.costper = price.costper;
        
        await item.UpdateWeightSf(sizeCache);
        item.CalculateTotalCost();
    }

    /// <summary>
    /// True whenever fewer are nested than ordered, including none; e.g. quan 5 with 3 nested is
    /// partial, 5 is full, 6 is over.
    /// </summary>
    public bool PartiallyNested(IMaterial part)
    {
        return part.quan > NestedCount(part);
    }

    public bool IsNested(IMaterial part)
    {
        return IsActive && NestedCount(part) > 0;
    }

    public bool FullyNested(IMaterial part)
    {
        return part.quan == NestedCount(part);
    }

    public bool OverNested(IMaterial part)
    {
        return part.quan < NestedCount(part);
    }

    /// <summary>
    /// Sums quan of every part in every result whose partId equals the given Id; yields 0 when
    /// nothing matches.
    /// </summary>
    public int NestedCount(IDocumentBase part)
    {
        return Results.SelectMany(r => r.Parts).Where(p => p.partId == part.Id).Sum(p => p.quan);
    }

    /// <summary>
    /// Same match as NestedCount without summing, evaluated lazily on enumeration.
    /// </summary>
    public IEnumerable<NestingItem> NestedParts(IDocumentBase part)
    {
        return Results.SelectMany(r => r.Parts).Where(p => p.partId == part.Id);
    }

    /// <summary>
    /// Builds every collection empty so none is null after construction.
    /// </summary>
    private void OnCreated()
    {
        CreatePartsCollection();
        _stock = new ObservableDocumentCollection<NestingItem>(this, "Stock");
        CreateResults();
        _unNestedParts = new ObservableDocumentCollection<NestingItem>(this, nameof(UnNestedParts));
        _prices = new ObservableDocumentCollection<NestingPrice>(this, nameof(Prices));
    }

    /// <summary>
    /// Assigns the field directly, bypassing the Results setter, so it raises Results and
    /// GroupedResults itself; the subscription re-announces GroupedResults on any later change to
    /// the collection.
    /// </summary>
    public void CreateResults(IEnumerable<NestedStock>? results = null)
    {
        results ??= Enumerable.Empty<NestedStock>();
        _results = new ObservableDocumentCollection<NestedStock>(this, "Results", results);
        _results.Changes().Subscribe(c =>
        {
            RaisePropertiesChanged(nameof(GroupedResults));
        });
        RaisePropertyChanged(nameof(Results));
        RaisePropertyChanged(nameof(GroupedResults));
    }

    /// <summary>
    /// Like CreateResults, but changes to the parts re-announce GroupedStock.
    /// </summary>
    private void CreatePartsCollection(IEnumerable<NestingItem>? parts = null)
    {
        parts ??= Enumerable.Empty<NestingItem>();
        _parts = new ObservableDocumentCollection<NestingItem>(this, "Parts", parts);
        _parts.Changes().Subscribe(c =>
        {
            RaisePropertiesChanged(nameof(GroupedStock));
        });
        RaisePropertyChanged(nameof(Parts));
    }

    public bool complete
    {
        get => _complete;
        set { Set(ref _complete, value); }
    }
    

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string description
    {
        get => _description;
        set { Set(ref _description, value); }
    }
    

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? generated
    {
        get => _generated;
        set { Set(ref _generated, value); }
    }
    

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string job
    {
        get => _job;
        set { Set(ref _job, value); }
    }
    

    /// <summary>
    /// Omitted from JSON when zero.
    /// </summary>
    [JsonIgnore( Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public double kerf
    {
        get => _kerf;
        set { Set(ref _kerf, value); }
    }
    

    public ObservableDocumentCollection< NestingItem > Parts  
    {
        get { return _parts; }
        set { SetCollection( ref _parts, value ); }
    }

    public ObservableDocumentCollection<NestedStock> Results  
    {
        get { return _results; }
        set { SetCollection( ref _results, value ); }
    }

    /// <summary>
    /// One group per distinct key and length among results, in order of first appearance; e.g.
    /// results (A,240), (A,240), (A,120) give two groups.
    /// </summary>
    [JsonIgnore]
    public List<NestingResultGroup> GroupedResults => Results.GroupBy(n => new { n.key, n.length })
        .Select(g => new NestingResultGroup(this, g.Key.key, g.Key.length)).ToList();




    /// <summary>
    /// One group per key among Parts, each given the first part carrying that key.
    /// </summary>
    [JsonIgnore]
    public List<NestingStockGroup> GroupedStock => Parts.GroupBy(n => new { n.key })
        .Select(g => new NestingStockGroup(this, g.Key.key, g.FirstOrDefault()!)).ToList();



    public IEnumerable<NestingItem> KeyedStock( string key )
    {
        return Stock.Where( s => s.key == key );
    }


    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ObservableDocumentCollection< NestingItem > Stock   
    {
        get => _stock;
        // GroupedStock is re-announced only when Set reports that the value changed.
        set {if( Set(ref _stock, value)) RaiseGroupedStockChanged(); }
    }

    public void RaiseGroupedStockChanged()
    {
        RaisePropertyChanged(nameof(GroupedStock));
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ObservableDocumentCollection<NestingItem> UnNestedParts
    {
        get { return _unNestedParts; }
        set { Set(ref _unNestedParts, value); }
    }


    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ObservableDocumentCollection< NestingPrice > Prices   
    {
        get => _prices;
        set => Set(ref _prices, value);
    }

    /// <summary>
    /// Creates Prices if it is null, then looks for an exact length and key match. A missing pair
    /// gets a new entry with a new id, EA designation and zero cost, added to Prices, so later
    /// calls for the same pair return that entry.
    /// </summary>
    public NestingPrice GetPrice(string key, int length)
    {
        Prices ??= new ObservableDocumentCollection<NestingPrice>(this, nameof(Prices));
        var price = Prices.FirstOrDefault(p1 => p1.length == length && p1.key == key);
        if (price == null)
        {
            price = new NestingPrice();
            price.SetNewId();
            price.key = key;
            price.length = length;
            price.costdesig = costdesig.EA;
            price.costper = 0.0M;
            Prices.Add(price);
        }
        return price;
    }

    public void AddPart( NestingItem c )
    {
        
        Parts.Add( c );
    }

    /// <summary>
    /// Updates the part with the same partId when one exists, otherwise appends.
    /// </summary>
    public void AddUpdatePart(NestingItem c)
    {

        if (!UpdatePart(c)) { AddPart(c); }
    }

    /// <summary>
    /// Copies the new values into the first part with a matching partId, so the existing instance
    /// stays in the collection; returns false for null input or no match.
    /// </summary>
    private bool UpdatePart( NestingItem updated )
    {
        if( updated != null )
        {
            NestingItem? p = Parts.Where( n => n.partId == updated.partId ).FirstOrDefault();
            if( p != null )
            {
                new UpsertMapping<NestingItem>( p, updated ).Upsert( true );
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Creates Stock if it is null; the setter then raises GroupedStock before the item is added.
    /// </summary>
    public void AddStock(NestingItem c)
    {
        if( Stock == null)
        {
            Stock = new ObservableDocumentCollection<NestingItem>(this, nameof(Stock));
        }
        Stock.Add(c);
    }
}
