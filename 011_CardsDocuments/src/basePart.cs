/*
 * Models an abstract bid part: a material with a mark, quantities, shop and field labor minutes
 * and hours, galvanizing amounts, scope and exclusion text, and a parent link. Each property
 * raises change notification through Set. Setting minPer or fieldMinPer recomputes the matching
 * hours, and UpdateCalculation reruns both along with the galvanizing total. Scope and exclusion
 * text is converted by ScopeMarkup on every read, write and JSON round trip. After
 * deserialization, stored scope is normalized and parentId can be filled from an assemblyId entry.
 * A static factory builds view models for documents by reflection and caches them by document id.
 */
using System.Text.Json.Serialization;
using Calteto.Repository;

namespace Cards.Documents
{
    /// <summary>
    /// Derived parts extend behavior through the virtual hooks OnMarkChanged, CalculationChanged,
    /// OnquanPerChangedAsync and IsOwnScope, and through the base overrides below.
    /// </summary>
    public abstract class basePart : material, IBasePart
    {
        private string _finish;
        private bool _galvLoose;
        private decimal _hours;
        private string _mark;
        private decimal _minPer;
        private string _notes;
        private int _quanPer;
        private bool _shipLoose;
        private decimal _galvanize;
        private decimal _galvanizeTotal;
        private string _classification;
        private decimal _fieldhours;
        private decimal _fieldminPer;
        private HoursType _hoursType;
        private HoursType _fieldhoursType;
        private MinutesOT _minutesOT;
        private MinutesOT _fieldminutesOT;
        /// <summary>
        /// Each processor stays null until the matching MinutesOT property is first read, which is
        /// where it is created and wired.
        /// </summary>
        private OTProcessor fieldOTProcessor;
        private OTProcessor shopOTProcessor;
        private bool _isFieldLabor;
        private bool _isShopLabor;
        private decimal _grandtotal;
        private AUTO _galvanized;
        private BidCalculation _calculation;
        private DocumentSet<ICalculation> _calcchildren;
        private BidRates _rates;
        private string _scope;
        private string _exclusions;
        private bool _autoCombineScope;
        private string _prescope;
        private string _postscope;
        private string _preexclusions;
        private string _postexclusions;
        private bool _isOwnScope;
        private bool _newLine;
        private bool _newParagraph;
        private bool _newLineEx;
        private bool _newParagraphEx;
        private string _ref;
        private string hierarchyId;

        /// <summary>
        /// New parts start with sort number 1 and active, so they are counted until something
        /// switches them off.
        /// </summary>
        private double _sortNumber = 1;
        private bool _isActive = true;
        /// <summary>
        /// Per-instance lock held while InternalOnDeserialized decides whether to copy assemblyId
        /// into parentId.
        /// </summary>
        private object deserializelock = new object();

        private string? _parentId;

        protected basePart()
        {
        }

        public string HierarchyId
        {
            get => hierarchyId;
            set => Set(ref hierarchyId, value);
        }

        public async Task RecalculateQuan()
        {
        }

        public override void RequestSave(string property)
        {
            base.RequestSave(property);
        }

        public bool NewLine
        {
            get => _newLine;
            set => Set(ref _newLine, value);
        }

        public bool NewParagraph
        {
            get => _newParagraph;
            set => Set(ref _newParagraph, value);
        }

        public bool NewLineExclusions
        {
            get => _newLineEx;
            set => Set(ref _newLineEx, value);
        }

        public bool NewParagraphExclusions
        {
            get => _newParagraphEx;
            set => Set(ref _newParagraphEx, value);
        }

        /// <summary>
        /// Each scope and exclusion property stores text in converted form: the setter passes the
        /// value through ScopeMarkup.Store before Set, the getter returns ScopeMarkup.Present of
        /// the field, and JSON goes through ScopeMarkupJsonConverter. Code that reads a backing
        /// field directly sees the stored form, not the presented one.
        /// </summary>
        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PreScope
        {
            get => ScopeMarkup.Present(_prescope);
            set => Set(ref _prescope, ScopeMarkup.Store(value));
        }

        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string Scope
        {
            get => ScopeMarkup.Present(_scope);
            set => Set(ref _scope, ScopeMarkup.Store(value));
        }

        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PostScope
        {
            get => ScopeMarkup.Present(_postscope);
            set => Set(ref _postscope, ScopeMarkup.Store(value));
        }

        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PreExclusions
        {
            get => ScopeMarkup.Present(_preexclusions);
            set => Set(ref _preexclusions, ScopeMarkup.Store(value));
        }

        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string Exclusions
        {
            get => ScopeMarkup.Present(_exclusions);
            set => Set(ref _exclusions, ScopeMarkup.Store(value));
        }

        [JsonConverter(typeof(ScopeMarkupJsonConverter))]
        public string PostExclusions
        {
            get => ScopeMarkup.Present(_postexclusions);
            set => Set(ref _postexclusions, ScopeMarkup.Store(value));
        }

        public bool AutoCombineScope
        {
            get => _autoCombineScope;
            set => Set(ref _autoCombineScope, value);
        }

        public virtual bool IsOwnScope
        {
            get => _isOwnScope;
            set => Set(ref _isOwnScope, value);
        }

        /// <summary>
        /// IsScopeEmpty and IsExclusionsEmpty are plain auto-properties, so changing them raises no
        /// notification, unlike the Set-backed properties around them.
        /// </summary>
        public bool IsScopeEmpty { get; set; }

        public bool IsExclusionsEmpty { get; set; }

        /// <summary>
        /// Mirrors mark and is left out of JSON, so it never round-trips separately.
        /// </summary>
        [JsonIgnore]
        public string PathName => mark;

        public BidRates Rates
        {
            get => _rates;
            set => Set(ref _rates, value);
        }

        /// <summary>
        /// SetIsAncillary runs before base.OntypeChanged, so the ancillary flag already matches the
        /// new type when the base handling runs.
        /// </summary>
        protected override void OntypeChanged()
        {
            this.SetIsAncillary();
            base.OntypeChanged();
        }

        public bool IsActive
        {
            get => _isActive;
            set => Set(ref _isActive, value);
        }

        /// <summary>
        /// Locks a labor column only on an ancillary part that does not carry that labor. For
        /// example, IsAncillary true and IsFieldLabor false gives FieldLaborReadOnly true, while a
        /// non-ancillary part is never locked.
        /// </summary>
        [JsonIgnore]
        public bool FieldLaborReadOnly => IsAncillary && !IsFieldLabor;

        [JsonIgnore]
        public bool ShopLaborReadOnly => IsAncillary && !IsShopLabor;

        public string? parentId
        {
            get => _parentId;
            set => Set(ref _parentId, value);
        }

        /// <summary>
        /// Runs in this order: base deserialization first, then scope normalization, then the
        /// parentId fallback.
        /// </summary>
        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();
            ScopeMarkup.NormalizeStoredScope(this);
            lock (deserializelock)
            {
                // An existing parentId wins. The assemblyId value is copied only when parentId is
                // null and the additional data holds that key.
                if (parentId == null && ContainsAdditionalData("assemblyId"))
                {
                    parentId = this.AdditionalData<string>("assemblyId");
                }
            }
        }

        public override string DisplayDescription => "Bid Part " + DisplayMark;

        public string finish
        {
            get => _finish;
            set => Set(ref _finish, value);
        }

        public bool galvLoose
        {
            get => _galvLoose;
            set => Set(ref _galvLoose, value);
        }

        public decimal hours
        {
            get => _hours;
            set => Set(ref _hours, value);
        }

        public HoursType hoursType
        {
            get => _hoursType;
            set => Set(ref _hoursType, value);
        }

        /// <summary>
        /// Not serialized, so the value is rebuilt from minPer and hoursType. On the first read an
        /// OTProcessor is also wired: ChangeHours writes the minutes back to minPer,
        /// ChangeHoursType writes hoursType, and ChangeHoursOT replaces this value with one rebuilt
        /// from minPer and hoursType. If a value is assigned before any read, the null check fails
        /// and no processor is created.
        /// </summary>
        [JsonIgnore]
        public MinutesOT ShopMinutesOT
        {
            get
            {
                if (_minutesOT == null)
                {
                    _minutesOT = new MinutesOT(_minPer, _hoursType);
                    shopOTProcessor = new OTProcessor(this, nameof(minPer), nameof(hoursType), nameof(ShopMinutesOT));
                    shopOTProcessor.ChangeHours = () => minPer = _minutesOT.Minutes;
                    shopOTProcessor.ChangeHoursType = () => hoursType = _minutesOT.HoursType;
                    shopOTProcessor.ChangeHoursOT = () => ShopMinutesOT = new MinutesOT(minPer, hoursType);
                }
                return _minutesOT;
            }
            set => Set(ref _minutesOT, value);
        }

        /// <summary>
        /// Same lazy pattern as ShopMinutesOT, but using fieldMinPer, fieldhoursType and the
        /// separate fieldOTProcessor.
        /// </summary>
        [JsonIgnore]
        public MinutesOT FieldMinutesOT
        {
            get
            {
                if (_fieldminutesOT == null)
                {
                    _fieldminutesOT = new MinutesOT(_fieldminPer, _fieldhoursType);
                    fieldOTProcessor = new OTProcessor(this, nameof(fieldMinPer), nameof(fieldhoursType), nameof(FieldMinutesOT));
                    fieldOTProcessor.ChangeHours = () => fieldMinPer = _fieldminutesOT.Minutes;
                    fieldOTProcessor.ChangeHoursType = () => fieldhoursType = _fieldminutesOT.HoursType;
                    fieldOTProcessor.ChangeHoursOT = () => FieldMinutesOT = new MinutesOT(fieldMinPer, fieldhoursType);
                }
                return _fieldminutesOT;
            }
            set => Set(ref _fieldminutesOT, value);
        }

        public decimal fieldhours
        {
            get => _fieldhours;
            set => Set(ref _fieldhours, value);
        }

        public HoursType fieldhoursType
        {
            get => _fieldhoursType;
            set => Set(ref _fieldhoursType, value);
        }

        public string mark
        {
            get => _mark;
            // OnMarkChanged is passed to Set as the change handler. It is empty here, leaving the
            // reaction to derived parts.
            set => Set(ref _mark, value, OnMarkChanged);
        }

        protected virtual void OnMarkChanged(string arg1, object? arg2)
        {
        }

        /// <summary>
        /// Uses mark when it has visible text; for example, "B12" is shown as is. A null, empty or
        /// whitespace mark falls back to type, size and grade joined by spaces.
        /// </summary>
        public string DisplayMark
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_mark))
                {
                    return _mark;
                }
                return $"{type} {size} {grade}";
            }
        }

        public decimal minPer
        {
            get => _minPer;
            // The handler OnminPerChanging recomputes shop hours from the new minutes through
            // UpdateShopHours. fieldMinPer does the same for field hours through
            // OnfieldminPerChanged.
            set => Set(ref _minPer, value, OnminPerChanging);
        }

        public decimal fieldMinPer
        {
            get => _fieldminPer;
            set => Set(ref _fieldminPer, value, OnfieldminPerChanged);
        }

        private void OnfieldminPerChanged(string prop, object? value)
        {
            // Only a decimal value triggers the update. A null or other value leaves fieldhours as
            // it was.
            if (value is decimal minutes)
            {
                this.UpdateFieldHours(minutes);
            }
        }

        public string Classification
        {
            get => _classification;
            set => Set(ref _classification, value);
        }

        public string notes
        {
            get => _notes;
            set => Set(ref _notes, value);
        }

        public string reference
        {
            get => _ref;
            set => Set(ref _ref, value);
        }

        public int quanPer
        {
            get => _quanPer;
            set => Set(ref _quanPer, value, OnquanPerChanged);
        }

        public double sortNumber
        {
            get => _sortNumber;
            set => Set(ref _sortNumber, value);
        }

        public bool shipLoose
        {
            get => _shipLoose;
            set => Set(ref _shipLoose, value);
        }

        public decimal galvanize
        {
            get => _galvanize;
            // galvanize, grandtotal and galvanizeTotal all pass through SetRounded with 2, so they
            // are stored rounded to two decimal places.
            set => SetRounded(ref _galvanize, value, OngalvanizeChanged, 2);
        }

        public AUTO Galvanized
        {
            get => _galvanized;
            set => Set(ref _galvanized, value);
        }

        public decimal grandtotal
        {
            get => _grandtotal;
            set => SetRounded(ref _grandtotal, value, 2);
        }

        public decimal galvanizeTotal
        {
            get => _galvanizeTotal;
            set => SetRounded(ref _galvanizeTotal, value, 2);
        }

        public BidCalculation Calculation
        {
            get => _calculation;
            // CalculationChanged is the change handler, which copies the calculation's total into
            // grandtotal.
            set => Set(ref _calculation, value, CalculationChanged, false);
        }

        protected virtual void CalculationChanged(string arg1, object? arg2)
        {
            // A null or non-BidCalculation value leaves grandtotal unchanged.
            if (arg2 is BidCalculation calculation)
            {
                grandtotal = calculation.Total;
            }
        }

        private void OngalvanizeChanged(string prop, object? val)
        {
        }

        private void OnminPerChanging(string prop, object? value)
        {
            if (value is decimal minutes)
            {
                this.UpdateShopHours(minutes);
            }
        }

        protected virtual void OnquanPerChanged(string prop, object? value)
        {
            // The async work is added to Processing rather than awaited, so the quanPer setter
            // returns at once. Derived parts put their work in OnquanPerChangedAsync.
            Processing.Add(OnquanPerChangedAsync());
        }

        protected virtual Task OnquanPerChangedAsync()
        {
            return Task.CompletedTask;
        }

        protected override void quanChanged()
        {
            base.quanChanged();
        }

        /// <summary>
        /// Recomputes shop hours from minPer, then field hours from fieldMinPer, then the
        /// galvanizing total using loc. This matches what the minPer and fieldMinPer setters do
        /// individually, plus galvanizing.
        /// </summary>
        public virtual void UpdateCalculation(ILocator loc)
        {
            this.UpdateShopHours(minPer);
            this.UpdateFieldHours(fieldMinPer);
            this.UpdateGalvTotal(loc);
        }
    }

    /// <summary>
    /// Resolves a view model type by naming convention and keeps one instance per document id in a
    /// static dictionary shared by every caller.
    /// </summary>
    public static class DocumentVMFactory
    {
        private static IDictionary<string, IDocumentVM> _cache = new Dictionary<string, IDocumentVM>();

        /// <summary>
        /// For example, docType "Bid" resolves to "Cards.Documents.BidVM`1", closed over the
        /// document's runtime type. On a cache hit the earlier instance is returned even when loc
        /// differs.
        /// </summary>
        public static IDocumentVM CreateDocumentVM(this IDocument doc, ILocator loc)
        {
            if (_cache.ContainsKey(doc.Id))
            {
                return _cache[doc.Id];
            }

            var t = doc.docType;
            var typeName = "Cards.Documents." + t + "VM`1";
            // A type name with no assembly part is searched only in the calling assembly and the
            // core library, so GetType returns null for a view model that lives elsewhere.
            var type = Type.GetType(typeName);
            if (type == null)
            {
                throw new InvalidOperationException($"ViewModel type '{typeName}' not found.");
            }
            var Tdoc = doc.GetType();
            var genericType = type.MakeGenericType(Tdoc);
            // Looks for a public constructor taking the document's runtime type and an ILocator,
            // in that order.
            var constructor = genericType.GetConstructor([Tdoc, typeof(ILocator)]);
            if (constructor == null)
            {
                throw new InvalidOperationException($"Constructor not found for ViewModel type '{genericType.FullName}'.");
            }
            // The as cast yields null when the built object is not an IDocumentVM, which the next
            // check reports.
            var instance = constructor.Invoke([doc, loc]) as IDocumentVM;
            if (instance == null)
            {
                throw new InvalidOperationException($"Failed to create instance of ViewModel type '{genericType.FullName}'.");
            }

            // Cache the created instance
            _cache.Add(doc.Id, instance);
            // Only successful creations are cached, so a failing document id throws again on every
            // call.
            return instance;
        }
    }
}
