/*
 * Models a bid price: name and number, shop and field labor rates, tax, profit and other
 * percentages, a computed price with an optional manual override, and flags for acceptance,
 * resale, credit and activity. The price follows the bid calculation: CalculationChanged copies
 * the calculation total into price, and RecalculationComplete refreshes the job type and applies
 * the price type to the calculation. DisplayPrice and RoundedAmount are derived from manualPrice
 * or price together with RoundPrice. Their notifications are raised whenever those inputs change.
 * Rates are not kept here but read from and written to linked rates through BidCalculationEX.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    public class basePrice : BCalcDocument, IBasePrice, IBidRates, IRoundPrice, IDisplayPrice, IMaybeCredit, IResale, IGlueable, IGlueTarget
    {
        private string _name;
        private bidPriceType? _alternateType;
        private string _number;
        private bool _isActive = true;
        private decimal _fieldrate;
        private decimal _shoprate;
        private decimal _taxRate;
        private decimal _profitPercent;
        private decimal? _manualPrice;
        private decimal _price;
        private bool _priceAccepted;

        private decimal _shopOTRate;
        private decimal _shopDTRate;
        private decimal _fieldOTRate;
        private decimal _fieldDTRate;
        private decimal _fieldNightRate;
        private string _jobType;
        private decimal _percentCompelete;
        private string? _nickName;
        private decimal _fobPrice;
        private bool _roundPrice = false;


        private decimal _detailingpercent;
        private decimal _bondPercent;

        private bool _useDifferentRates = true;

        public basePrice()
        {
            // Creates the Glue collection with this price as owner and the name "Glue", so it
            // exists before any use or deserialization.
            _glue = new ObservableDocumentCollection<Glue>(this, "Glue");
        }

        /// <summary>
        /// Nothing is stored here: get reads the linked rates through GetLinkedRates and set hands
        /// the value to UpdateRates. The property is also left out of JSON.
        /// </summary>
        [JsonIgnore]
        public override BidRates Rates
        {
            get
            {
                return BidCalculationEX.GetLinkedRates(this);
            }
            set
            {
                BidCalculationEX.UpdateRates(this, value);
            }
        }

        private ObservableDocumentCollection<Glue> _glue;

        public ObservableDocumentCollection<Glue> Glue
        {
            get => _glue;
            set => Set(ref _glue, value);
        }

        public virtual bool ShouldSerializeRates() => false;
        private bool _taxInstallProfit = true;
        private decimal _galvRate;

        private bool _resale;

        private string _jobExtraIdAccepted;

        private bool _isCredit;

        private bool _profitOnTax = false;

        private decimal _detailingRate;

        private double _difficulty;

        public override void RecalculationComplete(ILocator loc)
        {
            UpdateJobType(loc);
            // JobType is refreshed first. The calculation is replaced by its product with the
            // price type only when PriceType has a value; when it is null, the calculation is left
            // as it is.
            if (PriceType is bidPriceType t)
            {
                Calculation = (Calculation * t);
            }
        }

        public override string DisplayDescription
        {
            get => "Bid Price - " + number + " " + Name;
        }

        public virtual bool resale
        {
            get => _resale;
            set => Set(ref _resale, value);
        }

        public decimal price
        {
            get => _price;
            set => Set(ref _price, value, PriceChanged);
        }

        public bool TaxInstallProfit
        {
            get => _taxInstallProfit;
            set => Set(ref _taxInstallProfit, value);
        }

        public bool ProfitOnTax
        {
            get => _profitOnTax;
            set => Set(ref _profitOnTax, value);
        }

        protected override void SetScope(ref string? field, string? value)
        {
            base.SetScope(ref field, value);
        }
        

        /// <summary>
        /// Null means no manual override, and while null the value is omitted from JSON. Setting
        /// either price or manualPrice runs PriceChanged.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal? manualPrice
        {
            get => _manualPrice;
            set => Set(ref _manualPrice, value, PriceChanged);
        }

        /// <summary>
        /// Clears the override so DisplayPrice falls back to price. DisplayPrice is also raised
        /// explicitly after the clear.
        /// </summary>
        public void ResetDisplayPrice()
        {
            manualPrice = null;
            RaisePropertyChanged(nameof(DisplayPrice));
        }

        public bool RoundPrice
        {
            get => _roundPrice;
            set => Set(ref _roundPrice, value, RoundPriceChanged);
        }

        private void RoundPriceChanged(string arg1, object? arg2)
        {
            RaisePropertyChanged(nameof(DisplayPrice));
        }


        /// <summary>
        /// manualPrice takes priority over price. For example, with manualPrice 500.40 and price
        /// 480, the result is 500.40 with rounding off, or 500.40 rounded to zero decimals when
        /// RoundPrice is on.
        /// </summary>
        [JsonIgnore]
        public decimal DisplayPrice
        {
            get
            {
                if (_roundPrice)
                {
                    return (manualPrice ?? price).RoundTo(0);
                }

                return manualPrice ?? price;
            }
        }

        [JsonIgnore]
        public decimal RoundedAmount
        {
            get
            {
                // With rounding off, no adjustment is reported.
                if (!_roundPrice)
                {
                    return new decimal(0.0);
                }

                // The cents removed by display rounding, from the manual price when one is set:
                // with price 1234.56 and rounding to the nearest whole, 1234.56 - 1235 = -0.44.
                var shown = manualPrice ?? price;
                return shown.RoundTo(2) - shown.RoundTo(0);
            }
        }
        /// <summary>
        /// Reads the same field as price, which is why PriceChanged raises grandtotal too.
        /// </summary>
        [JsonIgnore]
        public decimal grandtotal => _price;

        public decimal fobPrice
        {
            get => _fobPrice;
            set => Set(ref _fobPrice, value);
        }


        public decimal PercentCompelete
        {
            get => _percentCompelete;
            set => Set(ref _percentCompelete, value);
        }

        public string JobType
        {
            get => _jobType;
            set => Set(ref _jobType, value);
        }

        /// <summary>
        /// The job type is derived from this price by the CalculateJobType extension using loc.
        /// </summary>
        public void UpdateJobType(ILocator loc)
        {
            JobType = this.CalculateJobType(loc);
        }

        public string number
        {
            get => _number;
            // number and Name both raise Description through RaiseDescriptionChanged, although
            // Description reads only Name.
            set => Set(ref _number, value, RaiseDescriptionChanged);
        }

        public double difficulty
        {
            get => _difficulty;
            set => Set(ref _difficulty, value);
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value, RaiseDescriptionChanged);
        }

        public string? NickName
        {
            get => _nickName;
            set => Set(ref _nickName, value);
        }

        protected virtual void RaiseDescriptionChanged(string prop, object? value)
        {
            RaisePropertyChanged(nameof(Description));
        }

        public decimal fieldRate
        {
            get => _fieldrate;
            set => Set(ref _fieldrate, value);
        }

        public decimal fieldOTRate
        {
            get => _fieldOTRate;
            set => Set(ref _fieldOTRate, value);
        }

        public decimal fieldDTRate
        {
            get => _fieldDTRate;
            set => Set(ref _fieldDTRate, value);
        }

        public decimal fieldNightRate
        {
            get => _fieldNightRate;
            set => Set(ref _fieldNightRate, value);
        }
        
        public decimal shopRate
        {
            get => _shoprate;
            set => Set(ref _shoprate, value);
        }

        public decimal shopOTRate
        {
            get => _shopOTRate;
            set => Set(ref _shopOTRate, value);
        }

        public decimal shopDTRate
        {
            get => _shopDTRate;
            set => Set(ref _shopDTRate, value);
        }

        public decimal taxRate
        {
            get => _taxRate;
            set => Set(ref _taxRate, value);
        }

        /// <summary>
        /// The property name is passed explicitly because the call comes from a method, not from
        /// the taxRate setter; SetProfitPercent does the same for profitPercent.
        /// </summary>
        public void SetTaxRate(decimal value)
        {
            Set(ref _taxRate, value, nameof(taxRate));
        }
        public decimal profitPercent
        {
            get => _profitPercent;
            set => Set(ref _profitPercent, value);
        }

        public decimal galvRate
        {
            get => _galvRate;
            set => Set(ref _galvRate, value);
        }


        public decimal detailingPercent
        {
            get => _detailingpercent;
            set => Set(ref _detailingpercent, value);
        }

        public decimal bondPercent
        {
            get => _bondPercent;
            set => Set(ref _bondPercent, value);
        }

        public virtual decimal detailingRate
        {
            get => _detailingRate;
            set => Set(ref _detailingRate, value);
        }


        public void SetProfitPercent(decimal value)
        {
            Set(ref _profitPercent, value, nameof(profitPercent));
        }

        /// <summary>
        /// A null value means RecalculationComplete leaves the calculation unchanged.
        /// </summary>
        public bidPriceType? PriceType
        {
            get => _alternateType;
            set => Set(ref _alternateType, value);
        }


        private void PriceChanged(string arg1, object? arg2)
        {
            RaisePropertiesChanged(nameof(DisplayPrice), nameof(grandtotal));
        }

        protected override void CalculationChanged(string prop, object? calc)
        {
            // The base handling runs first. Then price takes the calculation total, and its setter
            // raises DisplayPrice and grandtotal.
            base.CalculationChanged(prop, calc);
            if (calc is BidCalculation calculation)
            {
                price = calculation.Total;
            }
        }

        public override bool IsActive
        {
            get => _isActive;
            // IsActiveChanged assigns ActiveNow, which notifies listeners and calls the
            // ActiveNowChanged hook.
            set => Set(ref _isActive, value, IsActiveChanged);
        }

        private void IsActiveChanged(string arg1, object? arg2)
        {
            ActiveNow = _isActive;
        }

        [JsonIgnore]
        public bool ActiveNow
        {
            get => _isActive;
            // Stores nothing: it raises the ActiveNow notification and passes the value to
            // ActiveNowChanged. Assigning ActiveNow therefore never changes IsActive.
            set
            {
                RaisePropertyChanged(nameof(ActiveNow));
                ActiveNowChanged(value);
            }
        }

        protected virtual void ActiveNowChanged(bool value)
        {
        }

        public bool PriceAccepted
        {
            get => _priceAccepted;
            set => Set(ref _priceAccepted, value);
        }

        public string JobExtraIdAccepted
        {
            get => _jobExtraIdAccepted;
            set => Set(ref _jobExtraIdAccepted, value);
        }
        [JsonIgnore]
        public bool HasTax
        {
            get 
            {
                // The lifted comparison gives false when Calculation is null, so no calculation
                // and zero tax both report false.
                return (Calculation?.Tax > 0.00m);
            }
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                // Returns Name, or an empty string when Name is null, so the result is never null.
                return Name ?? "";
            }
        }

        public bool useDifferentRates
        {
            get => _useDifferentRates;
            set => Set(ref _useDifferentRates, value);
        }

        /// <summary>
        /// Assigns the field directly, without Set, so changing IsCredit raises no change
        /// notification.
        /// </summary>
        public bool IsCredit { get => _isCredit; set => _isCredit = value; }

        /// <summary>
        /// When called with no argument, CallerMemberName supplies the calling member's name; the
        /// override forwards that name unchanged to the base.
        /// </summary>
        internal override void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            base.RaisePropertyChanged(property);
        }
    }
}
