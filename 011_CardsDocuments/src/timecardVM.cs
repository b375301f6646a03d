/*
 * Presents a timecard document to the view layer. Nearly every property is a pass-through to the
 * same-named member of doc: settable ones write straight into it, and computed figures are exposed
 * read-only. Edits to TimeIn or TimeOut are routed to the document's change handlers through
 * PropertyChangedAction, and other property names fall back to the base. The static Create and
 * formatNewRow members forward to the timecard type's statics and need no instance. AllCodes and
 * DTS look up the card's employee through the inherited Locator on every read.
 */
using Cards.Documents.Extensions;
using Calteto.Repository;
using Microsoft.Extensions.DependencyInjection;


namespace Cards.Documents
{
	/// <summary>
	/// The doc field used throughout comes from MainDocumentVM&lt;timecard&gt;; beyond the two
	/// events, this class keeps no state of its own.
	/// </summary>
	public class timecardVM : MainDocumentVM<timecard>, ITimecardVM
	{
		public timecardVM(timecard doc, ILocator loc) : base(doc, loc)
		{
			
			
		}
		/// <summary>
		/// ActivatorUtilitiesConstructor makes ActivatorUtilities pick this locator-only overload
		/// when it creates the view model; the other overload wraps a timecard the caller already
		/// has.
		/// </summary>
		[ActivatorUtilitiesConstructor]
		public timecardVM(ILocator loc) : base(loc)
		{

		}
		/// <summary>
		/// Returns the document method to run for a changed property, matched against the names
		/// nameof produces. TimeIn maps to doc.OnTimeInChanged and TimeOut to doc.OnTimeOutChanged.
		/// Any other name is handed to the base, so the base mapping still applies for those names.
		/// </summary>
		protected override Action<ILocator> PropertyChangedAction(string property)
		{
			switch (property)
			{
				case nameof(doc.TimeIn):
					return doc.OnTimeInChanged;
				case nameof(doc.TimeOut):
					return doc.OnTimeOutChanged;
				default:
					return base.PropertyChangedAction(property);
			}
						
		}

		#region ITimeCard Members

		/// <summary>
		/// The Adjusted* cost and hour values are settable, and each maps to its own document
		/// member, apart from Cost, Hours and the OT and DT figures.
		/// </summary>
		public decimal AdjustedCost
		{
			get
			{
				return doc.AdjustedCost;
			}
			set
			{
				doc.AdjustedCost = value;
			}
		}

		public decimal AdjustedDtCost
		{
			get
			{
				return doc.AdjustedDtCost;
			}
			set
			{
				doc.AdjustedDtCost = value;
			}
		}

		public decimal AdjustedDtHours
		{
			get
			{
				return doc.AdjustedDtHours;
			}
			set
			{
				doc.AdjustedDtHours = value;
			}
		}

		public decimal AdjustedHours
		{
			get
			{
				return doc.AdjustedHours;
			}
			set
			{
				doc.AdjustedHours = value;
			}
		}

		public decimal AdjustedOtCost
		{
			get
			{
				return doc.AdjustedOtCost;
			}
			set
			{
				doc.AdjustedOtCost = value;
			}
		}

		public decimal AdjustedOtHours
		{
			get
			{
				return doc.AdjustedOtHours;
			}
			set
			{
				doc.AdjustedOtHours = value;
			}
		}

		/// <summary>
		/// Like every *Minutes property here, AdjustedTotalMinutes is an int with no setter, in
		/// contrast to the decimal hour values.
		/// </summary>
		public int AdjustedTotalMinutes
		{
			get { return doc.AdjustedTotalMinutes; }
		}

		public bool Adjustment
		{
			get
			{
				return doc.Adjustment;
			}
			set
			{
				doc.Adjustment = value;
			}
		}

		public decimal AllCost
		{
			get { return doc.AllCost; }
		}

		public decimal AllHours
		{
			get { return doc.AllHours; }
		}

		public bool AutoCalculate
		{
			get
			{
				return doc.AutoCalculate;
			}
			set
			{
				doc.AutoCalculate = value;
			}
		}

		public bool AutomaticallyImported
		{
			get
			{
				return doc.AutomaticallyImported;
			}
			set
			{
				doc.AutomaticallyImported = value;
			}
		}

		public bool AutoImport
		{
			get
			{
				return doc.AutoImport;
			}
			set
			{
				doc.AutoImport = value;
			}
		}

		public BreakType BreakType
		{
			get
			{
				return doc.BreakType;
			}
			set
			{
				doc.BreakType = value;
			}
		}

		/// <summary>
		/// Both events carry a timecard document. Subscribing adds the handler to this view model's
		/// own event, not to doc.
		/// </summary>
		public event Action<timecard>? Adjust;
		public event Action<timecard>? ResumeAdjusting;

		public string Code
		{
			get
			{
				return doc.Code;
			}
			set
			{
				doc.Code = value;
			}
		}

		public decimal Cost
		{
			get
			{
				return doc.Cost;
			}
			set
			{
				doc.Cost = value;
			}
		}

		/// <summary>
		/// Cost, OtCost and DtCost each have a nullable *Adjustment partner; null stays distinct
		/// from zero and reaches the document unchanged.
		/// </summary>
		public decimal? CostAdjustment
		{
			get
			{
				return doc.CostAdjustment;
			}
			set
			{
				doc.CostAdjustment = value;
			}
		}

		/// <summary>
		/// DateIn is an int and DateOut a nullable int, so a card can carry no out date; this view
		/// model sets them apart from TimeIn and TimeOut.
		/// </summary>
		public int DateIn
		{
			get
			{
				return doc.DateIn;
			}
			set
			{
				doc.DateIn = value;
			}
		}

		public int? DateOut
		{
			get
			{
				return doc.DateOut;
			}
			set
			{
				doc.DateOut = value;
			}
		}

		/// <summary>
		/// Read-only; the weekday comes only from the document.
		/// </summary>
		public DayOfWeek DayOfWeek
		{
			get { return doc.DayOfWeek; }
		}

		public string Department
		{
			get
			{
				return doc.Department;
			}
			set
			{
				doc.Department = value;
			}
		}

		public decimal DtCost
		{
			get
			{
				return doc.DtCost;
			}
			set
			{
				doc.DtCost = value;
			}
		}

		public decimal? DtCostAdjustment
		{
			get
			{
				return doc.DtCostAdjustment;
			}
			set
			{
				doc.DtCostAdjustment = value;
			}
		}

		public decimal DtHours
		{
			get
			{
				return doc.DtHours;
			}
			set
			{
				doc.DtHours = value;
			}
		}

		public decimal? DtHoursAdjustment
		{
			get
			{
				return doc.DtHoursAdjustment;
			}
			set
			{
				doc.DtHoursAdjustment = value;
			}
		}

		public decimal DTLunch
		{
			get { return doc.DTLunch; }
		}

		public int DtMinutes
		{
			get { return doc.DtMinutes; }
		}

		public decimal DTPremium
		{
			get { return doc.DTPremium; }
		}

		public DateTime? DtTimeIn
		{
			get
			{
				return doc.DtTimeIn;
			}
			set
			{
				doc.DtTimeIn = value;
			}
		}

		public string EmployeeId
		{
			get
			{
				return doc.EmployeeId;
			}
			set
			{
				doc.EmployeeId = value;
			}
		}

		public bool ExcludeOTCalc
		{
			get
			{
				return doc.ExcludeOTCalc;
			}
			set
			{
				doc.ExcludeOTCalc = value;
			}
		}

		public bool ExHours
		{
			get
			{
				return doc.ExHours;
			}
			set
			{
				doc.ExHours = value;
			}
		}

		public string FirstName
		{
			get
			{
				return doc.FirstName;
			}
			set
			{
				doc.FirstName = value;
			}
		}

		/// <summary>
		/// ForceDt and ForceOt are nullable flags, so each has three states (true, false, null),
		/// and each state reaches the document as given.
		/// </summary>
		public bool? ForceDt
		{
			get
			{
				return doc.ForceDt;
			}
			set
			{
				doc.ForceDt = value;
			}
		}

		public bool? ForceOt
		{
			get
			{
				return doc.ForceOt;
			}
			set
			{
				doc.ForceOt = value;
			}
		}

		public bool Foreman
		{
			get
			{
				return doc.Foreman;
			}
			set
			{
				doc.Foreman = value;
			}
		}

		/// <summary>
		/// Each weekday from Monday through Sunday has the same eight read-only figures: DtHours,
		/// Hol, Hours, OtHours, Show, Subs, Travel and Vac, all read straight from the document.
		/// </summary>
		public decimal FridayDtHours
		{
			get { return doc.FridayDtHours; }
		}

		public decimal FridayHol
		{
			get { return doc.FridayHol; }
		}

		public decimal FridayHours
		{
			get { return doc.FridayHours; }
		}

		public decimal FridayOtHours
		{
			get { return doc.FridayOtHours; }
		}

		public decimal FridayShow
		{
			get { return doc.FridayShow; }
		}

		public decimal FridaySubs
		{
			get { return doc.FridaySubs; }
		}

		public decimal FridayTravel
		{
			get { return doc.FridayTravel; }
		}

		public decimal FridayVac
		{
			get { return doc.FridayVac; }
		}

		public decimal HolCost
		{
			get { return doc.HolCost; }
		}

		public decimal Hours
		{
			get
			{
				return doc.Hours;
			}
			set
			{
				doc.Hours = value;
			}
		}

		/// <summary>
		/// Hours, OtHours and DtHours pair with nullable adjustments the same way the costs do.
		/// </summary>
		public decimal? HoursAdjustment
		{
			get
			{
				return doc.HoursAdjustment;
			}
			set
			{
				doc.HoursAdjustment = value;
			}
		}

		/// <summary>
		/// Nullable, so a card can report no hours type at all.
		/// </summary>
		public HoursType? HoursType
		{
			get
			{
				return doc.HoursType;
			}
			set
			{
				doc.HoursType = value;
			}
		}

		public decimal InternalExHoursCost
		{
			get { return doc.InternalExHoursCost; }
		}

		
		public bool IsDeleted
		{
			get
			{
				return doc.IsDeleted;
			}
			set
			{
				doc.IsDeleted = value;
			}
		}

		public bool IsShowUp
		{
			get
			{
				return doc.IsShowUp;
			}
			set
			{
				doc.IsShowUp = value;
			}
		}

		public string Job
		{
			get
			{
				return doc.Job;
			}
			set
			{
				doc.Job = value;
			}
		}

		public DateTime LastModifiedOn
		{
			get
			{
				return doc.LastModifiedOn;
			}
			set
			{
				doc.LastModifiedOn = value;
			}
		}

		public string LastName
		{
			get
			{
				return doc.LastName;
			}
			set
			{
				doc.LastName = value;
			}
		}

		public bool Locked
		{
			get
			{
				return doc.Locked;
			}
			set
			{
				doc.Locked = value;
			}
		}

		/// <summary>
		/// Lunch is the only settable lunch value; RegLunch, OTLunch, DTLunch and the three
		/// Negative* lunch properties are read-only figures from the document.
		/// </summary>
		public decimal Lunch
		{
			get
			{
				return doc.Lunch;
			}
			set
			{
				doc.Lunch = value;
			}
		}

		public int LunchMinutes
		{
			get { return doc.LunchMinutes; }
		}

		public decimal MondayDtHours
		{
			get { return doc.MondayDtHours; }
		}

		public decimal MondayHol
		{
			get { return doc.MondayHol; }
		}

		public decimal MondayHours
		{
			get { return doc.MondayHours; }
		}

		public decimal MondayOtHours
		{
			get { return doc.MondayOtHours; }
		}

		public decimal MondayShow
		{
			get { return doc.MondayShow; }
		}

		public decimal MondaySubs
		{
			get { return doc.MondaySubs; }
		}

		public decimal MondayTravel
		{
			get { return doc.MondayTravel; }
		}

		public decimal MondayVac
		{
			get { return doc.MondayVac; }
		}

		public decimal NegativeDTLunch
		{
			get { return doc.NegativeDTLunch; }
		}

		public decimal NegativeLunch
		{
			get { return doc.NegativeLunch; }
		}

		public decimal NegativeOTLunch
		{
			get { return doc.NegativeOTLunch; }
		}

		public decimal NormalHours
		{
			get { return doc.NormalHours; }
		}

		/// <summary>
		/// The setter replaces the whole sequence, while AddNote below adds one entry through the
		/// document.
		/// </summary>
		public IEnumerable<string> Notes
		{
			get
			{
				return doc.Notes;
			}
			set
			{
				doc.Notes = value;
			}
		}

		public decimal OtCost
		{
			get
			{
				return doc.OtCost;
			}
			set
			{
				doc.OtCost = value;
			}
		}

		public decimal? OtCostAdjustment
		{
			get
			{
				return doc.OtCostAdjustment;
			}
			set
			{
				doc.OtCostAdjustment = value;
			}
		}

		public decimal OtHours
		{
			get
			{
				return doc.OtHours;
			}
			set
			{
				doc.OtHours = value;
			}
		}

		public decimal? OtHoursAdjustment
		{
			get
			{
				return doc.OtHoursAdjustment;
			}
			set
			{
				doc.OtHoursAdjustment = value;
			}
		}

		public decimal OTLunch
		{
			get { return doc.OTLunch; }
		}

		public int OtMinutes
		{
			get { return doc.OtMinutes; }
		}

		public decimal OTPremium
		{
			get { return doc.OTPremium; }
		}

		public DateTime? OtTimeIn
		{
			get
			{
				return doc.OtTimeIn;
			}
			set
			{
				doc.OtTimeIn = value;
			}
		}

		/// <summary>
		/// An int value paired with a separate read-only DateTime property, PayDateFull.
		/// </summary>
		public int PayDate
		{
			get
			{
				return doc.PayDate;
			}
			set
			{
				doc.PayDate = value;
			}
		}

		public DateTime PayDateFull
		{
			get { return doc.PayDateFull; }
		}

		public decimal Rate
		{
			get
			{
				return doc.Rate;
			}
			set
			{
				doc.Rate = value;
			}
		}

		public decimal RegLunch
		{
			get { return doc.RegLunch; }
		}

		public int RegMinutes
		{
			get { return doc.RegMinutes; }
		}

		public decimal RegWCPay
		{
			get { return doc.RegWCPay; }
		}

		/// <summary>
		/// Settable on the card, whereas employeeVM exposes Salaried read-only, so the card's flag
		/// can be changed through this view model.
		/// </summary>
		public bool Salaried
		{
			get
			{
				return doc.Salaried;
			}
			set
			{
				doc.Salaried = value;
			}
		}

		public decimal SaturdayDtHours
		{
			get { return doc.SaturdayDtHours; }
		}

		public decimal SaturdayHol
		{
			get { return doc.SaturdayHol; }
		}

		public decimal SaturdayHours
		{
			get { return doc.SaturdayHours; }
		}

		public decimal SaturdayOtHours
		{
			get { return doc.SaturdayOtHours; }
		}

		public decimal SaturdayShow
		{
			get { return doc.SaturdayShow; }
		}

		public decimal SaturdaySubs
		{
			get { return doc.SaturdaySubs; }
		}

		public decimal SaturdayTravel
		{
			get { return doc.SaturdayTravel; }
		}

		public decimal SaturdayVac
		{
			get { return doc.SaturdayVac; }
		}

		public bool saved
		{
			get
			{
				return doc.saved;
			}
			set
			{
				doc.saved = value;
			}
		}

		public decimal showup
		{
			get { return doc.showup; }
		}

		public string sortableJobNo
		{
			get { return doc.sortableJobNo; }
		}

		public decimal Subs
		{
			get
			{
				return doc.Subs;
			}
			set
			{
				doc.Subs = value;
			}
		}

		public decimal SundayDtHours
		{
			get { return doc.SundayDtHours; }
		}

		public decimal SundayHol
		{
			get { return doc.SundayHol; }
		}

		public decimal SundayHours
		{
			get { return doc.SundayHours; }
		}

		public decimal SundayOtHours
		{
			get { return doc.SundayOtHours; }
		}

		public decimal SundayShow
		{
			get { return doc.SundayShow; }
		}

		public decimal SundaySubs
		{
			get { return doc.SundaySubs; }
		}

		public decimal SundayTravel
		{
			get { return doc.SundayTravel; }
		}

		public decimal SundayVac
		{
			get { return doc.SundayVac; }
		}

		public decimal ThursdayDtHours
		{
			get { return doc.ThursdayDtHours;}
		}

		public decimal ThursdayHol
		{
			get { return doc.ThursdayHol; }
		}

		public decimal ThursdayHours
		{
			get { return doc.ThursdayHours; }
		}

		public decimal ThursdayOtHours
		{
			get { return doc.ThursdayOtHours; }
		}

		public decimal ThursdayShow
		{
			get { return doc.ThursdayShow; }
		}

		public decimal ThursdaySubs
		{
			get { return doc.ThursdaySubs; }
		}

		public decimal ThursdayTravel
		{
			get { return doc.ThursdayTravel; }
		}

		public decimal ThursdayVac
		{
			get { return doc.ThursdayVac; }
		}

		public bool Ticket
		{
			get
			{
				return doc.Ticket;
			}
			set
			{
				doc.Ticket = value;
			}
		}

		public decimal TicketHours
		{
			get
			{
				return doc.TicketHours;
			}
			set
			{
				doc.TicketHours = value;
			}
		}

		/// <summary>
		/// Setting TimeIn or TimeOut here only writes the document value; the follow-up handler is
		/// the one PropertyChangedAction maps for these two names.
		/// </summary>
		public DateTime TimeIn
		{
			get
			{
				return doc.TimeIn;
			}
			set
			{
				doc.TimeIn = value;
			}
		}

		public DateTime? TimeOut
		{
			get
			{
				return doc.TimeOut;
			}
			set
			{
				doc.TimeOut = value;
			}
		}

		public bool TnM
		{
			get
			{
				return doc.TnM;
			}
			set
			{
				doc.TnM = value;
			}
		}

		/// <summary>
		/// TotalCost, TotalHol, TotalHours, TotalMinutes, TotalShow and TotalVac have no setter and
		/// are read from the document on every access.
		/// </summary>
		public decimal TotalCost
		{
			get { return doc.TotalCost; }
		}

		public decimal TotalHol
		{
			get { return doc.TotalHol; }
		}

		public decimal TotalHours
		{
			get { return doc.TotalHours; }
		}

		public int TotalMinutes
		{
			get { return doc.TotalMinutes; }
		}

		public decimal TotalShow
		{
			get { return doc.TotalShow; }
		}

		public decimal TotalVac
		{
			get { return doc.TotalVac; }
		}

		public decimal Travel
		{
			get
			{
				return doc.Travel;
			}
			set
			{
				doc.Travel = value;
			}
		}

		public decimal TuesdayDtHours
		{
			get { return doc.TuesdayDtHours; }
		}

		public decimal TuesdayHol
		{
			get { return doc.TuesdayHol; }
		}

		public decimal TuesdayHours
		{
			get { return doc.TuesdayHours; }
		}

		public decimal TuesdayOtHours
		{
			get { return doc.TuesdayOtHours; }
		}

		public decimal TuesdayShow
		{
			get { return doc.TuesdayShow; }
		}

		public decimal TuesdaySubs
		{
			get { return doc.TuesdaySubs; }
		}

		public decimal TuesdayTravel
		{
			get { return doc.TuesdayTravel; }
		}

		public decimal TuesdayVac
		{
			get { return doc.TuesdayVac; }
		}

		public decimal VacationPay
		{
			get
			{
				return doc.VacationPay;
			}
			set
			{
				doc.VacationPay = value;
			}
		}

		public decimal VacationRate
		{
			get
			{
				return doc.VacationRate;
			}
			set
			{
				doc.VacationRate = value;
			}
		}

		public string VacCode
		{
			get
			{
				return doc.VacCode;
			}
			set
			{
				doc.VacCode = value;
			}
		}

		public decimal VacCost
		{
			get { return doc.VacCost; }
		}

		public int? VacId
		{
			get
			{
				return doc.VacId;
			}
			set
			{
				doc.VacId = value;
			}
		}

		public string WCCode
		{
			get
			{
				return doc.WCCode;
			}
			set
			{
				doc.WCCode = value;
			}
		}

		public bool WCCodeExempt
		{
			get
			{
				return doc.WCCodeExempt;
			}
			set
			{
				doc.WCCodeExempt = value;
			}
		}

		public decimal WCHours
		{
			get { return doc.WCHours; }
		}

		public decimal WCPay
		{
			get { return doc.WCPay; }
		}

		public decimal WednesdayDtHours
		{
			get { return doc.WednesdayDtHours; }
		}

		public decimal WednesdayHol
		{
			get { return doc.WednesdayHol; }
		}

		public decimal WednesdayHours
		{
			get { return doc.WednesdayHours; }
		}

		public decimal WednesdayOtHours
		{
			get { return doc.WednesdayOtHours; }
		}

		public decimal WednesdayShow
		{
			get { return doc.WednesdayShow; }
		}

		public decimal WednesdaySubs
		{
			get { return doc.WednesdaySubs; }
		}

		public decimal WednesdayTravel
		{
			get { return doc.WednesdayTravel; }
		}

		public decimal WednesdayVac
		{
			get { return doc.WednesdayVac; }
		}

		/// <summary>
		/// An int week-ending value with a read-only DateTime counterpart, WeekEndingDateFull.
		/// </summary>
		public int WeekEndingDate
		{
			get
			{
				return doc.WeekEndingDate;
			}
			set
			{
				doc.WeekEndingDate = value;
			}
		}

		public DateTime WeekEndingDateFull
		{
			get { return doc.WeekEndingDateFull; }
		}

		#endregion

		/// <summary>
		/// AddAdjustingPause and RemoveAdjustingPause both forward to the document; nothing here
		/// counts or checks how the calls are paired.
		/// </summary>
		public void AddAdjustingPause()
		{
			doc.AddAdjustingPause();
		}

		/// <summary>
		/// Static factory that needs no view model instance. It forwards to timecard.Create and
		/// returns the timecard document, not a timecardVM, so callers wrap it themselves if they
		/// need one.
		/// </summary>
		public static timecard Create(ILocator loc, IEmployee emp, ClockOperation op)
		{
			return timecard.Create(loc, emp, op);
		}

		/// <summary>
		/// Overload that builds a card from an explicit time, job and code instead of a
		/// ClockOperation; ToClockOperation below produces a ClockOperation from an existing card.
		/// </summary>
		public static timecard Create(ILocator loc, IEmployee emp, DateTime time, string job, string code)
		{
            return timecard.Create(loc, emp, time, job, code);
        }

		/// <summary>
		/// Formats the timecard passed as calc, not this view model's document. The optional
		/// weekEndingDate (default null) and IsTimeOutNull (default false) reach
		/// timecard.formatNewRow unchanged.
		/// </summary>
		public static void formatNewRow(ILocator loc, IEmployee emp, timecard calc, DateTime dt, DateTime? weekEndingDate = null, bool IsTimeOutNull = false)
		{
			timecard.formatNewRow(loc, emp, calc, dt, weekEndingDate, IsTimeOutNull);
		}

		public void AddNote(string note)
		{
			doc.AddNote(note);
		}

		public bool IsAdjustable()
		{
			return doc.IsAdjustable();
		}

		public void RemoveAdjustingPause()
		{
			doc.RemoveAdjustingPause();
		}

		/// <summary>
		/// Returns the timecard the document's Split produces, which is a document and not a view
		/// model.
		/// </summary>
		public timecard Split(DateTime date, decimal minutesBetween)
		{
			return doc.Split(date, minutesBetween);
		}

		public ClockOperation ToClockOperation()
		{
			return doc.ToClockOperation();
		}

		public string ToFullString()
		{
			return doc.ToFullString();
		}

		/// <summary>
		/// Takes its own locator argument instead of using the inherited Locator, so a caller may
		/// pass a different one.
		/// </summary>
		public void UpdateRate(ILocator loc)
		{
			doc.UpdateRate(loc);
		}

		public void ZeroOut()
		{
			doc.ZeroOut();
		}

		#region ITimeCard Members


		/// <summary>
		/// Resolves the card's employee with doc.Employee(Locator) and returns that employee's
		/// AllCodes. Nothing is cached, so each read repeats both lookups.
		/// </summary>
		public IEnumerable<jobcode> AllCodes
		{
			get
			{
				return doc.Employee(Locator).AllCodes(Locator);
			}
		}

		/// <summary>
		/// Returns null when doc.Employee gives null or when emp.Code gives null; otherwise returns
		/// that code's Dts. Both lookups run again on every read.
		/// </summary>
		public string DTS
		{
			get
			{
				employee emp = doc.Employee(Locator);
				if (emp != null)
				{
					// Looks up the card's own Code through the employee; the result is declared
					// nullable, and a null result makes DTS null.
					jobcode? c = emp.Code(doc.Code, Locator);
					return c == null ? null : c.Dts;
				}
				return null;
			}
		}

		#endregion
	}
}
