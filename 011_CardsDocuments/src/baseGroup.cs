/*
 * Abstract base for a group document that holds quantity, per-unit shop and field hours, price,
 * weight, attachments and glue, and raises change notifications for the totals derived from them.
 * Hours come from three places that are kept in step: the plain hour/type properties, two
 * HoursFormula objects whose change events re-apply their result, and lazily built HoursOT
 * wrappers whose OTProcessor callbacks write back into the hour properties. After deserialization,
 * formulas are ensured and evaluated once through a separate load path, because the normal apply
 * path does nothing while deserializing. Price and weight are pushed in from the calculation, and
 * UpdateTotalQuan refreshes the total quantity that every hour total multiplies by.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    /// <summary>
    /// Use this "base" class for inheriting from
    /// </summary>
    public abstract class baseGroup : BCalcDocument, IBaseGroup
    {
        private bool _hold;

        private decimal _fieldHoursPer;
        private bool _separatePrice;
        protected string? _mark;
        private string? _name;
        private int _quan;
        private decimal _shopHoursPer;
        private decimal _totalPrice;
        private HoursType _shopHoursType;
        private HoursType _fieldHoursType;

        /// <summary>
        /// Built on the first read of FieldHoursOT, together with its OTProcessor; stays null until
        /// then.
        /// </summary>
        private HoursOT? _fieldHoursOT;
        private OTProcessor? fieldOTProcessor;

        private HoursOT? _shopHoursOT;
        private OTProcessor? shopOTProcessor;

        private HoursFormula? _fieldHoursFormula;
        private HoursFormula? _shopHoursFormula;

        private bool _isActive;
        /// <summary>
        /// Guards the parentId migration in InternalOnDeserialized.
        /// </summary>
        private object deserializeLock;

        /// <summary>
        /// Both formulas are created and hooked here, so edits to them drive the hour properties
        /// from the start; groups start active.
        /// </summary>
        public baseGroup()
        {
            this._isActive = true;
            this.deserializeLock = new object();
            this._glue = new ObservableDocumentCollection<Glue>(this, "Glue");
            this._attachments = new ObservableDocumentCollection<Attachment>(this, "Attachments");
            this._fieldHoursFormula = new HoursFormula(this, "FieldHoursFormula");
            this._shopHoursFormula = new HoursFormula(this, "ShopHoursFormula");
            HookFieldFormula();
            HookShopFormula();
        }

        /// <summary>
        /// Values pass through MathExt.RoundTo with 2 before they are stored and notified.
        /// </summary>
        public decimal weight { get => _weight; set => Set(ref _weight, MathExt.RoundTo(value, 2)); }

        public decimal DisplayPrice => this.TotalPrice;

        /// <summary>
        /// Runs after the base deserialization. A legacy "drawingId" entry in the additional data
        /// fills parentId only when parentId is still null. The formulas are then ensured, because
        /// older files may lack them, and applied once through ApplyFormulaOnLoad, since
        /// ApplyFieldFormula and ApplyShopFormula return early while IsDeserializing.
        /// </summary>
        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();

            lock (this.deserializeLock)
            {
                if (this.parentId == null && this.ContainsAdditionalData("drawingId"))
                    this.parentId = this.AdditionalStringData("drawingId");
            }

            // Must come before the two calls below: their null-forgiving formula fields rely on
            // EnsureFormulas having filled them.
            EnsureFormulas();
            ApplyFormulaOnLoad(this._fieldHoursFormula!,
                               this.FieldHoursPer, this.FieldHoursType,
                               hours => this.FieldHoursPer = hours,
                               type => this.FieldHoursType = type);
            ApplyFormulaOnLoad(this._shopHoursFormula!,
                               this.ShopHoursPer, this.ShopHoursType,
                               hours => this.ShopHoursPer = hours,
                               type => this.ShopHoursType = type);
        }

        private bool _needsAttention;
        private string? _note;

        /// <summary>
        /// This line has been flagged for special attention.
        /// </summary>
        public bool NeedsAttention { get => _needsAttention; set => Set(ref _needsAttention, value); }

        /// <summary>
        /// By default the quantity is reset to 1 before the base SetAsNew runs; passing false keeps
        /// the current quan.
        /// </summary>
        public void SetAsNew(user u, bool setQuanTo1 = true)
        {
            if (setQuanTo1)
                this.quan = 1;
            base.SetAsNew(u);
        }

        [JsonIgnore]
        public override string DisplayDescription
        {
            get
            {
                return "Bid Group - " + this.mark;
            }
        }

        /// <summary>
        /// Copies Total and weight from the current calculation, using 0 when there is none, then
        /// raises one batch of notifications for all hour totals and their strings.
        /// </summary>
        protected override void CalculationChanged(string prop, object? calc)
        {
            base.CalculationChanged(prop, calc);
            this.TotalPrice = this.Calculation?.Total ?? 0.0M;
            this.weight = this.Calculation?.weight ?? 0.0M;
            this.RaiseRecalculatedTotals();
        }

        public ObservableDocumentCollection<Glue> Glue
        {
            get => this._glue;
            set => Set(ref _glue, value);
        }


        /// <summary>
        /// Notes
        /// </summary>
        public string? notes { get => _note; set => Set(ref _note, value); } 
        public string? reference { get => _ref; set => Set(ref _ref, value); }

        private string? _ref;
        public override bool IsActive { get => _isActive; set => Set(ref this._isActive, value); }
        public bool hold { get => _hold; set => Set(ref _hold, value); }

        /// <summary>
        /// Changing the value runs HoursChange, so bound totals are told to refresh.
        /// </summary>
        public decimal FieldHoursPer
        {
            get => _fieldHoursPer;
            set => Set(ref _fieldHoursPer, value, HoursChange);
        }

        public HoursType FieldHoursType { get => _fieldHoursType; set => Set(ref _fieldHoursType, value); }

        /// <summary>
        /// Not serialized. The first read builds an HoursOT from the current backing fields, plus
        /// an OTProcessor given the three property names and three callbacks: copy the OT hours
        /// into FieldHoursPer, copy the OT type into FieldHoursType, and rebuild the OT from the
        /// current fields. Later reads return the same instance unless the setter replaces it.
        /// </summary>
        [JsonIgnore]
        public HoursOT FieldHoursOT
        {
            get
            {
                if (this._fieldHoursOT == null)
                {
                    this._fieldHoursOT = new HoursOT(this._fieldHoursPer, this._fieldHoursType);
                    this.fieldOTProcessor = new OTProcessor(
                        this,
                        nameof(this.FieldHoursPer),
                        nameof(this.FieldHoursType),
                        nameof(this.FieldHoursOT));
                    this.fieldOTProcessor.ChangeHours = () => this.FieldHoursPer = this._fieldHoursOT!.Hours;
                    this.fieldOTProcessor.ChangeHoursType = () => this.FieldHoursType = this._fieldHoursOT!.HoursType;
                    this.fieldOTProcessor.ChangeHoursOT = () => this.FieldHoursOT = new HoursOT(this._fieldHoursPer, this._fieldHoursType);
                }
                return this._fieldHoursOT;
            }

            set => Set(ref _fieldHoursOT, value);
        }

        /// <summary>
        /// Same lazy construction as FieldHoursOT, wired to the shop hour properties.
        /// </summary>
        [JsonIgnore]
        public HoursOT ShopHoursOT
        {
            get
            {
                if (this._shopHoursOT == null)
                {
                    this._shopHoursOT = new HoursOT(this._shopHoursPer, this._shopHoursType);
                    this.shopOTProcessor = new OTProcessor(
                        this,
                        nameof(this.ShopHoursPer),
                        nameof(this.ShopHoursType),
                        nameof(this.ShopHoursOT));
                    this.shopOTProcessor.ChangeHours = () => this.ShopHoursPer = this._shopHoursOT!.Hours;
                    this.shopOTProcessor.ChangeHoursType = () => this.ShopHoursType = this._shopHoursOT!.HoursType;
                    this.shopOTProcessor.ChangeHoursOT = () => this.ShopHoursOT = new HoursOT(this._shopHoursPer, this._shopHoursType);
                }
                return this._shopHoursOT;
            }

            set => Set(ref _shopHoursOT, value);
        }

        /// <summary>
        /// Optional per-line math for field hours (+ raw). May be null for older files.
        /// </summary>
        public HoursFormula? FieldHoursFormula
        {
            // Reading never yields null despite the nullable type: EnsureFormulas creates a
            // missing formula, and SyncFallback hands it the current hours and type before it is
            // returned.
            get
            {
                EnsureFormulas();
                this._fieldHoursFormula!.SyncFallback(this.FieldHoursPer, this.FieldHoursType);
                return this._fieldHoursFormula;
            }
            // The old formula is unhooked first so its events stop driving the hours. The new one
            // is re-parented, hooked and applied at once. Assigning null leaves no formula, and
            // the next read creates a fresh one.
            set
            {
                UnhookFieldFormula();
                value?.SetParentDoc(this, nameof(FieldHoursFormula));
                Set(ref _fieldHoursFormula, value);
                HookFieldFormula();
                ApplyFieldFormula();
            }
        }

        /// <summary>
        /// Optional per-line math for shop hours (+ raw). May be null for older files.
        /// </summary>
        public HoursFormula? ShopHoursFormula
        {
            get
            {
                EnsureFormulas();
                this._shopHoursFormula!.SyncFallback(this.ShopHoursPer, this.ShopHoursType);
                return this._shopHoursFormula;
            }
            set
            {
                UnhookShopFormula();
                value?.SetParentDoc(this, nameof(ShopHoursFormula));
                Set(ref _shopHoursFormula, value);
                HookShopFormula();
                ApplyShopFormula();
            }
        }

        /// <summary>
        /// Creates and hooks any missing formula; an existing one is only re-parented to this
        /// document under its property name.
        /// </summary>
        private void EnsureFormulas()
        {
            if (this._fieldHoursFormula == null)
            {
                this._fieldHoursFormula = new HoursFormula(this, nameof(FieldHoursFormula));
                HookFieldFormula();
            }
            else
            {
                this._fieldHoursFormula.SetParentDoc(this, nameof(FieldHoursFormula));
            }

            if (this._shopHoursFormula == null)
            {
                this._shopHoursFormula = new HoursFormula(this, nameof(ShopHoursFormula));
                HookShopFormula();
            }
            else
            {
                this._shopHoursFormula.SetParentDoc(this, nameof(ShopHoursFormula));
            }
        }

        /// <summary>
        /// Removing before adding keeps at most one subscription, even though the constructor,
        /// EnsureFormulas and the setter can all call this.
        /// </summary>
        private void HookFieldFormula()
        {
            if (this._fieldHoursFormula == null)
                return;

            this._fieldHoursFormula.PropertyChanged -= FieldFormulaChanged;
            this._fieldHoursFormula.PropertyChanged += FieldFormulaChanged;
        }

        private void UnhookFieldFormula()
        {
            if (this._fieldHoursFormula == null)
                return;

            this._fieldHoursFormula.PropertyChanged -= FieldFormulaChanged;
        }

        private void HookShopFormula()
        {
            if (this._shopHoursFormula == null)
                return;

            this._shopHoursFormula.PropertyChanged -= ShopFormulaChanged;
            this._shopHoursFormula.PropertyChanged += ShopFormulaChanged;
        }

        private void UnhookShopFormula()
        {
            if (this._shopHoursFormula == null)
                return;

            this._shopHoursFormula.PropertyChanged -= ShopFormulaChanged;
        }

        /// <summary>
        /// Only Value, HoursType and Expression changes re-apply the formula; any other property
        /// change on it is ignored.
        /// </summary>
        private void FieldFormulaChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is not (nameof(HoursFormula.Value)
                or nameof(HoursFormula.HoursType)
                or nameof(HoursFormula.Expression)))
                return;

            ApplyFieldFormula();
        }

        private void ShopFormulaChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is not (nameof(HoursFormula.Value)
                or nameof(HoursFormula.HoursType)
                or nameof(HoursFormula.Expression)))
                return;

            ApplyShopFormula();
        }

        /// <summary>
        /// Does nothing while deserializing. A successful TryEvaluate writes its hours and type.
        /// Without an expression, and only when the document is editable, the raw Value and
        /// HoursType are copied instead. An expression that fails to evaluate leaves the current
        /// hours untouched.
        /// </summary>
        private void ApplyFieldFormula()
        {
            if (this._fieldHoursFormula == null || this.IsDeserializing)
                return;

            if (this._fieldHoursFormula.TryEvaluate(out var hours, out var type))
            {
                this.FieldHoursPer = hours;
                this.FieldHoursType = type;
            }
            else if (!this._fieldHoursFormula.HasExpression && this.IsEditable)
            {
                this.FieldHoursPer = this._fieldHoursFormula.Value;
                this.FieldHoursType = this._fieldHoursFormula.HoursType;
            }
        }

        private void ApplyShopFormula()
        {
            if (this._shopHoursFormula == null || this.IsDeserializing)
                return;

            if (this._shopHoursFormula.TryEvaluate(out var hours, out var type))
            {
                this.ShopHoursPer = hours;
                this.ShopHoursType = type;
            }
            else if (!this._shopHoursFormula.HasExpression && this.IsEditable)
            {
                this.ShopHoursPer = this._shopHoursFormula.Value;
                this.ShopHoursType = this._shopHoursFormula.HoursType;
            }
        }

        /// <summary>
        /// Load-time variant: it first syncs the formula's fallback with the hours already read,
        /// then overwrites them only when evaluation succeeds. It has no raw-value branch and no
        /// IsEditable check.
        /// </summary>
        private static void ApplyFormulaOnLoad(HoursFormula formula,
                                              decimal currentHours,
                                              HoursType currentType,
                                              Action<decimal> setHours,
                                              Action<HoursType> setType)
        {
            if (formula == null)
                return;

            formula.SyncFallback(currentHours, currentType);
            if (formula.TryEvaluate(out var hours, out var type))
            {
                setHours(hours);
                setType(type);
            }
        }

        /// <summary>
        /// Copies type then hours from the field HoursOT into the backing fields through Set with
        /// explicit names, so HoursChange does not run. It requires _fieldHoursOT to have been
        /// built already.
        /// </summary>
        private void UpdateFieldHoursPerHoursType(string? arg1, object? arg2)
        {
            this.Set(ref _fieldHoursType, this._fieldHoursOT!.HoursType, nameof(this.FieldHoursType));
            this.Set(ref _fieldHoursPer, this._fieldHoursOT!.Hours, nameof(this.FieldHoursPer));
        }

        /// <summary>
        /// Indicates whether or not this bidGroup wants its price to be separate
        /// from repeating bidGroups with the same name when PrintDetail (in calculations) = None
        /// </summary>
        public bool SeparatePrice { get => _separatePrice; set => Set(ref _separatePrice, value); }

        /// <summary>
        /// The natural key for this bidGroup
        /// </summary>
        public string? mark
        {
            // OnMarkChanged is passed to Set as its callback; subclasses override it to react to a
            // new mark.
            get => _mark;
            set => Set(ref _mark, value, OnMarkChanged);
        }

        /// <summary>
        /// Overridable 
        /// </summary>
        protected virtual void OnMarkChanged(string? arg1, object? arg2)
        {

        }
        public string? name { get => _name; set => Set(ref _name, value); }

        /// <summary>
        /// Number of this bidGroup needed for this Job
        /// </summary>
        public int quan { get => _quan; set => Set(ref _quan, value, HoursChange); }

        /// <summary>
        /// Every hour total multiplies by totalquan, not quan; both raise HoursChange.
        /// </summary>
        public int totalquan { get => _totalquan; set => Set(ref _totalquan, value, HoursChange); }
        private int _totalquan;

        public decimal ShopHoursPer
        {
            get => _shopHoursPer;
            set => Set(ref _shopHoursPer, value, HoursChange);
        }

        public HoursType ShopHoursType { get => _shopHoursType; set => Set(ref _shopHoursType, value); }

        /// <summary>
        /// The arguments are ignored. Only the two per-unit totals are re-announced here;
        /// RaiseRecalculatedTotals covers the grand totals and strings.
        /// </summary>
        private void HoursChange(string? arg1, object? arg2)
        {
            this.RaisePropertyChanged("TotalShopHours");
            this.RaisePropertyChanged("TotalFieldHours");
        }

        /// <summary>
        /// One notification pass for the recalculated totals.
        /// </summary>
        internal void RaiseRecalculatedTotals() => this.RaisePropertiesChanged(
            nameof(this.GrandTotalFieldHours), nameof(this.GrandTotalShopHours),
            nameof(this.TotalShopHours), nameof(this.TotalFieldHours),
            nameof(this.TotalShopHoursStr), nameof(this.TotalFieldHoursStr));

        /// <summary>
        /// Child hours come first, then the own-hours product. For example, childShopHours 2.5,
        /// totalquan 3 and ShopHoursPer 1.25 give "2.5 + (3 x 1.25) = 6.25". With no child hours
        /// the result is "3 x 1.25 = 3.75", and with only child hours it is just "2.5". It is empty
        /// when both are zero.
        /// </summary>
        public string TotalShopHoursStr
        {
            get
            {
                var sb = new StringBuilder();
                if (this.childShopHours != 0.0M)
                    sb.Append($"{this.childShopHours:0.0#}");

                if (this.childShopHours == 0.0M && this.TotalShopHours != 0.0M)
                    sb.Append($"{this.totalquan} x {this.ShopHoursPer:0.0##} = {this.GrandTotalShopHours:0.0##}");
                else if (this.TotalShopHours != 0.0M)
                    sb.Append($" + ({this.totalquan} x {this.ShopHoursPer:0.0##}) = {this.GrandTotalShopHours:0.0##}");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Same layout as TotalShopHoursStr, using the field hours.
        /// </summary>
        public string TotalFieldHoursStr
        {
            get
            {
                var sb = new StringBuilder();
                if (this.childFieldHours != 0.0M)
                    sb.Append($"{this.childFieldHours:0.0#}");

                if (this.childFieldHours == 0.0M && this.TotalFieldHours != 0.0M)
                    sb.Append($"{this.totalquan} x {this.FieldHoursPer:0.0##} = {this.GrandTotalFieldHours:0.0##}");
                else if (this.TotalFieldHours != 0.0M)
                    sb.Append($" + ({this.totalquan} x {this.FieldHoursPer:0.0##}) = {this.GrandTotalFieldHours:0.0##}");

                return sb.ToString();
            }
        }

        /// <summary>
        /// For example, a totalquan of 3 with 1.25 hours per unit gives 3.75.
        /// </summary>
        [JsonIgnore]
        public decimal TotalShopHours => this.totalquan * this.ShopHoursPer;

        [JsonIgnore]
        public decimal TotalFieldHours => this.totalquan * this.FieldHoursPer;

        /// <summary>
        /// Own total plus the hours added up from auto-combined child groups.
        /// </summary>
        [JsonIgnore]
        public decimal GrandTotalFieldHours => this.TotalFieldHours + this.childFieldHours;

        [JsonIgnore]
        public decimal GrandTotalShopHours => this.TotalShopHours + this.childShopHours;

        /// <summary>
        /// grandtotal and DisplayPrice both mirror TotalPrice, so its change callback re-announces
        /// them.
        /// </summary>
        public decimal TotalPrice { get => _totalPrice; set => Set(ref _totalPrice, value, TotalPriceChanged); }

        private void TotalPriceChanged(string? arg1, object? arg2)
        {
            this.RaisePropertyChanged(nameof(this.grandtotal));
            this.RaisePropertiesChanged(nameof(this.DisplayPrice));
        }

        [JsonIgnore]
        public decimal grandtotal => this.TotalPrice;

        /// <summary>
        /// Field hours from child bidgroups (if any) that are auto combine
        /// </summary>
        public decimal childFieldHours { get => _childFieldHours; set => Set(ref _childFieldHours, value); }

        private decimal _childFieldHours;
        /// <summary>
        /// Shop hours from child bidgroups (if any) that are auto combine
        /// </summary>
        public decimal childShopHours { get => _childShopHours; set => Set(ref _childShopHours, value); }

        private decimal _childShopHours;

        private decimal _weight;

        /// <summary>
        /// Files attached to this group
        /// </summary>
        public ObservableDocumentCollection<Attachment> Attachments { get => _attachments; set => Set(ref _attachments, value); }

        /// <summary>
        /// Total quantity comes from bidGroupEX.TotalQuan. HoursChange is then raised explicitly
        /// before the virtual OnquanChangedAsync hook is awaited.
        /// </summary>
        public async Task UpdateTotalQuan(ILocator loc)
        {
            this.totalquan = bidGroupEX.TotalQuan(this, loc);
            this.HoursChange("", null);
            await this.OnquanChangedAsync(loc);
        }

        /// <summary>
        /// The default does nothing and returns a completed task.
        /// </summary>
        protected virtual Task OnquanChangedAsync(ILocator loc)
        {
            return Task.FromResult(0);
        }
    }
}
