/*
 * Declares the contracts for bid items, which carry a total and bid and price ids, and for job
 * items; each gives a default _typegroup holding its interface name.
 */
namespace Cards.Documents;

using Calteto.Repository;

public interface IBidItem : ICalculation
{
    public decimal grandtotal { get; }
    public string bidId { get; }

    public string priceId { get; }

    public string _typegroup => $"{nameof(IBidItem)}";
}

public interface IJobItem : IDocumentBase, IJobId, ISortNumber, IHaveParent
{
    TakeoffStatus? takeoffStatus { get; set; }
    public string SortMark { get; }

    public string _typegroup => $"{nameof(IJobItem)}";
}
