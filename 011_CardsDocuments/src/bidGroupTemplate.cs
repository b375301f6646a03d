/*
 * A bid group document in the "Bids" sync group, keyed by bidId, holding quantity, per-unit shop
 * and field hours with their hour types, a mark, a name and a stored total price. Changing quan or
 * a per-unit hours value raises change notifications for TotalShopHours and TotalFieldHours, both
 * computed as quan times the per-unit hours. FieldHoursOT and ShopHoursOT are combined
 * hours-and-type values built on first read and not serialized; each comes with an OTProcessor
 * whose callbacks copy between the combined value and the separate hours and type properties.
 */
using Cards.Documents;
using NodaTime;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents
{
    [SyncGroup("Bids", "bidId", true)]
    public class bidGroupTemplate : TCalcDocument
    {
        private bool _fob;
        private bool _hold;
        private decimal _fieldHoursPer;
        private bool _separatePrice;
        private string _mark;
        private string _name;
        private int _quan;
        private decimal _shopHoursPer;
        private decimal _totalPrice;
        private string _bidId;
        private HoursType _shopHoursType;
        private HoursType _fieldHoursType;
        private HoursOT _fieldHoursOT;
        private OTProcessor fieldOTProcessor;
        private HoursOT _shopHoursOT;
        private OTProcessor shopOTProcessor;
        private double _sortOrder;
        private string _parentId;

        public string bidId
        {
            get { return _bidId; }
            set { this.Set(ref _bidId, value); }
        }

        protected override void InternalOnDeserialized()
        {
            base.InternalOnDeserialized();
            // When no parentId was loaded but the additional data holds "drawingId", that value is
            // adopted as parentId.
            if(this.parentId == null && ContainsAdditionalData("drawingId"))
            {
                this.parentId = AdditionalStringData("drawingId");
            }
        }

        [JsonIgnore]
        public override string DisplayDescription => "Bid Group " + mark;

        /// <summary>
        /// Plain auto-properties with no change notification, unlike the Set-backed members.
        /// </summary>
        public IEnumerable<bidPart> parts { get; set; } 

        public IEnumerable<bidGroup> groups { get; set; } 

        public bool hold
        {
            get { return _hold; }
            set { this.Set(ref _hold, value); }
        }

        public decimal FieldHoursPer
        {
            get { return _fieldHoursPer; }
            // Routed through HoursChange so the computed totals announce a change too.
            set { Set(ref _fieldHoursPer, value, HoursChange); }
        }

        public HoursType FieldHoursType
        {
            get { return _fieldHoursType; }
            set { Set(ref _fieldHoursType, value); }
        }

        [JsonIgnore]
        public HoursOT FieldHoursOT
        {
            get
            {
                // Built only on the first read; the processor is created here as well, so it does
                // not exist until FieldHoursOT has been read once.
                if (_fieldHoursOT == null)
                {
                    _fieldHoursOT = new HoursOT(_fieldHoursPer, _fieldHoursType);
                    this.fieldOTProcessor = new OTProcessor(this, nameof(FieldHoursPer), nameof(FieldHoursType), nameof(FieldHoursOT));
                    // The callbacks read _fieldHoursOT when they run, so after the setter replaces
                    // it they copy from the new value.
                    fieldOTProcessor.ChangeHours = () => FieldHoursPer = this._fieldHoursOT.Hours; 
                    fieldOTProcessor.ChangeHoursType = () => FieldHoursType = this._fieldHoursOT.HoursType; 
                    fieldOTProcessor.ChangeHoursOT = () => FieldHoursOT = new HoursOT(_fieldHoursPer, _fieldHoursType); 
                }
                return _fieldHoursOT;
            }
            set { Set(ref _fieldHoursOT, value); }
        }

        [JsonIgnore]
        public HoursOT ShopHoursOT
        {
            get
            {
                if (_shopHoursOT == null)
                {
                    // Same lazy construction as FieldHoursOT, wired to the shop properties.
                    _shopHoursOT = new HoursOT(_shopHoursPer, _shopHoursType);
                    this.shopOTProcessor = new OTProcessor(this, nameof(ShopHoursPer), nameof(ShopHoursType), nameof(ShopHoursOT));
                    shopOTProcessor.ChangeHours = () => ShopHoursPer = this._shopHoursOT.Hours;
                    shopOTProcessor.ChangeHoursType = () => ShopHoursType = this._shopHoursOT.HoursType;
                    shopOTProcessor.ChangeHoursOT = () => ShopHoursOT = new HoursOT(_shopHoursPer, _shopHoursType);
                }
                return _shopHoursOT;
            }
            set { Set(ref _shopHoursOT, value); }
        }

        /// <summary>
        /// Writes the type before the hours into the backing fields with explicit property names;
        /// requires _fieldHoursOT to be non-null.
        /// </summary>
        void UpdateFieldHoursPerHoursType(string arg1, object arg2)
        {
            Set(ref _fieldHoursType, _fieldHoursOT.HoursType, nameof(FieldHoursType));
            Set(ref _fieldHoursPer, _fieldHoursOT.Hours, nameof(FieldHoursPer)); 
        }

        public bool SeparatePrice
        {
            get { return _separatePrice; }
            set { Set(ref _separatePrice, value); }
        }

        public string mark
        {
            get { return _mark; }
            set { Set(ref _mark, value); }
        }

        public string name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public int quan
        {
            get { return _quan; }
            // Quantity feeds both totals, so its change callback raises both.
            set { this.Set(ref _quan, value, HoursChange); }
        }

        public decimal ShopHoursPer
        {
            get { return _shopHoursPer; }
            // Raises the same two notifications as HoursChange.
            set { this.Set(ref _shopHoursPer, value, ShopHoursChange); }
        }

        public HoursType ShopHoursType
        {
            get { return _shopHoursType; }
            // Hour types do not feed either total, so their setters raise no total notifications.
            set { Set(ref _shopHoursType, value); }
        }



        void HoursChange(string arg1, object arg2)
        {
            this.RaisePropertyChanged(nameof(TotalShopHours));
            this.RaisePropertyChanged(nameof(TotalFieldHours)); 
        }

        void ShopHoursChange(string arg1, object arg2)
        {
            this.RaisePropertyChanged(nameof(TotalShopHours));
            this.RaisePropertyChanged(nameof(TotalFieldHours));
        }

        [JsonIgnore]
        public decimal TotalShopHours
        {
            get
            {
                // Example: quan 4 and ShopHoursPer 2.5 give 10; not serialized, always recomputed.
                return quan * ShopHoursPer; 
            }
        }

        [JsonIgnore]
        public decimal TotalFieldHours
        {
            get
            {
                return quan * FieldHoursPer;
            }
        }

        public decimal TotalPrice
        {
            // Stored as given; nothing here computes it.
            get { return _totalPrice; }
            set { Set(ref _totalPrice, value); }
        }
    }
}
