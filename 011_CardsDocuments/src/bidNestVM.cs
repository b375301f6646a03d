/*
 * Specializes the calculated-nest view-model for bid records. It adds bid and price identifiers,
 * child hour totals and an attention flag, all forwarded to the wrapped bid record. The set of
 * child bid items is built on the first read of children and kept in _children for every later
 * read.
 */
using Microsoft.Extensions.DependencyInjection;
using Cards.Documents.Extensions;
using Calteto.Repository;
using Cards.Services;

namespace Cards.Documents;

public class bidNestVM : calcNestVM<bidNest>, IBidNestVM
{
    /// <summary>
    /// Reads the record currently attached to this view-model, so the bid fields below
    /// work for either constructor once a record is attached.
    /// </summary>
    private bidNest _bidNest => doc;
    /// <summary>
    /// Null until children is first read; then holds the set from bidPartEX.VMChildren.
    /// </summary>
    private DocumentSet<IBidItemVM>? _children;

    [ActivatorUtilitiesConstructor]
    public bidNestVM(ILocator loc) : base(loc)
    {
    }

    public bidNestVM(bidNest b, ILocator loc) : base(b, loc)
    {
    }

    /// <summary>
    /// Because of ??=, VMChildren runs only while _children is null, so later reads return the same
    /// set object.
    /// </summary>
    public DocumentSet<IBidItemVM> children => _children ??= bidPartEX.VMChildren(this);

    public string bidId
    {
        get => _bidNest.bidId;
        set => _bidNest.bidId = value;
    }

    public string? priceId
    {
        get => _bidNest.priceId;
        set => _bidNest.priceId = value;
    }

    public bool NeedsAttention
    {
        get => _bidNest.NeedsAttention;
        set => _bidNest.NeedsAttention = value;
    }

    public decimal childFieldHours
    {
        get => _bidNest.childFieldHours;
        set => _bidNest.childFieldHours = value;
    }

    public decimal childShopHours
    {
        get => _bidNest.childShopHours;
        set => _bidNest.childShopHours = value;
    }

    /// <summary>
    /// Reads the same grandtotal that the inherited grandtotal property exposes, but offers no
    /// setter.
    /// </summary>
    public decimal DisplayPrice => doc.grandtotal;
}
