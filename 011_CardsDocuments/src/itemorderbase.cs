/*
 * Base class for orders that hold items. It adds a Glue document collection and the words by which
 * an order is found in search.
 */
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Calteto;
using Calteto.Repository;

namespace Cards.Documents;

public abstract partial class itemorderbase<TItem> : orderbase, IItemOrderBase<TItem> where TItem : class, IOrderItem, IDocument
{
    public itemorderbase()
    {
        _glue = new ObservableDocumentCollection<Glue>(this, "Glue");
    }
    /// <summary>
    /// Job numbers are appended after the order number, the prospect and contact names and the
    /// ship-to address. Null job numbers are left out.
    /// </summary>
    public override string[] SearchWords => SearchWorkExtensions.GetSearchWords(this, new[] { number.ToString(), prospect?.Name, contact?.Name, ShipToAddress?.SingleLine }).AddRange(JobNumbers?.Where(j => j != null) ?? Enumerable.Empty<string>());
    public ObservableDocumentCollection<Glue> Glue
    {
        get => _glue;
        set => Set(ref _glue, value);
    }
}
