/*
 * Base nest for calculated documents: it holds parent, totals, rates, the calculation object and
 * six scope and exclusion texts, and tracks a private flag saying whether a recalculation is due.
 * Scope texts are stored in one form and shown in another through ScopeMarkup, and they are
 * normalized again after the object is deserialized.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents
{
    public class calcNest : Nest, ICalcNest
    {
        string _parentId;
        public string parentId { get => _parentId; set { Set(ref _parentId, value); } }
        decimal _grandtotal;
        public decimal grandtotal { get => _grandtotal; set { Set(ref _grandtotal, value); } }
        double _sortNumber;
        public double sortNumber { get => _sortNumber; set { Set(ref _sortNumber, value); } }
        AUTO _galvanized;
        public AUTO Galvanized { get => _galvanized; set { Set(ref _galvanized, value); } }
        bool _fob;
        public bool fob { get => _fob; set { Set(ref _fob, value); } }
        BidCalculation _calculation;
        public BidCalculation Calculation { get => _calculation; set { Set(ref _calculation, value); } }

        /// <summary>
        /// Reuses the document id as the path name, and is kept out of JSON because it only mirrors
        /// _id.
        /// </summary>
        [JsonIgnore]
        public string PathName { get => _id; }

        /// <summary>
        /// Private field with no public setter, so the flag changes only through RequestCalculation
        /// and ClearNeedsCalculating.
        /// </summary>
        bool _needsCalculating;

        [JsonIgnore]
        public bool NeedsCalculating => _needsCalculating;

        /// <summary>
        /// Unlike RequestCalculation, clearing raises no change notification, so listeners see only
        /// the false-to-true change.
        /// </summary>
        public void ClearNeedsCalculating()
        {
            _needsCalculating = false;
        }

        public void RequestCalculation()
        {
            // The guard makes repeated requests notify once, for example three calls in a row
            // raise NeedsCalculating a single time until the flag is cleared.
            if (!_needsCalculating)
            {
                _needsCalculating = true;
                RaisePropertyChanged(nameof(NeedsCalculating));
            }
        }



        string hierarchyId;

        public string HierarchyId { get => hierarchyId; set { Set(ref hierarchyId, value); } }

        public BidRates Rates { get => _rates; set { Set(ref _rates, value); } }
        BidRates _rates;

        public virtual bool IsOwnScope { get => _isOwnScope; set { Set(ref _isOwnScope, value); } }
        bool _isOwnScope;

        public bool NewLine { get => _newLine; set { Set(ref _newLine, value); } }
        bool _newLine;

        public bool NewParagraph { get => _newParagraph; set { Set(ref _newParagraph, value); } }
        bool _newParagraph;
        public bool NewLineExclusions { get => _newLineEx; set { Set(ref _newLineEx, value); } }
        bool _newLineEx;

        public bool NewParagraphExclusions { get => _newParagraphEx; set { Set(ref _newParagraphEx, value); } }
        bool _newParagraphEx;

		/// <summary>
		/// The setter stores the value after ScopeMarkup.Store and the getter returns
		/// ScopeMarkup.Present of the stored field, so the field always holds the stored form; the
		/// same pattern applies to the five scope and exclusion texts below.
		/// </summary>
		[JsonConverter(typeof(ScopeMarkupJsonConverter))]
		public string PreScope { get => ScopeMarkup.Present(_prescope); set { Set(ref _prescope, ScopeMarkup.Store(value)); } }
        string _prescope;

		[JsonConverter(typeof(ScopeMarkupJsonConverter))]
		public string Scope { get => ScopeMarkup.Present(_scope); set { Set(ref _scope, ScopeMarkup.Store(value)); } }
        string _scope;

		[JsonConverter(typeof(ScopeMarkupJsonConverter))]
		public string PostScope { get => ScopeMarkup.Present(_postscope); set { Set(ref _postscope, ScopeMarkup.Store(value)); } }
        string _postscope;

		[JsonConverter(typeof(ScopeMarkupJsonConverter))]
		public string PreExclusions { get => ScopeMarkup.Present(_preexclusions); set { Set(ref _preexclusions, ScopeMarkup.Store(value)); } }
        string _preexclusions;

		[JsonConverter(typeof(ScopeMarkupJsonConverter))]
		public string Exclusions { get => ScopeMarkup.Present(_exclusions); set { Set(ref _exclusions, ScopeMarkup.Store(value)); } }
        string _exclusions;

		[JsonConverter(typeof(ScopeMarkupJsonConverter))]
		public string PostExclusions { get => ScopeMarkup.Present(_postexclusions); set { Set(ref _postexclusions, ScopeMarkup.Store(value)); } }
        string _postexclusions;

        public bool AutoCombineScope { get => _autoCombineScope; set { Set(ref _autoCombineScope, value); } }
        bool _autoCombineScope;


        /// <summary>
        /// These two are plain auto-properties that bypass Set, so assigning them does not go
        /// through the change handling used by the other properties.
        /// </summary>
        public bool IsScopeEmpty { get; set; }
        public bool IsExclusionsEmpty { get; set; }

        /// <summary>
        /// Empty hook; subclasses override it to act once a recalculation has finished with the
        /// given locator.
        /// </summary>
        public virtual void RecalculationComplete(ILocator loc)
        {
        }

        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();
            // Runs after the base handling, so the scope fields loaded from JSON are normalized
            // before the object is used.
            ScopeMarkup.NormalizeStoredScope(this);
        }
    }
}
