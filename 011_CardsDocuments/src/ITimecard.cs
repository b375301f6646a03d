/*
 * Describes a timecard document: one employee's time in and time out on a job under a code, and
 * the hours, minutes and cost that result, split into regular, overtime and double-time parts.
 * Many members are read-only derived values, including per-weekday breakdowns of hours, Hol, Show,
 * Subs, Travel and Vac. Settable adjusted values and nullable adjustment fields sit beside the
 * computed ones. Adjusting is exposed through the Adjust and ResumeAdjusting events, the pause
 * methods and IsAdjustable. Split, ZeroOut, UpdateRate and the conversion methods act on the card
 * as a whole.
 */
using System;
using System.Collections.Generic;
using Calteto.Tools;
using NodaTime;
using NodaTime.Text;
using Calteto.Repository;
namespace Cards.Documents
{
    public interface ITimecard : IDocumentBase
    {
        /// <summary>
        /// Adjusted figures are settable, so an implementation can hold them apart from the
        /// unadjusted Cost, Hours, OtHours and DtHours.
        /// </summary>
        decimal AdjustedCost { get; set; }
        decimal AdjustedDtCost { get; set; }
        decimal AdjustedDtHours { get; set; }
        decimal AdjustedHours { get; set; }
        decimal AdjustedOtCost { get; set; }
        decimal AdjustedOtHours { get; set; }
        /// <summary>
        /// Read-only, unlike the other adjusted members, so its value always comes from the
        /// implementation.
        /// </summary>
        int AdjustedTotalMinutes { get;}
        bool Adjustment { get; set; }
        decimal AllCost { get;}
        decimal AllHours { get; }
        bool AutoCalculate { get; set; }
        bool AutomaticallyImported { get; set; }
        bool AutoImport { get; set; }
        BreakType BreakType { get; set; }
        string Code { get; set; }
        decimal Cost { get; set; }
        /// <summary>
        /// A nullable adjustment, so an implementation can tell an unset adjustment from a zero
        /// one; the same holds for the other nullable adjustments.
        /// </summary>
        decimal? CostAdjustment { get; set; }
        /// <summary>
        /// DateIn, DateOut, PayDate and WeekEndingDate are integers. PayDateFull and
        /// WeekEndingDateFull give read-only DateTime forms of the last two.
        /// </summary>
        int DateIn { get; set; }
        /// <summary>
        /// Nullable, as is TimeOut, while DateIn and TimeIn always hold a value.
        /// </summary>
        int? DateOut { get; set; }
        DayOfWeek DayOfWeek {  get; }
        string Department { get; set; }
        decimal? DtCostAdjustment { get; set; }
        decimal DtHours { get; set; }   
        decimal? DtHoursAdjustment { get; set; }
        decimal DTLunch { get; }
        int DtMinutes { get; }
        decimal DTPremium { get;   }
        DateTime? DtTimeIn { get; set; }
        string EmployeeId { get; set; }
        bool ExcludeOTCalc { get; set; }
        bool ExHours { get; set; }
        string FirstName { get; set; }
        /// <summary>
        /// ForceDt and ForceOt can be null, true or false, which gives a third state besides
        /// forcing on or forcing off.
        /// </summary>
        bool? ForceDt { get; set; }
        bool? ForceOt { get; set; }
        bool Foreman { get; set; }
        /// <summary>
        /// Each weekday from Sunday to Saturday has eight read-only members: DtHours, Hol, Hours,
        /// OtHours, Show, Subs, Travel and Vac.
        /// </summary>
        decimal FridayDtHours { get; }
        decimal FridayHol { get; }
        decimal FridayHours { get; }
        decimal FridayOtHours { get; }
        decimal FridayShow { get; }
        decimal FridaySubs { get; }
        decimal FridayTravel { get; }
        decimal FridayVac { get; }
        decimal HolCost { get; }
        decimal Hours { get; set; }
        decimal? HoursAdjustment { get; set; }
        /// <summary>
        /// Nullable, so a card can carry no HoursType at all.
        /// </summary>
        HoursType? HoursType { get; set; }
        decimal InternalExHoursCost { get; }
        bool IsDeleted { get; set; }
        bool IsShowUp { get; set; }
        string Job { get; set; }
        DateTime LastModifiedOn { get; set; }
        string LastName { get; set; }
        bool Locked { get; set; }
        decimal Lunch { get; set; }
        int LunchMinutes { get; }

        decimal MondayDtHours { get; }

        decimal MondayHol { get; }
     
        decimal MondayHours { get; }

        decimal MondayOtHours { get; }

        decimal MondayShow { get; }

        decimal MondaySubs { get; }
 
        decimal MondayTravel { get; }
        decimal MondayVac { get; }
        decimal NegativeDTLunch { get; }
        decimal NegativeLunch { get; }
        decimal NegativeOTLunch { get; }
        decimal NormalHours { get; }
        /// <summary>
        /// Settable as a whole sequence, while AddNote takes one note at a time.
        /// </summary>
        IEnumerable<string> Notes { get; set; }
        decimal OtCost { get; set; }
        decimal? OtCostAdjustment { get; set; }
        decimal OtHours { get; set; }
        decimal? OtHoursAdjustment { get; set; }
        decimal OTLunch { get; }
        int OtMinutes { get; }
        decimal OTPremium { get; }
        DateTime? OtTimeIn { get; set; }
        int PayDate { get; set; }
        DateTime PayDateFull { get; }
        decimal Rate { get; set; }
        decimal RegLunch { get; }
        int RegMinutes { get; }
        decimal RegWCPay { get; }
        bool Salaried { get; set; }
        decimal SaturdayDtHours { get; }
 
        decimal SaturdayHol { get; }

        decimal SaturdayHours { get; }
  
        decimal SaturdayOtHours { get; }

        decimal SaturdayShow { get; }
 
        decimal SaturdaySubs { get; }
    
        decimal SaturdayTravel { get; }
  
        decimal SaturdayVac { get; }
        bool saved { get; set; }
        decimal showup { get; }
        string sortableJobNo { get; }
        decimal Subs { get; set; }

        decimal SundayDtHours { get; }

        decimal SundayHol { get; }

        decimal SundayHours { get; }

        decimal SundayOtHours { get; }
  
        decimal SundayShow { get; }

        decimal SundaySubs { get; }
 
        decimal SundayTravel { get; }
   
        decimal SundayVac { get; }
        decimal ThursdayDtHours { get; }
  
        decimal ThursdayHol { get; }

        decimal ThursdayHours { get; }
  
        decimal ThursdayOtHours { get; }
 
        decimal ThursdayShow { get; }
 
        decimal ThursdaySubs { get; }
  
        decimal ThursdayTravel { get; }
  
        decimal ThursdayVac { get; }
        bool Ticket { get; set; }
        decimal TicketHours { get; set; }
        DateTime TimeIn { get; set; }
        DateTime? TimeOut { get; set; }
        bool TnM { get; set; }
        decimal TotalCost { get; }
        decimal TotalHol { get; }
        decimal TotalHours { get; }
        int TotalMinutes { get; }
        decimal TotalShow { get; }
        decimal TotalVac { get; }
        decimal Travel { get; set; }
     
        decimal TuesdayDtHours { get; }
  
        decimal TuesdayHol { get; }
   
        decimal TuesdayHours { get; }
     
        decimal TuesdayOtHours { get; }
     
        decimal TuesdayShow { get; }
     
        decimal TuesdaySubs { get; }
  
        decimal TuesdayTravel { get; }
  
        decimal TuesdayVac { get; }

        decimal VacationPay { get; set; }
        decimal VacationRate { get; set; }
        string VacCode { get; set; }
        decimal VacCost { get; }
        int? VacId { get; set; }
        string WCCode { get; set; }
        bool WCCodeExempt { get; set; }
        decimal WCHours { get; }
        decimal WCPay { get; }
        decimal WednesdayDtHours { get; }
 
        decimal WednesdayHol { get; }
  
        decimal WednesdayHours { get; }
  
        decimal WednesdayOtHours { get; }
  
        decimal WednesdayShow { get; }
  
        decimal WednesdaySubs { get; }
  
        decimal WednesdayTravel { get; }
 
        decimal WednesdayVac { get; }

        int WeekEndingDate { get; set; }
        DateTime WeekEndingDateFull { get; }
        /// <summary>
        /// ITimecardVM redeclares this member with new, which hides it for callers typed as
        /// ITimecardVM.
        /// </summary>
        decimal DtCost { get; set; }

        /// <summary>
        /// Handlers of both events receive a timecard, not an ITimecard.
        /// </summary>
        public event Action<timecard> Adjust;
        public event Action<timecard> ResumeAdjusting;

        /// <summary>
        /// The counterpart of RemoveAdjustingPause; these two, with IsAdjustable and
        /// ResumeAdjusting, make up the adjusting-pause members.
        /// </summary>
        public void AddAdjustingPause();

        void AddNote(string note);

        bool IsAdjustable();

        void RemoveAdjustingPause();

        /// <summary>
        /// Takes a split DateTime and a decimal minutesBetween, and returns a timecard rather than
        /// an ITimecard.
        /// </summary>
        timecard Split(DateTime date, decimal minutesBetween);

        ClockOperation ToClockOperation();

        string ToFullString();

        /// <summary>
        /// Receives the ILocator to use while updating the rate.
        /// </summary>
        void UpdateRate(ILocator loc);

        void ZeroOut();
    }
}
