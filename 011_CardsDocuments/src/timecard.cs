/*
 * Holds one employee's work span as a document: clock-in and clock-out times, regular, overtime
 * and doubletime hours and costs with optional adjustments, lunch, Travel, Subs and vacation pay.
 * It also derives values from them, such as lunch-net hours, minute counts, WC pay and per-weekday
 * columns. Most setters store through the base Set helper, while TimeIn and TimeOut also derive
 * DateIn and DateOut, and WeekEndingDate seeds PayDate once. The Create factories fill a default
 * row through formatNewRow inside a pause on PauseAdjusting, then call OnCreated and
 * AcceptChanges. With AutoCalculate on, OnAHoursChanged, OnTimeInChanged and OnTimeOutChanged keep
 * hours, TimeOut and the OT/DT start times consistent, using two guard flags so the two edits do
 * not retrigger each other; each path ends in OnAdjust, which raises Adjust only while no pause is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;

using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents.Tools;
using Cards.Documents.Extensions;
using Calteto.Services;

namespace Cards.Documents
{
    /// <summary>
    /// Members marked JsonIgnore are computed or session-only values left out of the serialized
    /// document; everything else goes through the base Set helper or its own setter.
    /// </summary>
    [SyncGroup("Timecards", true)]
    public class timecard : TDocument, ITimecard
    {

        private bool _adjustment;
        private decimal _cost;
        private decimal? _costAdjustment;
        private string _job;
        /// <summary>
        /// _dateIn and _dateOut are integer date forms derived from TimeIn and TimeOut by ToLong
        /// whenever those setters see a change; OnTimeInChanged zeroes DateIn when TimeIn is
        /// default.
        /// </summary>
        private int _dateIn;
        private int? _dateOut;
        private decimal _dtCost;
        private decimal? _dtCostAdjustment;
        private decimal _dtHours;
        private decimal? _dtHoursAdjustment;
        private DateTime? _dtTimeIn;
        private bool _excludeOTCalc;
        private bool _exHours;
        private string _firstName;
        private bool? _forceDt;
        private bool? _forceOt;
        private bool _foreman;
        private bool _ticket;
        private decimal _hours;
        private decimal? _hoursAdjustment;
        private string _code;
        private string _lastName;
        private bool _locked;
        private decimal _otCost;
        private decimal? _otCostAdjustment;
        private decimal _otHours;
        private decimal? _otHoursAdjustment;
        private DateTime? _otTimeIn;
        private decimal _rate;
        private bool _salaried;
        private decimal _subs;
        private DateTime _timeIn;
        private DateTime? _timeOut;
        private decimal _travel;
        private string _vacCode;
        private int _weekEndingDate;
        /// <summary>
        /// _payDate stays 0 until UpdatePayDate fills it from the first WeekEndingDate assigned; 0
        /// is the only value that lets it be derived.
        /// </summary>
        private int _payDate;
        private string _employeeId;
        private BreakType _breakType;
        private HoursType ? _hoursType;
        private int? _vacId;
        private decimal _lunch;
        private string _department;
        /// <summary>
        /// Created on first use by the PauseAdjusting property, never directly, so always reach it
        /// through that property.
        /// </summary>
        private PauseQueue _pauseAdjust;
        /// <summary>
        /// Reentrancy guards: hoursChangingTimeOut is set while an hours edit rewrites TimeOut, and
        /// timeOutChangingHours while a TimeOut edit recomputes hours, so neither change triggers
        /// the other back.
        /// </summary>
        private bool hoursChangingTimeOut;
        private bool timeOutChangingHours;
        private decimal _vacationPay;
        private bool _autoCalculate;
        private decimal _ticketHours;
        private bool _isShowUp;
        private bool _automaticallyImported;
        private bool _autoImport;
        private string _ticketId;
        private string _ticketEntryId;
        private decimal _vacRate;
        private string _wCCode;
        private bool _wCCodeExempt;
        private bool _tnM;

        [JsonIgnore]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Clears all twelve hour and cost values, with adjustments set to 0 rather than null;
        /// Lunch, Travel, Subs and VacationPay are left as they are, so AllCost and WCPay can stay
        /// above zero afterwards.
        /// </summary>
        public void ZeroOut()
        {
            this.Hours = .0M;
            this.OtHours = .0M;
            this.DtHours = .0M;
            this.HoursAdjustment = .0M;
            this.OtHoursAdjustment = .0M;
            this.DtHoursAdjustment = .0M;
            this.Cost = .0M;
            this.OtCost = .0M;
            this.DtCost = .0M;
            this.CostAdjustment = .0M;
            this.OtCostAdjustment = .0M;
            this.DtCostAdjustment = .0M;
        }

        /// <summary>
        /// Backing list for Notes; it is replaced, not edited in place, whenever Notes is assigned.
        /// </summary>
        private List<string> notes = new List<string>();
        public timecard()
        {
            // OnCreated has an empty body, so construction sets nothing beyond the field
            // initializers.
            this.OnCreated();
        }
        public bool Adjustment
        {
            get => _adjustment;
            set => Set(ref _adjustment, value);
        }
        public BreakType BreakType
        {
            get => _breakType;
            set => Set(ref _breakType, value);
        }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public HoursType? HoursType
        {
            get => _hoursType;
            set => Set(ref _hoursType, value);
        }
        public bool Ticket
        {
            get => _ticket;
            set => Set(ref _ticket, value);
        }
        public string Department
        {
            get => _department;
            set => Set(ref _department, value);
        }
        public decimal Cost
        {
            get => _cost;
            set => Set(ref _cost, value);
        }
        public decimal? CostAdjustment
        {
            get => _costAdjustment;
            set => Set(ref _costAdjustment, value);
        }
        public int DateIn
        {
            get => _dateIn;
            set => Set(ref _dateIn, value);
        }
        public string Job
        {
            get => _job;
            // Stored lower-cased, so comparisons against Job must use lower-case values; a null
            // value stays null.
            set => Set(ref _job, value?.ToLower());
        }
        public int? DateOut
        {
            get => _dateOut;
            set => Set(ref _dateOut, value);
        }
        public decimal DtCost
        {
            get => _dtCost;
            set => Set(ref _dtCost, value);
        }
        public decimal? DtCostAdjustment
        {
            get => _dtCostAdjustment;
            set => Set(ref _dtCostAdjustment, value);
        }
        public decimal DtHours
        {
            get => _dtHours;
            set => Set(ref _dtHours, value);
        }
        public decimal? DtHoursAdjustment
        {
            get => _dtHoursAdjustment;
            set => Set(ref _dtHoursAdjustment, value);
        }
        public DateTime? DtTimeIn
        {
            get => _dtTimeIn;
            set => Set(ref _dtTimeIn, value);
        }
        public string EmployeeId
        {
            get => _employeeId;
            set => Set(ref _employeeId, value);
        }
        /// <summary>
        /// Determine whether or not the Overtime and Doubletime batch calcilators should ignore this timecard.
        /// </summary>
        public bool ExcludeOTCalc
        {
            get => _excludeOTCalc;
            set => Set(ref _excludeOTCalc, value);
        }
        /// <summary>
        /// Flags to not generate any cost for this timecard.
        /// </summary>
        public bool ExHours
        {
            get => _exHours;
            set => Set(ref _exHours, value);
        }
        public string FirstName
        {
            get => _firstName;
            set => Set(ref _firstName, value);
        }
        /// <summary>
        /// Forces all of this timecard's hours into Doubletime.
        /// Double engrained in the cost calculation part!
        /// </summary>
        public bool? ForceDt
        {
            get => _forceDt;
            set => Set(ref _forceDt, value);
        }
        /// <summary>
        /// Overrides OtTimeIn and assigns all possible overtime to this timecard.
        /// Works deep within the hours/cost calculation!
        /// </summary>
        public bool? ForceOt
        {
            get => _forceOt;
            set => Set(ref _forceOt, value);
        }
        public bool Foreman
        {
            get => _foreman;
            set => Set(ref _foreman, value);
        }
        public decimal Hours
        {
            get => _hours;
            // Hours also raises WCPay because RegWCPay multiplies the hour total by Rate.
            set { Set(ref _hours, value); RaisePropertyChanged("WCPay"); }
        }
        public decimal TicketHours
        {
            get => _ticketHours;
            set => Set(ref _ticketHours, value);
        }
        public decimal? HoursAdjustment
        {
            get => _hoursAdjustment;
            // The value is rounded to two places through RoundTo before it is stored.
            set => Set(ref _hoursAdjustment, value.RoundTo(2));
        }
        /// <summary>
        /// TotalCost sums the three adjusted costs and ignores ExHours, unlike TotalHours; Travel,
        /// Subs and VacationPay appear only in AllCost.
        /// </summary>
        public decimal TotalCost => AdjustedCost + AdjustedOtCost + AdjustedDtCost;
        /// <summary>
        /// Each adjusted hour value already has its lunch share subtracted, so this total is net of
        /// lunch; WCHours and RegWCPay use it even when ExHours is set.
        /// </summary>
        protected decimal InternalTotalHours => AdjustedHours + AdjustedOtHours + AdjustedDtHours;
        public decimal TotalHours => ExHours ? 0.0M : InternalTotalHours;

        public string Code
        {
            get => _code;
            set => Set(ref _code, value);
        }

        [JsonIgnore]
        public DateTime LastModifiedOn { get; set; }

        public string LastName
        {
            get => _lastName;
            set => Set(ref _lastName, value);
        }
        public decimal Lunch
        {
            get => _lunch;
            // NegativeLunch is derived from Lunch, so its change is raised here; the OT and DT
            // lunch shares get no notification.
            set { Set(ref _lunch, value); RaisePropertyChanged("NegativeLunch"); }
        }

        /// <summary>
        /// Takes into accound hours
        /// </summary>
        [JsonIgnore]
        public decimal RegLunch
        {
            // Lunch is taken from regular hours first, capped by them. Example: Hours 8 with Lunch
            // 0.5 gives 0.5, while Hours 0.25 with Lunch 0.5 gives 0.25 and the remaining 0.25
            // spills into OTLunch.
            get
            {
                var hrs = Hours + HoursAdjustment.GetValueOrDefault(0.0M);
                return Math.Abs(hrs) > Lunch ? Lunch : hrs;
            }
        }
        [JsonIgnore]
        public decimal OTLunch
        {
            get
            {
                // Only the lunch left after RegLunch is charged to overtime, capped at the OT
                // hours. Example: Lunch 0.5, RegLunch 0.25 and OT 2 give 0.25, leaving nothing for
                // DTLunch.
                var l = Lunch - RegLunch;
                if (l > 0.0M)
                {
                    var othrs = OtHours + OtHoursAdjustment.GetValueOrDefault(0.0M);
                    return Math.Abs(othrs) > l ? l : othrs;
                }
                return 0.0M;
            }
        }
        [JsonIgnore]
        public decimal DTLunch
        {
            get
            {
                // Doubletime absorbs whatever lunch regular and overtime could not: with Lunch
                // 0.5, Hours 0.1 and OT 0.1, RegLunch and OTLunch are 0.1 each and DTLunch is 0.3
                // when at least that many DT hours exist.
                var l = Lunch - RegLunch - OTLunch;
                if (l > 0.0M)
                {
                    var dthrs = DtHours + DtHoursAdjustment.GetValueOrDefault(0.0M);
                    return Math.Abs(dthrs) > l ? l : dthrs;
                }
                return 0.0M;
            }
        }
        [JsonIgnore]
        public decimal NegativeLunch => -Lunch;
        [JsonIgnore]
        public decimal NegativeOTLunch => -OTLunch;
        [JsonIgnore]
        public decimal NegativeDTLunch => -DTLunch;

        public bool Locked
        {
            get => _locked;
            set => Set(ref _locked, value);
        }
        public IEnumerable<string> Notes
        {
            get
            {
                // The list is recreated if the field is null, so readers never get null.
                if (notes == null)
                {
                    notes = new List<string>();
                }

                return notes;
            }
            set
            {
                // The incoming sequence is copied, so later changes to the caller's collection
                // don't reach the card; a null value throws from the List constructor. The list is
                // swapped and Notes raised only when the contents differ in order or value.
                var _notes = new List<string>(value);

                if (!_notes.SequenceEqual(notes))
                {
                    notes = _notes;

                    RaisePropertyChanged("Notes");
                }
            }
        }
        public decimal OtCost
        {
            get => _otCost;
            set => Set(ref _otCost, value);
        }
        public decimal? OtCostAdjustment
        {
            get => _otCostAdjustment;
            set => Set(ref _otCostAdjustment, value);
        }
        public decimal OtHours
        {
            get => _otHours;
            set => Set(ref _otHours, value);
        }
        public decimal? OtHoursAdjustment
        {
            get => _otHoursAdjustment;
            set => Set(ref _otHoursAdjustment, value);
        }
        public DateTime? OtTimeIn
        {
            get => _otTimeIn;
            set => Set(ref _otTimeIn, value);
        }
        public decimal Rate
        {
            get => _rate;
            set 
            { 
                Set(ref _rate, value); 
                // WCPay depends on Rate through RegWCPay.
                RaisePropertyChanged("WCPay"); 
            }
        }
        public bool Salaried
        {
            get => _salaried;
            set => Set(ref _salaried, value);
        }

        [JsonIgnore]
        public bool saved { get; set; }

        public decimal Subs
        {
            get => _subs;
            set => Set(ref _subs, value);
        }
        public DateTime TimeIn
        {
            get => _timeIn;
            set
            {
                // Bypasses Set so it can also derive DateIn, which is refreshed only when the time
                // actually changes. Hours, OT/DT boundaries and costs are not recomputed here;
                // that work is in OnTimeInChanged.
                if (_timeIn != value)
                {
                    _timeIn = value;
                    DateIn = _timeIn.ToLong();
                    RaisePropertyChanged("TimeIn");
                }
            }
        }
        public DateTime? TimeOut
        {
            get => _timeOut;
            set
            {
                if (_timeOut != value)
                {
                    // Same pattern as TimeIn: DateOut follows TimeOut via ToLong, including when
                    // TimeOut is cleared to null.
                    _timeOut = value;
                    DateOut = _timeOut.ToLong();

                    RaisePropertyChanged("TimeOut");
                }
            }
        }
        public decimal Travel
        {
            get => _travel;
            set => Set(ref _travel, value);
        }
        public string VacCode
        {
            get => _vacCode;
            set => Set(ref _vacCode, value);
        }
        public int? VacId
        {
            get => _vacId;
            set => Set(ref _vacId, value);
        }
        public int WeekEndingDate
        {
            get => _weekEndingDate;
            set
            {
                // Assigning the week ending also seeds PayDate the first time; see UpdatePayDate.
                Set(ref _weekEndingDate, value);
                UpdatePayDate();
            }
        }


        /// <summary>
        /// Week Ending Date in datetime
        /// </summary>
        [JsonIgnore]
        public DateTime WeekEndingDateFull
        {
            get => WeekEndingDate.ToDate();
        }

        /// <summary>
        /// Pay Date in datetime
        /// </summary>
        [JsonIgnore]
        public DateTime PayDateFull
        {
            get => PayDate.ToDate();
        }

        private void UpdatePayDate()
        {
            // Runs only while _payDate is 0, so later WeekEndingDate changes leave an existing
            // PayDate alone. It writes the field directly, so no PayDate change is raised.
            // Example: a Saturday week ending plus six days gives the following Friday.
            if (_payDate == 0)
            {
                var date = WeekEndingDate.ToDate();
                var we = date.AddDays(6);
                _payDate = we.ToLong();
            }
        }
        public int PayDate
        {
            get => _payDate;
            set => Set(ref _payDate, value);
        }

        public ClockOperation ToClockOperation()
        {
            // An open card with no TimeOut becomes a CLOCKIN at TimeIn, and a closed one a
            // CLOCKOUT at TimeOut; each call gets a fresh Id.
            var op = new ClockOperation()
            {
                Id = Guid.NewGuid().AsString(),
                Job = this.Job,
                EmployeeId = this.EmployeeId,
                TimeStamp = TimeOut ?? TimeIn,
                Action = !TimeOut.HasValue ? ClockAction.CLOCKIN : ClockAction.CLOCKOUT,
                LastModifiedOn = LastModifiedOn
            };
            return op;
        }

        public static timecard Create(ILocator loc, DateTime Date, DateTime WeekEndingDate, IEmployee emp)
        {
            timecard calc = new timecard();

            // WeekEndingDate is set here before the pause and again inside formatNewRow from the
            // same date, so both writes give the same NextSaturday value.
            calc.WeekEndingDate = WeekEndingDate.NextSaturday().ToLong();
            // The pause brackets the bulk field setup so OnAdjust raises no Adjust while the row
            // is half built; AcceptChanges runs last, after every default is in place.
            calc.PauseAdjusting.AddPause();
            formatNewRow(loc, emp, calc, Date, WeekEndingDate);
            calc.PauseAdjusting.RemovePause();
            calc.OnCreated();
            calc.AcceptChanges();
            return calc;
        }
        public static timecard Create(ILocator loc, DateTime timeIn, DateTime we, decimal? hours, IEmployee emp, string code)
        {
            timecard calc = new timecard();
            calc.PauseAdjusting.AddPause();
            calc.WeekEndingDate = we.NextSaturday().ToLong();
            formatNewRow(loc, emp, calc, timeIn, we);
            calc.Code = code;
            calc.Rate = emp.Rate(loc, code, timeIn) ?? 0.0M;
            // formatNewRow put TimeIn at 6:00 of the day; this replaces it with the real time, and
            // DateIn is written explicitly in case the setter saw no change.
            calc.TimeIn = timeIn;
            calc.DateIn = calc.TimeIn.ToLong();

            // With hours, TimeOut is derived: TimeIn 8:00 and 7.5 hours end at 15:30. Without
            // hours the card is left open, with TimeOut null and zero hours.
            if (hours.HasValue)
            {
                calc.Hours = hours.Value.RoundTo(2);
                calc.TimeOut = calc.TimeIn.AddHours(calc.Hours);
            }
            else
            {
                calc.Hours = 0.0M;
                calc.TimeOut = null;
            }
            calc.PauseAdjusting.RemovePause();
            calc.OnCreated();
            calc.AcceptChanges();

            return calc;
        }
        public static timecard Create(ILocator loc, DateTime TimeIn, DateTime WeekEndingDate, decimal hours, IEmployee emp)
        {
            timecard calc = new timecard();
            calc.PauseAdjusting.AddPause();
            calc.WeekEndingDate = WeekEndingDate.NextSaturday().ToLong();
            formatNewRow(loc, emp, calc, TimeIn, WeekEndingDate);
            // Only TimeIn and Hours are overridden here; TimeOut, OtTimeIn and DtTimeIn keep
            // formatNewRow's 6:00 plus 8.5 hours, 14:30 of the given day, and Code and Rate keep
            // the employee's default job code.
            calc.TimeIn = TimeIn;
            calc.Hours = hours.RoundTo(2);
            calc.PauseAdjusting.RemovePause();
            calc.OnCreated();
            calc.AcceptChanges();
            return calc;


        }
        private static timecard Create(ILocator loc, DateTime TimeIn, IEmployee emp)
        {
            timecard calc = new timecard();
            calc.PauseAdjusting.AddPause();
            // Builds an open card: with no week-ending argument the week ending comes from
            // TimeIn's NextSaturday, and IsTimeOutNull keeps TimeOut, OtTimeIn and DtTimeIn null.
            formatNewRow(loc, emp, calc, TimeIn, null, true);
            calc.PauseAdjusting.RemovePause();
            calc.OnCreated();
            calc.AcceptChanges();
            return calc;
        }

        #region Adjust Event
        // EVENT for the adjusting.
        public event Action<timecard> Adjust;
        /// <summary>
        /// Raised through RaiseResumeAdjusting, which PauseAdjusting registers as the queue's
        /// CallWhenEmpty action; Adjust itself comes only from OnAdjust.
        /// </summary>
        public event Action<timecard> ResumeAdjusting;
        #endregion
        #region Adjusted properties

        [JsonIgnore]
        public decimal AdjustedCost 
        {
            // Reading adds the optional adjustment and rounds: Cost 100 plus CostAdjustment 5
            // reads 105. Writing clears the adjustment first and puts the whole value into Cost,
            // so setting 105 stores Cost 105, while setting 100 leaves Cost 100 and raises no
            // AdjustedCost change even though the read value dropped from 105.
            get => (Cost + CostAdjustment.GetValueOrDefault(0.0M)).RoundTo(2);
            set 
            {
                CostAdjustment = 0.0M;
                var v = value.RoundTo(2);
                if(Cost != v)
                {
                    Cost = v.RoundTo(2);
                    RaisePropertyChanged("AdjustedCost");
                }
            }
        }
        public void UpdateRate(ILocator loc)
        {
            employee emp = this.Employee(loc);
            if(emp == null)
            {
                return;
            }
            // If no employee is found, Rate keeps its old value. NIGHT cards use the night rate;
            // any other HoursType, null included, uses the normal rate, and a missing rate becomes
            // 0.
            this.Rate = (this.HoursType == Cards.Documents.HoursType.NIGHT ? emp.NightRate(loc, this) : emp.Rate(loc, this)) ?? 0.0M;
        }

        [JsonIgnore]
        public decimal AdjustedDtCost
        {
            get => (DtCost + DtCostAdjustment.GetValueOrDefault(0.0M)).RoundTo(2);
            set
            {
                DtCostAdjustment = 0.0M;
                var v = value.RoundTo(2);
                if(DtCost != v)
                {
                    DtCost = v;
                    RaisePropertyChanged("AdjustedDtCost");
                }
            }
        }
        [JsonIgnore]
        public decimal AdjustedDtHours
        {
            // The getter subtracts the DT lunch share and is not rounded, while the setter writes
            // the raw DtHours, so a value written here reads back less DTLunch.
            get => DtHours + DtHoursAdjustment.GetValueOrDefault(0.0M) - DTLunch;
            set
            {
                DtHoursAdjustment = 0.0M;
                var v = value.RoundTo(2);
                if(DtHours != v)
                {
                    DtHours = v;
                    RaisePropertyChanged("AdjustedDtHours");
                }
            }
        }

        [JsonIgnore]
        public decimal AdjustedHours
        {
            // Same asymmetry as the other adjusted hours: with Lunch 0.5, setting AdjustedHours to
            // 8 stores Hours 8, which then reads as 7.5.
            get => Hours + HoursAdjustment.GetValueOrDefault(0.0M) - RegLunch;
            set
            {
                HoursAdjustment = 0.0M;
                var v = value.RoundTo(2);
                // Compares with the field and goes through OnAHoursChanged, so with AutoCalculate
                // on a new value also moves TimeOut and raises Adjust.
                if(_hours != v)
                {
                    Hours = v;
                    OnAHoursChanged();
                    RaisePropertyChanged("AdjustedHours");
                }
            }
        }
        [JsonIgnore]
        public decimal AllCost => (AdjustedCost + AdjustedOtCost + AdjustedDtCost + Travel + Subs + VacationPay).RoundTo(2);
        [JsonIgnore]
        public decimal AllHours => ExHours ? 0.0M : this.InternalTotalHours;
        [JsonIgnore]
        public decimal AdjustedOtCost
        {
            get => (OtCost + OtCostAdjustment.GetValueOrDefault(0.0M)).RoundTo(2);
            set
            {
                OtCostAdjustment = 0.0M;
                var v = value.RoundTo(2);
                if (OtCost != v)
                {
                    OtCost = v;
                    RaisePropertyChanged("AdjustedOtCost");
                }
            }
        }
        [JsonIgnore]
        public decimal AdjustedOtHours
        {
            get => OtHours + OtHoursAdjustment.GetValueOrDefault(0.0M) - OTLunch;
            set
            {
                OtHoursAdjustment = 0.0M;
                // Unlike AdjustedHours, an OT change here does not go through the AutoCalculate
                // path, so no Adjust is raised.
                var v = value.RoundTo(2);
                if (OtHours != v)
                {
                    OtHours = v;
                    RaisePropertyChanged("AdjustedOtHours");
                }
            }
        }
        #endregion

        #region Minutes Properties

        /// <summary>
        /// Returns DayOfWeek of this timecard from TimeIn
        /// </summary>
        [JsonIgnore]
        public DayOfWeek DayOfWeek => TimeIn.DayOfWeek;


        /// <summary>
        /// Returns the total number of minutes that a timecard has in the doubletime (DT) column. Denoted by TimeOut - DtTimeIn.
        /// JSON equiv of "DtHours"
        /// </summary>
        [JsonIgnore]
        public int DtMinutes
        {
            get
            {
                // An open card counts up to the current clock time, so the value changes between
                // reads. A DtTimeIn that is unset, default or not before the end gives 0, and the
                // int cast truncates partial minutes.
                var end = TimeOut ?? DateTime.Now;
                if (DtTimeIn != null)
                {
                    if (DtTimeIn.Value != default && DtTimeIn.Value < end)
                    {
                        var dt = DtTimeIn.Value;

                        TimeSpan diff = (end - dt);
                        return (int)diff.TotalMinutes;
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns the total number of minutes that a timecard has in the overtime (OT) column. Denoted by DtTimeIn - OtTimeIn JSON equiv of "OtHours"
        /// </summary>
        [JsonIgnore]
        public int OtMinutes
        {
            get
            {
                // Overtime ends where doubletime starts, otherwise at TimeOut, otherwise now.
                // Example: OtTimeIn 14:00 and DtTimeIn 16:00 give 120.
                var end = DtTimeIn ?? TimeOut ?? DateTime.Now;
                if (OtTimeIn != null)
                {
                    if (OtTimeIn.Value != default && OtTimeIn.Value < end)
                    {
                        var ot = OtTimeIn.Value;

                        TimeSpan diff = (end - ot);
                        return (int)diff.TotalMinutes;
                    }
                }
                return 0;
            }
        }
        [JsonIgnore]
        private PauseQueue PauseAdjusting
        {
            get
            {
                // Created lazily on first use and wired so the queue calls RaiseResumeAdjusting
                // through its CallWhenEmpty action.
                if(_pauseAdjust == null)
                {
                    _pauseAdjust = new PauseQueue();
                    _pauseAdjust.CallWhenEmpty = new Action(this.RaiseResumeAdjusting);
                }
                return _pauseAdjust;
            }
        }
        /// <summary>
        /// OnAdjust and IsAdjustable both check PauseAdjusting.IsActive, so callers doing bulk
        /// edits should pair this with RemoveAdjustingPause.
        /// </summary>
        public void AddAdjustingPause()
        {
            PauseAdjusting.AddPause();
        }
        public void RemoveAdjustingPause()
        {
            PauseAdjusting.RemovePause();
        }
        /// <summary>
        /// Returns the total number of minutes that a timecard has in the regular time (RT) column. Denoted by TimeIn - OtTimeIn OR TimeIn - DtTimeIn OR TimeIn - TimeOut JSON equivalent of "Hours"
        /// </summary>
        [JsonIgnore]
        public int RegMinutes
        {
            get
            {
                // ExHours cards report no regular minutes, though TotalMinutes still counts their
                // span.
                if (ExHours)
                {
                    return 0;
                }
                // Regular time ends at the first boundary that is set: OtTimeIn, then DtTimeIn,
                // then TimeOut, then now. formatNewRow sets OtTimeIn equal to TimeOut, so a
                // default 6:00 to 14:30 card gives 510 regular minutes and 0 OT.
                var end = OtTimeIn ?? DtTimeIn ?? TimeOut ?? DateTime.Now;

                if (TimeIn != default && TimeIn < end)
                {

                    TimeSpan diff = (end - TimeIn);

                    return (int)diff.TotalMinutes;
                }
                return 0;
            }
        }

        [JsonIgnore]
        public string sortableJobNo
        {
            get
            {
                // Returns an empty string when JobNo.parse returns null.
                var jno = JobNo.parse(this.Job);
                if (jno != null)
                {
                    return jno.ToSortableString();
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the total number of minutes that a timecard has TimeOut - TimeIn INCLUDES LUNCH!
        /// </summary>
        [JsonIgnore]
        public int TotalMinutes
        {
            get
            {
                // return ticket hours.
                if (Ticket)
                {
                    return (int)(TicketHours * 60);
                }

                var end = TimeOut ?? DateTime.Now;

                if (TimeIn != default && TimeIn < end)
                {
                    TimeSpan diff = (end - TimeIn);

                    return (int)diff.TotalMinutes;
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns the total number of minutes that a timecard has TimeOut - TimeIn MINUS LUNCH!
        /// </summary>
        [JsonIgnore]
        public int AdjustedTotalMinutes => TotalMinutes - LunchMinutes;

        /// <summary>
        /// Lunch hours as whole minutes, rounded down: 0.5 gives 30, and 0.26 gives 15.
        /// </summary>
        [JsonIgnore]
        public int LunchMinutes => (int)Math.Floor(Lunch * 60);
        #endregion

        #region Backend Calculations
        public decimal VacationRate
        {
            get => _vacRate;
            set => Set(ref _vacRate, value);
        }
        public decimal VacationPay
        {
            get => _vacationPay;
            // VacationPay feeds WCPay and AllCost, so those names are passed to Set as additional
            // properties, along with TotalCost.
            set => Set(ref _vacationPay, value, additionalProperties: new[] { "WCPay", "AllCost", "TotalCost" });
        }
        public bool TnM
        {
            get => _tnM;
            set => Set(ref _tnM, value);
        }
        public string WCCode
        {
            get => _wCCode;
            set => Set(ref _wCCode, value); 
        }
        public bool WCCodeExempt
        {
            get => _wCCodeExempt;
            set => Set(ref _wCCodeExempt, value);
        }
        /// <summary>
        /// WC hours count the lunch-net total even on ExHours cards.
        /// </summary>
        [JsonIgnore]
        public decimal WCHours => InternalTotalHours;
        /// <summary>
        /// Adds VacationPay, Travel and Subs on top of RegWCPay and rounds to cents.
        /// </summary>
        [JsonIgnore]
        public decimal WCPay => (RegWCPay + VacationPay + Travel + Subs).RoundTo(2);
        /// <summary>
        /// Hours times Rate, rounded, plus InternalExHoursCost. Example: 8 hours at 20 is 160; if
        /// ExHours is set and TotalCost is 50 the result is 210, and a card with 0 net hours
        /// contributes just its TotalCost.
        /// </summary>
        [JsonIgnore]
        public decimal RegWCPay => (InternalTotalHours * Rate).RoundTo(2) + InternalExHoursCost;
        /// <summary>
        /// Brings in the stored cost where hours can't carry it: ExHours cards and cards whose net
        /// hours are exactly zero.
        /// </summary>
        [JsonIgnore]
        public decimal InternalExHoursCost => ExHours || InternalTotalHours == 0.0M ? TotalCost : 0.0M;
        #endregion

        #region Timecard Analyzing


        /// <summary>
        /// Each weekday column returns its value only on the day TimeIn falls on, so summing a week
        /// of cards per column gives per-day totals; a card running past midnight still counts on
        /// its start day.
        /// </summary>
        [JsonIgnore]
        public decimal SundayHours => DayOfWeek == DayOfWeek.Sunday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal MondayHours => DayOfWeek == DayOfWeek.Monday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal TuesdayHours => DayOfWeek == DayOfWeek.Tuesday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal WednesdayHours => DayOfWeek == DayOfWeek.Wednesday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal ThursdayHours => DayOfWeek == DayOfWeek.Thursday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal FridayHours => DayOfWeek == DayOfWeek.Friday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal SaturdayHours => DayOfWeek == DayOfWeek.Saturday ? notspecialhours : 0.0M;
        [JsonIgnore]
        public decimal NormalHours => notspecialhours;


        [JsonIgnore]
        public decimal SundayOtHours => DayOfWeek == DayOfWeek.Sunday ? AdjustedOtHours : 0.0M;
        [JsonIgnore]
        public decimal MondayOtHours => DayOfWeek == DayOfWeek.Monday ? AdjustedOtHours : 0.0M;
        [JsonIgnore]
        public decimal TuesdayOtHours => DayOfWeek == DayOfWeek.Tuesday ? AdjustedOtHours : 0.0M;
        [JsonIgnore]
        public decimal WednesdayOtHours => DayOfWeek == DayOfWeek.Wednesday ? AdjustedOtHours : 0.0M;
        [JsonIgnore]
        public decimal ThursdayOtHours => DayOfWeek == DayOfWeek.Thursday ? AdjustedOtHours : 0.0M;
        [JsonIgnore]
        public decimal FridayOtHours => DayOfWeek == DayOfWeek.Friday ? AdjustedOtHours : 0.0M;
        [JsonIgnore]
        public decimal SaturdayOtHours => DayOfWeek == DayOfWeek.Saturday ? AdjustedOtHours : 0.0M;

        [JsonIgnore]
        public decimal SundayDtHours => DayOfWeek == DayOfWeek.Sunday ? AdjustedDtHours : 0.0M;
        [JsonIgnore]
        public decimal MondayDtHours => DayOfWeek == DayOfWeek.Monday ? AdjustedDtHours : 0.0M;
        [JsonIgnore]
        public decimal TuesdayDtHours => DayOfWeek == DayOfWeek.Tuesday ? AdjustedDtHours : 0.0M;
        [JsonIgnore]
        public decimal WednesdayDtHours => DayOfWeek == DayOfWeek.Wednesday ? AdjustedDtHours : 0.0M;
        [JsonIgnore]
        public decimal ThursdayDtHours => DayOfWeek == DayOfWeek.Thursday ? AdjustedDtHours : 0.0M;
        [JsonIgnore]
        public decimal FridayDtHours => DayOfWeek == DayOfWeek.Friday ? AdjustedDtHours : 0.0M;
        [JsonIgnore]
        public decimal SaturdayDtHours => DayOfWeek == DayOfWeek.Saturday ? AdjustedDtHours : 0.0M;

        [JsonIgnore]
        public decimal SundayTravel => DayOfWeek == DayOfWeek.Sunday ? Travel : 0.0M;
        [JsonIgnore]
        public decimal MondayTravel => DayOfWeek == DayOfWeek.Monday ? Travel : 0.0M;
        [JsonIgnore]
        public decimal TuesdayTravel => DayOfWeek == DayOfWeek.Tuesday ? Travel : 0.0M;
        [JsonIgnore]
        public decimal WednesdayTravel => DayOfWeek == DayOfWeek.Wednesday ? Travel : 0.0M;
        [JsonIgnore]
        public decimal ThursdayTravel => DayOfWeek == DayOfWeek.Thursday ? Travel : 0.0M;
        [JsonIgnore]
        public decimal FridayTravel => DayOfWeek == DayOfWeek.Friday ? Travel : 0.0M;
        [JsonIgnore]
        public decimal SaturdayTravel => DayOfWeek == DayOfWeek.Saturday ? Travel : 0.0M;

        [JsonIgnore]
        public decimal SundaySubs => DayOfWeek == DayOfWeek.Sunday ? Subs : 0.0M;
        [JsonIgnore]
        public decimal MondaySubs => DayOfWeek == DayOfWeek.Monday ? Subs : 0.0M;
        [JsonIgnore]
        public decimal TuesdaySubs => DayOfWeek == DayOfWeek.Tuesday ? Subs : 0.0M;
        [JsonIgnore]
        public decimal WednesdaySubs => DayOfWeek == DayOfWeek.Wednesday ? Subs : 0.0M;
        [JsonIgnore]
        public decimal ThursdaySubs => DayOfWeek == DayOfWeek.Thursday ? Subs : 0.0M;
        [JsonIgnore]
        public decimal FridaySubs => DayOfWeek == DayOfWeek.Friday ? Subs : 0.0M;
        [JsonIgnore]
        public decimal SaturdaySubs => DayOfWeek == DayOfWeek.Saturday ? Subs : 0.0M;

        [JsonIgnore]
        public decimal SundayVac => DayOfWeek == DayOfWeek.Sunday ? vachours : 0.0M;
        [JsonIgnore]
        public decimal MondayVac => DayOfWeek == DayOfWeek.Monday ? vachours : 0.0M;
        [JsonIgnore]
        public decimal TuesdayVac => DayOfWeek == DayOfWeek.Tuesday ? vachours : 0.0M;
        [JsonIgnore]
        public decimal WednesdayVac => DayOfWeek == DayOfWeek.Wednesday ? vachours : 0.0M;
        [JsonIgnore]
        public decimal ThursdayVac => DayOfWeek == DayOfWeek.Thursday ? vachours : 0.0M;
        [JsonIgnore]
        public decimal FridayVac => DayOfWeek == DayOfWeek.Friday ? vachours : 0.0M;
        [JsonIgnore]
        public decimal SaturdayVac => DayOfWeek == DayOfWeek.Saturday ? vachours : 0.0M;

        [JsonIgnore]
        public decimal TotalVac => vachours;

        [JsonIgnore]
        public decimal SundayHol => DayOfWeek == DayOfWeek.Sunday ? holhours : 0.0M;
        [JsonIgnore]
        public decimal MondayHol => DayOfWeek == DayOfWeek.Monday ? holhours : 0.0M;
        [JsonIgnore]
        public decimal TuesdayHol => DayOfWeek == DayOfWeek.Tuesday ? holhours : 0.0M;
        [JsonIgnore]
        public decimal WednesdayHol => DayOfWeek == DayOfWeek.Wednesday ? holhours : 0.0M;
        [JsonIgnore]
        public decimal ThursdayHol => DayOfWeek == DayOfWeek.Thursday ? holhours : 0.0M;
        [JsonIgnore]
        public decimal FridayHol => DayOfWeek == DayOfWeek.Friday ? holhours : 0.0M;
        [JsonIgnore]
        public decimal SaturdayHol => DayOfWeek == DayOfWeek.Saturday ? holhours : 0.0M;

        [JsonIgnore]
        public decimal TotalHol => holhours;


        [JsonIgnore]
        public decimal SundayShow => DayOfWeek == DayOfWeek.Sunday ? showup : 0.0M;
        [JsonIgnore]
        public decimal MondayShow => DayOfWeek == DayOfWeek.Monday ? showup : 0.0M;
        [JsonIgnore]
        public decimal TuesdayShow => DayOfWeek == DayOfWeek.Tuesday ? showup : 0.0M;
        [JsonIgnore]
        public decimal WednesdayShow => DayOfWeek == DayOfWeek.Wednesday ? showup : 0.0M;
        [JsonIgnore]
        public decimal ThursdayShow => DayOfWeek == DayOfWeek.Thursday ? showup : 0.0M;
        [JsonIgnore]
        public decimal FridayShow => DayOfWeek == DayOfWeek.Friday ? showup : 0.0M;
        [JsonIgnore]
        public decimal SaturdayShow => DayOfWeek == DayOfWeek.Saturday ? showup : 0.0M;

        [JsonIgnore]
        public decimal TotalShow => showup;
        public bool IsShowUp
        {
            get => _isShowUp;
            set => Set(ref _isShowUp, value);
        }

        /// <summary>
        /// Adjusted regular hours are routed to the normal, vacation and holiday columns by the
        /// timecardAdjustments checks; AdjustedHours is used, so ExHours does not zero these.
        /// </summary>
        private decimal notspecialhours => timecardAdjustments.NotSpecial(this) ? AdjustedHours : 0.0M;
        private decimal vachours => timecardAdjustments.IsVacation(this) ? AdjustedHours : 0.0M;
        private decimal holhours => timecardAdjustments.IsHoliday(this) ? AdjustedHours : 0.0M;
        /// <summary>
        /// showup, VacCost and HolCost carry AdjustedCost rather than hours, so the Show columns
        /// hold money.
        /// </summary>
        [JsonIgnore]
        public decimal showup => timecardAdjustments.IsShowUp(this) ? AdjustedCost : 0.0M;
        [JsonIgnore]
        public decimal VacCost => timecardAdjustments.IsVacation(this) ? AdjustedCost : 0.0M;
        [JsonIgnore]
        public decimal HolCost => timecardAdjustments.IsHoliday(this) ? AdjustedCost : 0.0M;
        /// <summary>
        /// OTPremium is one third of the adjusted OT cost and is not rounded, so 45 gives 15;
        /// DTPremium is half the DT cost rounded to cents, so 50 gives 25.
        /// </summary>
        [JsonIgnore]
        public decimal OTPremium => AdjustedOtCost / 3.00M;
        [JsonIgnore]
        public decimal DTPremium => (AdjustedDtCost / 2.00M).RoundTo(2);

        #endregion

        #region Factory
        public static timecard Create(ILocator loc, IEmployee emp, DateTime time, string job, string code)
        {

            // Starts from an open card, and TimeIn then replaces the 6:00 default; these
            // assignments come after the private Create has already called AcceptChanges.
            timecard calc = Create(loc, time, emp);

            calc.TimeIn = time;
            calc.Job = job;
            calc.Code = code;
            calc.Rate = emp.Rate(loc, code, time) ?? 0.0M;


            return calc;
        }
        public static timecard Create(ILocator loc, IEmployee emp, ClockOperation op)
        {
            var calc = Create(loc, op.TimeStamp, emp);
            // TimeIn drops the seconds via StripSeconds, while the rate lookup uses the unstripped
            // TimeStamp.
            calc.TimeIn = op.TimeStamp.StripSeconds();
            calc.Job = op.Job;
            calc.Code = op.Code;
            calc.Rate = emp.Rate(loc, op.Code, op.TimeStamp) ?? 0.0M;
            return calc;
        }
        public static void formatNewRow(ILocator loc, IEmployee emp, timecard calc, DateTime dt, DateTime? weekEndingDate = null, bool IsTimeOutNull = false)
        {
            // Without an employee nothing is set, not even an Id, and the card keeps its
            // constructor defaults.
            if (emp == null)
            {
                return;
            }

            calc.SetNewId();
            calc.FirstName = emp.FirstName;
            calc.LastName = emp.LastName;


            // Rate and Code come from the employee's default job code; with none, Rate is 0 and
            // Code keeps whatever it had.
            var dc = emp.DefaultJobCode(loc);
            decimal rate = 0.0M;
            if (dc != null)
            {
                rate = dc.Rate(dt, false, false) ?? 0.0M;
                calc.Code = dc.Code;
            }
            calc.Job = "";
            calc.Department = emp.Department;

            // Default shift: 6:00 on the given day, ending 8.5 hours later at 14:30 unless
            // IsTimeOutNull. Hours stay 0, so Cost is 0 whatever the rate.
            double timediff = 8.5;
            calc.Hours = 0.0M;
            calc.OtHours = 0.0M;
            calc.DtHours = 0.0M;
            calc.Rate = rate;
            calc.Cost = calc.Rate * calc.Hours;
            calc.OtCost = 0.0M;
            calc.DtCost = 0.0M;
            calc.TimeIn = new DateTime(dt.Year, dt.Month, dt.Day, 6, 0, 0);
            if (!IsTimeOutNull)
            {
                var td = calc.TimeIn.AddHours(timediff);
                calc.TimeOut = td;
            }

            // An explicit week ending wins over TimeIn; either way NextSaturday is applied.
            if (weekEndingDate == null)
            {
                calc.WeekEndingDate = calc.TimeIn.NextSaturday().ToLong();
            }
            else
            {
                calc.WeekEndingDate = weekEndingDate.Value.NextSaturday().ToLong();
            }

            var sal = emp.Salaried;
            calc.Salaried = sal;

            calc.ExHours = false;
            calc.VacCode = "";
            calc.Adjustment = false;
            calc.Travel = 0M;
            calc.Subs = 0M;
            // The OT and DT boundaries start at TimeOut, which means no overtime or doubletime
            // minutes; for an open card they are null.
            calc.OtTimeIn = calc.TimeOut;
            calc.DtTimeIn = calc.TimeOut;
            calc.ForceOt = false;
            calc.ForceDt = false;
            calc.BreakType = BreakType.NONE;
            calc.Locked = false;
            calc.EmployeeId = emp.Id;
        }
        #endregion
        #region Methods
        public void AddNote(string note)
        {
            // Copies, appends and reassigns, so the Notes setter sees a difference and raises its
            // change.
            var ns = new List<string>(Notes);
            ns.Add(note);
            Notes = ns;
        }
        public bool IsAdjustable()
        {
            // A card qualifies only when it is closed, priced above zero and not paused.
            var self = this;
            if (self.TimeOut != null &&
                self.Rate > 0 && !PauseAdjusting.IsActive)
            {
                return true;
            }
            return false;
        }

        public timecard Split(DateTime date, decimal minutesBetween)
        {
            // Splits only when date falls within [TimeIn, TimeOut), or anywhere from TimeIn on for
            // an open card; otherwise it returns null and nothing changes. The copy is taken
            // before this card's TimeOut is cut back. Example: 6:00–14:30 split at 10:00 with 30
            // minutes between ends this card at 10:00 and starts the copy at 10:30, with its week
            // ending recomputed.
            if (date >= TimeIn && (date < TimeOut || TimeOut == null))
            {
                var copy = timecardEX.Copy(this);
                copy.TimeIn = date.AddMinutes(minutesBetween);
                copy.WeekEndingDate = copy.TimeIn.NextSaturday().ToLong();
                TimeOut = date;
                return copy;
            }
            return null;
        }

        public string ToFullString()
        {
            StringBuilder sb = new StringBuilder();
            // A null TimeOut formats as an empty field.
            sb.AppendFormat("Date: {0}, TimeIn: {1}, TimeOut: {2}, Hours: {3}, Cost: {4}, OtHours: {5}, OtCost: {6}", TimeIn.ToShortDateString(),
                TimeIn.ToShortTimeString(), TimeOut?.ToShortTimeString(), AdjustedHours, AdjustedCost, AdjustedOtHours, AdjustedOtCost);
            return sb.ToString();
        }

        internal void SetHours(decimal hours)
        {
            // Writes straight to the field, skipping Set and OnAHoursChanged, so no TimeOut
            // recalculation or Adjust follows; only Hours is raised, not WCPay.
            _hours = hours;
            RaisePropertyChanged("Hours");
        }
        internal void SetTimeOut(DateTime timeout)
        {
            // Skips the TimeOut setter, so DateOut is not updated here.
            _timeOut = timeout;
            RaisePropertyChanged("TimeOut");
        }
        private void OnAdjust()
        {
            // Adjust is not raised, and not kept for later, while any pause is active.
            if (!PauseAdjusting.IsActive)
            {
                if (Adjust != null)
                {
                    Adjust.Invoke(this);
                }
            }
        }
        private void OnAHoursChanged()
        {
            // With AutoCalculate off, an hours edit changes nothing else. With it on, TimeOut is
            // rewritten from TimeIn plus Hours unless this edit came from a TimeOut change, and
            // the flag stops OnTimeOutChanged from recomputing hours in turn.
            if (AutoCalculate)
            {
                if (!timeOutChangingHours)
                {
                    hoursChangingTimeOut = true;
                    this.SetTimeOut();
                    hoursChangingTimeOut = false;
                }
                this.OnAdjust();

                RaisePropertyChanged("aHours");
            }
        }
        private void OnAOtHoursChanged()
        {
            // Raises Adjust and aOtHours only under AutoCalculate, without touching TimeOut.
            if (AutoCalculate)
            {
                OnAdjust();

                RaisePropertyChanged("aOtHours");
            }

        }
        /// <summary>
        /// Empty hook, run by the constructor and by the Create factories.
        /// </summary>
        private void OnCreated()
        {
        }
        #endregion

        [JsonIgnore]
        public bool AutoCalculate 
        { 
            // A plain field with no change notification and not serialized, so it is false on
            // every new or deserialized card until set; all recalculation in the On...Changed
            // methods depends on it.
            get => _autoCalculate; 
            set => _autoCalculate = value; 
        }

        public bool AutomaticallyImported
        {
            get => _automaticallyImported;
            set => Set(ref _automaticallyImported, value);
        }

        public bool AutoImport
        {
            get => _autoImport;
            set => Set(ref _autoImport, value);
        }

        public string TicketId
        {
            get => _ticketId;
            set => Set(ref _ticketId, value);
        }

        public string TicketEntryId
        {
            get => _ticketEntryId;
            set => Set(ref _ticketEntryId, value);
        }

        internal void OnTimeInChanged(ILocator loc)
        {
            if (AutoCalculate)
            {
                // Moving TimeIn later drags OtTimeIn and DtTimeIn up to it, so no boundary
                // precedes the start; a null boundary compares false and stays null. Hours and
                // cost are then recomputed. A default TimeIn instead zeroes DateIn, and Adjust is
                // raised in both cases unless paused.
                if (TimeIn != default)
                {
                    if(TimeIn > OtTimeIn)
                    {
                        OtTimeIn = TimeIn;
                    }
                    if (TimeIn > DtTimeIn)
                    {
                        DtTimeIn = TimeIn;
                    }
                    this.CalculateAllHours();
                    this.CalculateAllCost(loc);
                }
                else
                {
                    DateIn = 0;
                }
                OnAdjust();
            }
        }

        internal void OnTimeOutChanged(ILocator loc)
        {
            if (AutoCalculate)
            {
                // The mirror rule: boundaries past the new TimeOut are pulled back to it, and a
                // null TimeOut compares false and leaves them. Hours and cost are recomputed
                // unless this TimeOut came from an hours edit, and the flag keeps OnAHoursChanged
                // from rewriting TimeOut if the recompute changes hours.
                if (OtTimeIn > TimeOut)
                {
                    OtTimeIn = TimeOut;
                }
                if (DtTimeIn > TimeOut)
                {
                    DtTimeIn = TimeOut;
                }
                if (!hoursChangingTimeOut)
                {
                    timeOutChangingHours = true;
                    this.CalculateAllHours();
                    this.CalculateAllCost(loc);
                    timeOutChangingHours = false;
                }
                OnAdjust();
            }
        }

        void RaiseResumeAdjusting()
        {
            // Nothing happens when no handler is attached.
            ResumeAdjusting?.Invoke(this);
        }

        private void SetTimeOut()
        {
            try
            {
                // Uses the raw _hours, not AdjustedHours, so adjustments and lunch don't move
                // TimeOut: 6:00 with Hours 8 ends at 14:00. If the addition throws, the exception
                // is reported through ErrorServiceFactory and swallowed, and TimeOut keeps its old
                // value.
                decimal hrs = _hours;
                TimeOut = TimeIn.AddHours(hrs);
            }
            catch (Exception exc)
            {
                ErrorServiceFactory.Current.SendAsync(exc);
            }
        }
    }
}
