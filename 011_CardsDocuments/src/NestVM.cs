/*
 * Adapts any nest record to the INest interface by forwarding every property and method to the
 * wrapped record in doc. Code written against INest therefore behaves the same whether it is
 * handed the record or this view-model. The class adds no fields of its own. Collections such as
 * Parts, Stock and Results are the record's own instances, so edits made through them reach the
 * record. The async members Populate, PopulateResults and both Reprice overloads return the
 * record's tasks unchanged, and callers must await them to see the results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Calteto.Repository;

namespace Cards.Documents;

/// <summary>
/// The constraint T : INest lets each member call the same member on doc. The class also implements
/// INest itself, so a view-model can go wherever a nest is expected.
/// </summary>
public class NestVM<T> : DocumentVM<T>, INest where T : INest
{
    public NestVM(T doc, ILocator loc) : base(doc, loc) { }

    public NestVM(ILocator loc) : base(loc) { }

    public bool AutoAddPurchasable
    {
        get => doc.AutoAddPurchasable;
        set => doc.AutoAddPurchasable = value;
    }

    public bool complete
    {
        get => doc.complete;
        set => doc.complete = value;
    }

    public string? description
    {
        get => doc.description;
        set => doc.description = value;
    }

    public bool? generated
    {
        get => doc.generated;
        set => doc.generated = value;
    }

    /// <summary>
    /// GroupedResults and GroupedStock have no setter here, so callers can read the groups but
    /// cannot replace them through the view-model.
    /// </summary>
    public List<NestingResultGroup> GroupedResults => doc.GroupedResults;

    public List<NestingStockGroup> GroupedStock => doc.GroupedStock;

    public bool IsActive
    { 
        get => doc.IsActive;
        set => doc.IsActive = value;
    }

    public string? job
    {
        get => doc.job;
        set => doc.job = value;
    }

    public double kerf
    {
        get => doc.kerf;
        set => doc.kerf = value;
    }

    /// <summary>
    /// Read-only, unlike UnNestedParts below, which can also be replaced.
    /// </summary>
    public ObservableDocumentCollection<NestingItem> NewUnNestedPartsCollection =>
        doc.NewUnNestedPartsCollection;

    public ObservableDocumentCollection<NestingItem> Parts => doc.Parts;

    public ObservableDocumentCollection<NestingPrice> Prices
    {
        get => doc.Prices;
        set => doc.Prices = value;
    }

    public ObservableDocumentCollection<NestedStock> Results => doc.Results;

    public ObservableDocumentCollection<NestingItem> Stock
    {
        get => doc.Stock;
        set => doc.Stock = value;
    }

    public string? SummaryText
    {
        get => doc.SummaryText;
        set => doc.SummaryText = value;
    }

    public ObservableDocumentCollection<NestingItem> UnNestedParts
    {
        get => doc.UnNestedParts;
        set => doc.UnNestedParts = value;
    }

    public void AddPart(NestingItem c) => doc.AddPart(c);
    public void AddStock(NestingItem c) => doc.AddStock(c);

    public void AddUpdatePart(NestingItem c) => doc.AddUpdatePart(c);

    /// <summary>
    /// Calling with no argument passes null through, and the record's CreateResults decides what a
    /// null list means.
    /// </summary>
    public void CreateResults(IEnumerable<NestedStock> results = null) => doc.CreateResults(results);

    public bool FullyNested(IMaterial part) => doc.FullyNested(part);

    public NestingPrice GetPrice(string key, int length) => doc.GetPrice(key, length);

    public bool IsNested(IMaterial part) => doc.IsNested(part);

    public IEnumerable<NestingItem> KeyedStock(string key) => doc.KeyedStock(key);

    public int NestedCount(IDocumentBase part)
        => doc.NestedCount(part);

    public IEnumerable<NestingItem> NestedParts(IDocumentBase part) => doc.NestedParts(part);

    public bool OverNested(IMaterial part) => doc.OverNested(part);

    public bool PartiallyNested(IMaterial part) => doc.PartiallyNested(part);

    /// <summary>
    /// The size cache is passed straight through; this view-model keeps no cache of its own.
    /// </summary>
    public Task Populate(Nest nest, Services.IMTypeMSizeCache sizeCache)
        => doc.Populate(nest, sizeCache);

    public Task PopulateResults(Nest nest, Services.IMTypeMSizeCache sizeCache)
        => doc.PopulateResults(nest, sizeCache);

    /// <summary>
    /// Only forwards the request, because GroupedStock belongs to the record and the record raises
    /// the notice.
    /// </summary>
    public void RaiseGroupedStockChanged() => doc.RaiseGroupedStockChanged();

    /// <summary>
    /// Two overloads: this one passes only the cache, the next one also names one result group.
    /// Both return the record's task as it is.
    /// </summary>
    public Task Reprice(Services.IMTypeMSizeCache sizeCache) => doc.Reprice(sizeCache);

    public Task Reprice(NestingResultGroup g, Services.IMTypeMSizeCache sizeCache) => doc.Reprice(g, sizeCache);
}
