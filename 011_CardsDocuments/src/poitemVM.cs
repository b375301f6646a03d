/*
 * Exposes a purchase-order line through the order-item view-model. It forwards display text, the
 * inventory link, the heat number and nesting status to the record. Weight is the one uneven
 * member: reads come from the base class, while writes go to the record's SetEditedWeight.
 */
using Cards.Services;
using System.Collections.ObjectModel;
using Cards.Documents.Extensions;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Disposables;
using Calteto.Repository;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Cards.Documents;

public class poitemVM : orderitemVM<poitem>, IPoItem, IJobString
{
    [ActivatorUtilitiesConstructor]
    public poitemVM(ILocator loc) : base(loc) { }

    public poitemVM(poitem doc, ILocator loc) : base(doc, loc) { }

    public string Display => doc.Display;

    public string DisplayDescription => doc.DisplayDescription;
    /// <summary>
    /// Overrides the inherited weight only so that a write calls doc.SetEditedWeight instead of the
    /// base setter; reads use base.weight unchanged.
    /// </summary>
    public override decimal weight 
    { 
        get => base.weight;
        set => doc.SetEditedWeight(value);
    }

    public string? inventoryId
    {
        get => doc.inventoryId;
        set => doc.inventoryId = value;
    }

    public ObservableCollection<PartNesting> NestingStatus
    {
        get => doc.NestingStatus;
        set => doc.NestingStatus = value;
    }

    public string? heatnumber
    {
        get => doc.heatnumber;
        set => doc.heatnumber = value;
    }
}
