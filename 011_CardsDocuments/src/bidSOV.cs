/*
 * A named document tied to a bid by bidId that holds a collection of named formulas. The
 * constructor creates the formula collection bound to this document under the Formulas name, and
 * replacing it goes through SetCollection.
 */
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
	[SyncGroup("Bids", true)]
	public class bidSOV
		: TDocument
	{
		public bidSOV()
		{
			_formulas = new ObservableDocumentCollection<bidSOVFormula>(this, nameof(Formulas));
		}

		public string bidId { get => _bidId; set => Set(ref _bidId, value); }
		string _bidId;

		public string Name { get => _name; set => Set(ref _name, value); }
		string _name;

		public ObservableDocumentCollection<bidSOVFormula> Formulas
		{
			get => _formulas;
			set => SetCollection(ref _formulas, value);
		}

		ObservableDocumentCollection<bidSOVFormula> _formulas;
	}

	public class bidSOVFormula
		: SubDocument
	{
		public string Name { get => _name; set => Set(ref _name, value); }
		string _name;
		public Formula Formula { get => _formula; set => Set(ref _formula, value); }
		Formula _formula;
	}
}
