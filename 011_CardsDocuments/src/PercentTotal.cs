/*
 * Pairs a percentage with the total it applies to and derives the cost; only Percent and Total are
 * serialized.
 */
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents
{
    public record PercentTotal
    {
        readonly decimal _percent;
        readonly decimal _total;

        [JsonConstructor]
        public PercentTotal(decimal percent, decimal total)
        {
            _percent = percent;
            _total = total;
        }

        public decimal Total => _total;
        public decimal Percent => _percent;
        /// <summary>
        /// For example, a percent of 0.08 on a total of 1000 gives 80.00.
        /// </summary>
        [JsonIgnore]
        public decimal Cost => (_total * _percent).RoundTo(2);
        [JsonIgnore]
        public decimal Key => _percent.RoundTo(5);
        [JsonIgnore]
        public decimal TotalKey => _total.RoundTo(5);
        /// <summary>
        /// A zero in either value makes the entry invalid, such as a percent of 0 on any total.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => _percent != 0.0m && _total != 0.0m;

        public void Deconstruct(out decimal percent, out decimal total)
        {
            percent = _percent.RoundTo(5);
            total = _total.RoundTo(5);
        }

        /// <summary>
        /// Hashes the raw fields, matching the record's exact field comparison, while Deconstruct
        /// gives rounded values.
        /// </summary>
        public override int GetHashCode()
        {
            return (_percent, _total).GetHashCode();
        }
    }
}
