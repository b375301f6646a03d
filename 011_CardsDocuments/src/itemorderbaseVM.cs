/*
 * Wraps an order document that holds items, passing search words and glue straight through to it
 * and loading the document's item set only when it is first asked for.
 */
using Calteto.Repository;

using System.Text.Json.Serialization;


namespace Cards.Documents
{
	public partial class itemorderbaseVM<TOrder,TItem> : orderbaseVM<TOrder>, IItemOrderBaseVM<TItem>
		where TOrder : itemorderbase<TItem>
		where TItem : orderitem
	{
		private IDocumentSet<TItem> _items;
		public itemorderbaseVM(TOrder doc, ILocator loc) : base(doc, loc)
		{
		}

		public itemorderbaseVM(ILocator loc) : base(loc)
		{
		}

		public IDocumentSet<TItem> Items {
			get {
				// The set is built through OrderEX on the first read and kept in _items, so later
				// reads reuse that same set.
				return this._items ?? ( this._items = OrderEX.Items<TItem>(doc,Locator) );
			}
		}

		public string[] SearchWords {
			get {
				return doc.SearchWords;
			}
		}

        public ObservableDocumentCollection<Glue> Glue
        {
            get { return doc.Glue; }
            set { doc.Glue = value; }
        }
    }
}
