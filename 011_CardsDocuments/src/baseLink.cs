using System.Linq;

using Calteto.Repository;
using Calteto.Tools;


namespace Cards.Documents
{
    /// <summary>
    /// Many different link-types inherit from this class
    /// </summary>
    public abstract class baseLink : TCalcDocument, IBaseLink
    {
        /// <summary>
        /// Auto-combine is on by default for new links.
        /// </summary>
        public override bool AutoCombineScope { get => _autoCombineScope; set => Set(ref _autoCombineScope, value); }

        private bool _autoCombineScope = true;

        protected baseLink() { }
        public bool IsCircular { get => isCircular; set => Set(ref isCircular, value); }

        private bool isCircular;

        /// <summary>
        /// This value (if not empty/null) will refer to another document
        /// </summary>
        public string? linkId { get => _linkId; set => Set(ref _linkId, value); }
        private string? _linkId;

        /// <summary>
        /// hid set on this component while calculating
        /// </summary>
        public decimal grandtotal { get => _grandtotal; set => Set(ref _grandtotal, value); }

        private decimal _grandtotal;

        /// <summary>
        /// This component's value should be multiplied by
        /// </summary>
        public decimal multiplier
        {
            get => _multiplier;
            set
            {
                // Assigning the multiplier raises a change notification, like the other
                // properties here. It defaults to 1, which leaves the value unchanged.
                Set(ref _multiplier, value);
            }
        }

        private decimal _multiplier = 1.0M;
    }
}
