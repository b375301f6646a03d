/*
 * A bid section document that holds drawing details plus shop and field hours, with lazily built
 * HoursOT views over each hours and hours-type pair. The date and drawnBy setters record the
 * latest values in static properties shared by every instance, except during deserialization.
 */
using System;
using System.Text.Json.Serialization;
using Calteto.Repository;


namespace Cards.Documents
{
    [SyncGroup(SyncGroups.Bids, "bidId")]
    public class oldBidDrawing : TCalcDocument
    {
        private string _bidId;
        private bool _separatePrice;
        private string _breakdown;
        private bool _hold;
        private decimal _hoursPer;
        private string _number;
        private decimal _shopHoursPer;
        private string _drawnBy;
        private DateTime _date;
        private string _bidAltId;
        private HoursType _shopHoursType;
        private HoursType _fieldHoursType;
        private HoursOT _shopHoursOT;
        private OTProcessor shopOTProcessor;
        private HoursOT _fieldHoursOT;
        private OTProcessor fieldOTProcessor;

        public string bidId { get => _bidId; set => Set(ref _bidId, value); }

        [JsonIgnore]
        public string? altParentId => bidAltId;


        public override string DisplayDescription => "Bid Section " + number;
        /// <summary>
        /// Null values are not written to JSON.
        /// </summary>
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string? bidAltId
        {
            get => _bidAltId;
            set => Set(ref _bidAltId, value);
        }

        public DateTime date
        {
            get => _date;
            set
            {
                // LastDate is updated only when Set returns true, so reassigning the same date
                // leaves it alone.
                if (Set(ref _date, value))
                    OndateChanging(_date);
            }
        }
        public string drawnBy
        {
            get => _drawnBy;
            set
            {
                if (Set(ref _drawnBy, value))
                    OndrawnByChanging(_drawnBy);
            }
        }

        public bool hold
        {
            get => _hold;
            set => Set(ref _hold, value);
        }

        public string breakdown
        {
            get => _breakdown;
            set => Set(ref _breakdown, value);
        }

        public bool SeparatePrice
        {
            get => _separatePrice;
            set => Set(ref _separatePrice, value);
        }
        public string number
        {
            get => _number;
            set => Set(ref _number, value);
        }
        public decimal shopHoursPer
        {
            get => _shopHoursPer;
            set => Set(ref _shopHoursPer, value);
        }

        public HoursType shopHoursType { get => _shopHoursType; set => Set(ref _shopHoursType, value); }
        [JsonIgnore]
        public HoursOT ShopHoursOT
        {
            get  {
                // Built on first read from the current shopHoursPer and shopHoursType. The
                // OTProcessor gets the three property names and callbacks that copy the HoursOT's
                // hours or type back into the plain fields, or rebuild the HoursOT from them.
                if (_shopHoursOT == null)
                {
                    _shopHoursOT = new HoursOT(_shopHoursPer, _shopHoursType);
                    shopOTProcessor = new OTProcessor(this, nameof(shopHoursPer), nameof(shopHoursType), nameof(ShopHoursOT));
                    shopOTProcessor.ChangeHours = () => shopHoursPer = _shopHoursOT.Hours;
                    shopOTProcessor.ChangeHoursType = () => shopHoursType = _shopHoursOT.HoursType;
                    // Rebuilding goes through the property setter and Set, unlike the first
                    // creation above, which writes the field directly.
                    shopOTProcessor.ChangeHoursOT = () => ShopHoursOT = new HoursOT(_shopHoursPer, _shopHoursType);
                }
                return _shopHoursOT;
            }
            set => Set(ref _shopHoursOT, value);
        }
        public decimal hoursPer
        {
            get => _hoursPer;
            set => Set(ref _hoursPer, value);
        }
        public HoursType fieldHoursType { get => _fieldHoursType; set => Set(ref _fieldHoursType, value); }
        [JsonIgnore]
        public HoursOT FieldHoursOT
        {
            get  {
                if (_fieldHoursOT == null)
                {
                    // Same pattern as the shop hours, but the field side pairs hoursPer with
                    // fieldHoursType.
                    _fieldHoursOT = new HoursOT(_hoursPer, _fieldHoursType);
                    fieldOTProcessor = new OTProcessor(this, nameof(hoursPer), nameof(fieldHoursType), nameof(FieldHoursOT));
                    fieldOTProcessor.ChangeHours = () => hoursPer = _fieldHoursOT.Hours;
                    fieldOTProcessor.ChangeHoursType = () => fieldHoursType = _fieldHoursOT.HoursType;
                    fieldOTProcessor.ChangeHoursOT = () => FieldHoursOT = new HoursOT(_hoursPer, _fieldHoursType);
                }
                return _fieldHoursOT;
            }
            set => Set(ref _fieldHoursOT, value);
        }

        /// <summary>
        /// These are static and so shared across all drawings: they hold the last date and drawer
        /// set on any instance.
        /// </summary>
        public static DateTime? LastDate { get; internal set; }

        public static string? LastDrawnBy { get; internal set; }

        void OndateChanging(DateTime value)
        {
            // Loading from storage also assigns date; this check keeps loaded values from
            // replacing the last one entered.
            if(!IsDeserializing)
                LastDate = value;
        }
        void OndrawnByChanging(string? value)
        {
            if (!IsDeserializing)
                LastDrawnBy = value;
        }
    }

}
