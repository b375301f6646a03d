/*
 * Defines the nesting data model and the grouped views over a Nest. NestingItem holds one material
 * length with its quantity, description, cost, weight and labor values; most setters go through
 * Set so changes raise notification, and the cost setters also tell a CostChanger.
 * NestingResultGroup and NestingStockGroup store no items themselves: they filter the nest's
 * Results or Stock by key (and, for results, length) on each access and sum quantities and costs
 * from that filter. NestingPrice keeps a cost per key and length, and NestResult holds the stock
 * used and unnested parts and turns null assignments into empty lists.
 */
using Cards.Documents.Tools;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;


namespace Cards.Documents
{
    public class NestingItem : SubDocument, INestingItem
    {
        /// <summary>
        /// Chains to the parameterless constructor first so the id and CostChanger exist; the
        /// fields are written directly, so no change notification is raised, and cutQuan starts at
        /// used.
        /// </summary>
        public NestingItem(int length, int quan, int used = 0) : this()
        {
            this.length = length;
            this._quan = quan;
            this._cutQuan = used;
        }

        private int _quan;

        private int _cutQuan;

        private string? _mark;

        private string? _partId;

        private bool _locked;

        private bool _hold;

        private bool _purchase;

        private string _typeStr;

        private string _size;

        private string _grade;

        private string? _msizeId;

        private string _phase;

        private object? _tag;

        private int _length;

        private costdesig _costdesig;

        private decimal _costper;

        private Nestable _nestable = Nestable.ONE_DIMENSION;

        /// <summary>
        /// Told about changes to costdesig, totalcost and costper through their public setters.
        /// </summary>
        private CostChanger cc;

        private decimal _totalcost;

        private bool _manualWeight;

        private decimal? _squarefeet;

        private string? _mtypeId;

        private decimal _weightPer;

        private decimal _weight;

        [JsonIgnore]
        public BusyTasks Processing { get; } = new BusyTasks();

        /// <summary>
        /// Every constructor reaches this one, so every item gets its own id and a CostChanger
        /// bound to it.
        /// </summary>
        public NestingItem() {
            this.SetNewId();
            cc = new CostChanger(this);
        }

        public NestingItem(INestingItem item) : this(item, item.quan) { 
        
        }
        /// <summary>
        /// Copies only descriptive fields and weight; cost, purchase, lock, hold and labor values
        /// start at their defaults, and cutQuan starts at 0.
        /// </summary>
        public NestingItem(INestingItem item, int quan) : this(item.length, quan, 0)
        {
            this.mark = item.mark;
            this.Tag = item.Tag;
            this.type = item.type;
            this.size = item.size;
            this.grade = item.grade;
            this.msizeId = item.msizeId;
            this.mtypeId = item.mtypeId;
            this.phase = item.phase;
            this.partId = item.partId;
            this.weight = item.weight;
        }


        private bool _fob;


        private bool _calccost;

        private bool _needsCalculating;

        [JsonIgnore]
        public bool CalcCost
        {
            get => _calccost;
            set => _calccost = value;
        }

        /// <summary>
        /// The partId comes from the source item's own partId when it is a nesting item and from
        /// GetId otherwise; a partdef supplies totalquan as the quantity. Any exception returns
        /// null, so callers must handle null.
        /// </summary>
        public static NestingItem Create(IMaterial mat)
        {
            try
            {
                var new_ = material.Create<NestingItem>(mat);
                if (mat is INestingItem nest)
                {
                    new_.partId = nest.partId;
                }
                else
                {
                    new_.partId = mat.GetId();
                }

                new_.mark = mat.GetMark();
                if (mat is partdef def)
                {
                    new_.quan = def.totalquan;
                }

                return new_;

            }
            catch (Exception ex)
            {
                ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Each part of the used stock is added to the new stock's Parts list in order.
        /// </summary>
        public static NestedStock CreateStock(IUsedStock mat)
        {
            var new_ = material.CreateStock<NestedStock>(mat);
            new_.partId = mat.GetId();
            new_.mark = mat.GetMark();
            foreach (var part in mat.Parts)
            {
                new_.Parts.Add(part);
            }
            return new_;
        }

        public Nestable Nestable { get => _nestable; set => Set(ref _nestable, value); }

        /// <summary>
        /// The CostChanger is notified only when Set reports a real change, so assigning the same
        /// value triggers nothing.
        /// </summary>
        public costdesig costdesig { get => _costdesig; set { if (Set(ref _costdesig, value)) cc.CostDesigChanged(); } }

        public decimal totalcost 
        { 
            get => _totalcost; 
            set
            {
                if(Set(ref _totalcost, value))
                    cc.TotalCostChanged();
            } 
        }

        /// <summary>
        /// Writes the total and raises notification without telling the CostChanger, unlike the
        /// totalcost setter.
        /// </summary>
        public void SetTotalCost(decimal value)
        {
            Set(ref _totalcost, value,nameof(totalcost));
        }

        /// <summary>
        /// Like SetTotalCost, this bypasses the CostChanger.
        /// </summary>
        public void SetCostPer(decimal value)
        {
            Set(ref _costper, value,nameof(costper));
        }

        public decimal costper 
        { 
            get => _costper; 
            set
            {
                if (Set(ref _costper, value))
                    cc.CostPerChanged();
            } 
        }

        public string? partId
        {
            get => _partId;
            set => Set(ref _partId, value);
        }


        public int length
        {
            get => _length;
            set => Set(ref _length, value);
        }

   
        public bool locked
        {
            get => _locked;
            set => Set(ref _locked, value);
        }
      
        public bool hold
        {
            get => _hold;
            set => Set(ref _hold, value);
        }

    
        public bool Purchase
        {
            get => _purchase;
            set => Set(ref _purchase, value);
        }


        public int quan
        {
            get => _quan;
            set => Set(ref _quan, value);
        }

 
        public int cutQuan
        {
            get => _cutQuan;
            set => Set(ref _cutQuan, value);
        }

        /// <summary>
        /// Not clamped: quan 10 with cutQuan 4 gives 6, and cutQuan above quan gives a negative
        /// value.
        /// </summary>
        public int uncutQuan => quan - cutQuan;

  
        public string type
        {
            get => _typeStr;
            set => Set(ref _typeStr, value);
        }


        public string size
        {
            get => _size;
            set => Set(ref _size, value);
        }


        public string grade
        {
            get => _grade;
            set => Set(ref _grade, value);
        }

        [JsonIgnore]
        public bool NeedsValidation { get; set; }

        [JsonIgnore]
        public string SizeSummary => $"{type} {size} {grade}";

        [JsonIgnore]
        public string LengthString => Calteto.Tools.Length.New(length).ToString();

  
        public string? msizeId { get => _msizeId; set => Set(ref _msizeId, value); }

       
        public string phase
        {
            get => _phase;
            set => Set(ref _phase, value); 
        }

 
        public string? mark { get => _mark; set => Set(ref _mark,value); }

        /// <summary>
        /// With msizeId "M1" and grade "G" the key is "M1 G"; without msizeId it falls back to
        /// "type size grade". Summarize and both group classes match items on this value.
        /// </summary>
        [JsonIgnore]
        public string key
        {
            get
            {
                if (!this.msizeId.IsEmpty())
                {
                    return this.msizeId + " " + this.grade;
                }
                else
                {
                    return this.SizeSummary;
                }
            }
        }

        public void SetSize(string sizeAlias)
        {
            Set(ref _size, sizeAlias, nameof(size));
        }

        public void SetType(string typeAlias)
        {
            Set(ref _typeStr, typeAlias, nameof(type));
        }

        /// <summary>
        /// Assigns the field and always raises notification, even when the grade is unchanged.
        /// </summary>
        public void SetGrade(string grade)
        {
            _grade = grade;
            RaisePropertyChanged(nameof(grade));
        }

        /// <summary>
        /// Sets quan synchronously and returns an already completed task.
        /// </summary>
        public Task SetQuan(int q, ILocator loc)
        {
            quan = q;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises notification without passing through the costdesig setter, so the CostChanger is
        /// not told.
        /// </summary>
        public void SetCostDesig(costdesig desig)
        {
            _costdesig = desig;
            RaisePropertyChanged(nameof(costdesig));
        }

        public object? Tag { get => _tag; set => Set(ref _tag, value); }

   

        public bool manualWeight
        {
            get => _manualWeight;
            set => Set(ref _manualWeight, value);
        }

  

        public decimal? squarefeet
        {
            get => _squarefeet;
            set => Set(ref _squarefeet, value);
        }

        public decimal weight
        {
            get => _weight;
            set => Set(ref _weight, value);
        }

        

        public decimal weightPer
        {
            get => _weightPer;
            set => Set(ref _weightPer, value);
        }

 
        public string mtypeId
        {
            get => _mtypeId;
            set => Set(ref _mtypeId, value);
        }

        public bool fob
        {
            get => _fob;
            set => Set(ref _fob, value);
        }

        public bool IsFob => fob;

        [JsonIgnore]
        public bool NeedsCalculating => _needsCalculating;

        private bool isAncillary;
        public bool IsAncillary
        {
            get => isAncillary;
            set => Set(ref isAncillary, value);
        }

        private bool _isFieldLabor;
        public bool IsFieldLabor
        {
            get
            {
                return this._isFieldLabor;
            }
            set
            {
                Set(ref _isFieldLabor, value);
            }
        }
        private bool _isShopLabor;
        public bool IsShopLabor
        {
            get
            {
                return this._isShopLabor;
            }
            set
            {
                Set(ref _isShopLabor, value);
            }
        }
        private decimal _fieldHours;
        /// <summary>
        /// Unlike most properties, fieldhours and hours assign directly and raise no change
        /// notification.
        /// </summary>
        public decimal fieldhours
        {
            get => _fieldHours;
            set
            {
                this._fieldHours = value;
            }
        }
        private decimal _hours;
        public decimal hours
        {
            get => _hours;
            set
            {
                this._hours = value;
            }
        }
    }

    /// <summary>
    /// A price for one key and length; result groups find theirs through the nest's GetPrice.
    /// </summary>
    public class NestingPrice : SubDocument
    {
        private string _key;
        private int _length;
        private decimal _costPer;
        private costdesig _costDesig;

        public string key { get => _key; set => Set(ref _key, value); }
        public int length { get => _length; set => Set(ref _length, value); }
        public decimal costper { get => _costPer; set => Set(ref _costPer, value); }
        public costdesig costdesig { get => _costDesig; set => Set(ref _costDesig, value); }
    }

    /// <summary>
    /// A view of the nest's results sharing one key and length, with totals recomputed from the
    /// nest on every read.
    /// </summary>
    public class NestingResultGroup : PropertyChangedBase
    {
        private string _key;
        private int _length;
        private Nest _nest;
        private NestedStock _first;
        public NestingResultGroup(Nest nest, string key, int length, NestedStock first=null)
        {
            this._key = key;
            this._length = length;
            this._nest = nest;
            this._first = first;
        }

        /// <summary>
        /// Falls back from the given item to the first matching result and then to a blank
        /// NestedStock, so the descriptive properties still work for an empty group.
        /// </summary>
        NestedStock first => _first ?? Items?.FirstOrDefault() ?? new NestedStock();

        [JsonIgnore]
        public NestingPrice? price => _nest.GetPrice(_key, _length);

        [JsonIgnore]
        public decimal totalcost => Items.Sum(s => s.totalcost);


        /// <summary>
        /// Because totalcost is computed, a view bound to it refreshes only when this is called.
        /// </summary>
        public void RaiseTotalPriceChanged()
        {
            this.RaisePropertyChanged(nameof(totalcost));
        }

        [JsonIgnore]
        public IEnumerable<NestedStock> Items => _nest.Results.Where(r => r.key == _key && r.length == _length);

        /// <summary>
        /// Changing length or key changes which results Items matches.
        /// </summary>
        public int length
        {
            get => this._length;
            set => this.Set(ref _length, value);
        }

        [JsonIgnore]
        public string LengthString => Calteto.Tools.Length.New(length).ToString();

        public string key
        {
            get => _key;
            set => this.Set(ref _key, value);
        }

        [JsonIgnore]
        public int quan => Items.Sum(n => n.quan);

        [JsonIgnore]
        public int cutQuan => Items.Sum(n => n.cutQuan);

        [JsonIgnore]
        public int uncutQuan => Items.Sum(n => n.uncutQuan);

        [JsonIgnore]
        public string type => first.type;

        [JsonIgnore]
        public string size => first.size;

        [JsonIgnore]
        public string grade => first.grade;

        [JsonIgnore]
        public string msizeId => first.msizeId;

        [JsonIgnore]
        public string SizeSummary => first.SizeSummary;

        /// <summary>
        /// The new material is stamped with the locator's user and gets the summed quantity; cut
        /// counts and costs are not carried over.
        /// </summary>
        public IMaterial ToMaterial(ILocator loc)
        {
            var mat = new material();
            mat.SetAsNew(loc.GetUser());
            mat.quan = this.quan;
            mat.type = this.type;
            mat.size = this.size;
            mat.grade = this.grade;
            mat.length = this.length;
            mat.msizeId = this.msizeId;
            return mat;
        }
    }

    /// <summary>
    /// A view of the nest's stock sharing one key, across all lengths.
    /// </summary>
    public class NestingStockGroup : PropertyChangedBase
    {
        private string _key;


        private Nest _nest;
        private readonly NestingItem _first;

        public NestingStockGroup(Nest nest, string key, NestingItem? def=null)
        {
            this._key = key;

            this._nest = nest;
            _first = def;
        }

        private NestingItem first => _first ?? Items?.FirstOrDefault() ?? new NestedStock();

        [JsonIgnore]
        public IEnumerable<NestingItem> Items => _nest.Stock.Where(r => r.key == _key);

        /// <summary>
        /// Removes each given item from the nest's stock, then signals that Items changed so bound
        /// views requery.
        /// </summary>
        public void RemoveStock(IEnumerable<NestingItem> items)
        {
            foreach(var item in items)
            {
                _nest.Stock.Remove(item);
            }

            this.RaisePropertyChanged(nameof(Items));
        }


        /// <summary>
        /// Copies the group's first item through NestingItem.Create and zeroes length and quantity
        /// to give a blank row; it shows in Items only if its key matches this group's key.
        /// </summary>
        public void AddItem()
        {
            var item = NestingItem.Create(first);
            item.length = 0;
            item.quan = 0;
            _nest.Stock.Add(item);
            this.RaisePropertyChanged(nameof(Items));
        }

        public string key
        {
            get => this._key;
            set => this.Set(ref _key, value);
        }

        [JsonIgnore]
        public int quan => Items.Sum(n => n.quan);

        [JsonIgnore]
        public int cutQuan => Items.Sum(n => n.cutQuan);

        [JsonIgnore]
        public int uncutQuan => Items.Sum(n => n.uncutQuan);

        [JsonIgnore]
        public string type => first?.type;

        [JsonIgnore]
        public string size => first?.size;

        [JsonIgnore]
        public string grade => first?.grade;

        [JsonIgnore]
        public string msizeId => first?.msizeId;

        [JsonIgnore]
        public string SizeSummary => first?.SizeSummary;



    }
    /// <summary>
    /// Setting either list stores a new list from ToList, and null becomes an empty list, so
    /// neither property holds null after assignment.
    /// </summary>
    public class NestResult : SubDocument
    {
        private List<NestingItem> _unNestedParts;
        private List<NestedStock> _stockUsed;

        public NestResult()
        {
            this._unNestedParts = new List<NestingItem>();
            this._stockUsed = new List<NestedStock>();
        }

        public List<NestedStock> StockUsed
        {
            get => this._stockUsed;
            set => Set(ref this._stockUsed, value?.ToList() ?? new List<NestedStock>());
        }

        public List<NestingItem> UnNestedParts
        {
            get => this._unNestedParts;
            set => Set(ref this._unNestedParts, value?.ToList() ?? new List<NestingItem>());
        }
    }
}
