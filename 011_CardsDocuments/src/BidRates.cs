/*
 * Holds the labour, tax and markup rates of a bid as a sub-document, with scope and exclusion
 * texts alongside. Every setter writes through Set on its backing field. Scope and Exclusions pass
 * values through ScopeMarkup.Store on write and ScopeMarkup.Present on read, and the
 * deserialization hook re-applies Store to the loaded fields. Equality and hashing rely on the
 * Rates extension below, which packs thirteen numeric values into one tuple, so the strings and
 * flags never affect whether two rate sets are equal.
 */
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents
{
    public class BidRates : SubDocument, IBidRates
    {
        decimal _fieldRate;
        decimal _fieldOTRate;
        decimal _fieldDTRate;
        decimal _fieldNightRate;
        decimal _shopRate;
        decimal _shopOTRate;
        decimal _shopDTRate;
        decimal _taxRate;
        string _exclusions;
        string _scope;
        string _exclusionsText;
        string _scopeText;
        decimal _profitPercent;
        decimal _detailingPercent;
        decimal _bondPercent;
        bool _useDifferentRates;
        bool _roundPrice;
        bool _taxInstallProfit;
        bool _profitTax;
        decimal _galvRate;
        decimal _detailingRate;

        public BidRates() { }
        public BidRates(IDocument parent, string property) : base(parent, property){}

        /// <summary>
        /// Runs after loading. Once the base hook has run, the raw _scope and _exclusions values go
        /// through ScopeMarkup.Store, the same step the Scope and Exclusions setters apply.
        /// </summary>
        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();
            Set(ref _scope, ScopeMarkup.Store(_scope));
            Set(ref _exclusions, ScopeMarkup.Store(_exclusions));
        }

        public virtual decimal fieldRate
        {
            get => _fieldRate;
            set => Set(ref _fieldRate, value);
        }

        public virtual decimal fieldOTRate
        {
            get => _fieldOTRate;
            set => Set(ref _fieldOTRate, value);
        }
        public virtual decimal fieldDTRate
        {
            get => _fieldDTRate;
            set => Set(ref _fieldDTRate, value);
        }
        public virtual decimal fieldNightRate
        {
            get => _fieldNightRate;
            set => Set(ref _fieldNightRate, value);
        }
        public virtual decimal shopRate
        {
            get => _shopRate;
            set => Set(ref _shopRate, value);
        }


        public virtual decimal shopOTRate
        {
            get => _shopOTRate;
            set => Set(ref _shopOTRate, value);
        }

        public virtual decimal shopDTRate
        {
            get => _shopDTRate;
            set => Set(ref _shopDTRate, value);
        }

        public virtual decimal taxRate
        {
            get => _taxRate;
            set => Set(ref _taxRate, value);
        }

        /// <summary>
        /// The backing field keeps the ScopeMarkup.Store form, and reading returns
        /// ScopeMarkup.Present of it. JSON reading and writing of this property goes through
        /// ScopeMarkupJsonConverter.
        /// </summary>
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public virtual string Exclusions
        {
            get => ScopeMarkup.Present(_exclusions);
            set => Set(ref _exclusions, ScopeMarkup.Store(value));
        }

        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public virtual string Scope
        {
            get => ScopeMarkup.Present(_scope);
            set => Set(ref _scope, ScopeMarkup.Store(value));
        }

        /// <summary>
        /// Kept exactly as given, with no ScopeMarkup step, unlike Exclusions and Scope.
        /// </summary>
        public virtual string ExclusionsText
        {
            get => _exclusionsText;
            set => Set(ref _exclusionsText, value);
        }

        public virtual string ScopeText
        {
            get => _scopeText;
            set => Set(ref _scopeText, value);
        }

        public virtual decimal profitPercent
        {
            get => _profitPercent;
            set => Set(ref _profitPercent, value);
        }

        public virtual decimal detailingPercent
        {
            get => _detailingPercent;
            set => Set(ref _detailingPercent, value);
        }

        public virtual decimal bondPercent
        {
            get => _bondPercent;
            set => Set(ref _bondPercent, value);
        }

        public virtual decimal detailingRate
        {
            get => _detailingRate;
            set => Set(ref _detailingRate, value);
        }

        public virtual bool useDifferentRates
        {
            get => _useDifferentRates;
            set => Set(ref _useDifferentRates, value);
        }
        /// <summary>
        /// Always 0 at this level; being virtual, a subclass may supply a real price.
        /// </summary>
        public virtual decimal DisplayPrice => 0.0m;

        public virtual decimal galvRate
        {
            get => _galvRate;
            set => Set(ref _galvRate, value);
        }

        public virtual bool RoundPrice
        {
            get => _roundPrice;
            set => Set(ref _roundPrice, value);
        }

        /// <summary>
        /// Gap between the overtime and base field rates, taken as an absolute value so the order
        /// of the two does not matter: fieldRate 80 with fieldOTRate 120 gives 40, and with
        /// fieldOTRate 70 gives 10. It is not serialized and is recomputed on each read. The DT and
        /// shop variants below follow the same pattern.
        /// </summary>
        [JsonIgnore]
        public decimal fieldOTPRate => Math.Abs(fieldOTRate - fieldRate);

        [JsonIgnore]
        public decimal fieldDTPRate => Math.Abs(fieldDTRate - fieldRate);

        [JsonIgnore]
        public decimal shopOTPRate => Math.Abs(shopOTRate - shopRate);

        [JsonIgnore]
        public decimal shopDTPRate => Math.Abs(shopDTRate - shopRate);

        public virtual bool TaxInstallProfit
        {
            get => _taxInstallProfit;
            set => Set(ref _taxInstallProfit, value);
        }

        public virtual bool ProfitOnTax
        {
            get => _profitTax;
            set => Set(ref _profitTax, value);
        }
        /// <summary>
        /// Equal to any IBidRates whose thirteen Rates values match one by one. Scope, exclusions,
        /// their texts and the boolean flags are not compared, so two rate sets that differ only in
        /// scope text count as equal. Any other object, including null, gives false.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if(obj is IBidRates b)
            {
                var r1 = this.Rates();
                var r2 = b.Rates();
                return r1.Item1 == r2.Item1 &&
                       r1.Item2 == r2.Item2 &&
                       r1.Item3 == r2.Item3 &&
                       r1.Item4 == r2.Item4 &&
                       r1.Item5 == r2.Item5 &&
                       r1.Item6 == r2.Item6 &&
                       r1.Item7 == r2.Item7 &&
                       r1.Item8.Item1 == r2.Item8.Item1 &&
                       r1.Item8.Item2 == r2.Item8.Item2 &&
                       r1.Item8.Item3 == r2.Item8.Item3 &&
                       r1.Item8.Item4 == r2.Item8.Item4 &&
                       r1.Item8.Item5 == r2.Item8.Item5 &&
                       r1.Item8.Item6 == r2.Item8.Item6;
            }
            return false;
        }

        /// <summary>
        /// Hashes the same tuple that Equals compares, so objects equal under Equals also get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Rates().GetHashCode();
        }
    }

    public static class BidRatesEX
    {
        /// <summary>
        /// Fixes the positions Equals reads: the seven field and shop rates as Item1 to Item7, then
        /// tax, profit, detailing and bond percent, detailingRate and galvRate inside Item8. Equals
        /// compares by position, so reordering or adding elements here must be matched there.
        /// </summary>
        public static (decimal,decimal,decimal,decimal,decimal,decimal,decimal,(decimal, decimal, decimal, decimal, decimal,decimal)) Rates(this IBidRates r)
        {
            return
            (
                r.fieldRate,
                r.fieldOTRate,
                r.fieldDTRate,
                r.fieldNightRate,
                r.shopRate,
                r.shopOTRate,
                r.shopDTRate,
                (
                    r.taxRate,
                    r.profitPercent,
                    r.detailingPercent,
                    r.bondPercent,
                    r.detailingRate,
                    r.galvRate
                )
            );
        }
    }
}
