/*
 * Defines the employee document, which holds personal details, pay, overtime, lunch, rounding and
 * vacation settings, plus the rate subdocument used for its default rates. InitCollections creates
 * the child collections, and each one is bound to the document under its property's name. Scalar
 * properties are stored through Set and collections through SetCollection. Salary lookups pick the
 * latest salary entry per job code that is effective on a given day, and SalaryRate divides that
 * entry's amount by forty. Two employees are equal when their Id values match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Calteto;
using Calteto.Documents;
using Calteto.Tools;

namespace Cards.Documents
{
   [SyncGroup("Timecards", true)]
   [SyncGroup("TimeTickets", true)]
   [SyncGroup("Employees", true)]
   public class employee : TDocument, IEmployee
   {
       /// <summary>
       /// The collection fields stay null until InitCollections runs, and they are replaced only
       /// through the SetCollection-based setters.
       /// </summary>
       private ObservableDocumentCollection<rate> _defaultRates;
       private HistoryCollection<bool> _isActiveHistory;
       private ObservableDocumentCollection<jobcode> _jobcodes;
       private ObservableDocumentCollection<salary> _salaries;
       private ObservableDocumentCollection<vacation> _vacationToAccrue;
       private ObservableDocumentCollection<vacrate> _vacrates;
      DateTime _vacationStart;
      string _email;
      string _cell;
      int? _empNo;
      string _firstName;
      bool _isActive;
      string _lastName;
      string _ssn;
      string _templateId;
      decimal _vacationStartHours;
      string _class;
      string _defaultJobCodeId;
      decimal? _overtimeStarts;
      decimal? _decimaltimeStarts;
      string department;
      /// <summary>
      /// These settings are nullable, so an unset value can be told apart from false, zero or an
      /// empty span.
      /// </summary>
      TimeSpan? _lunchtime, _lunchlength;
      bool? _roundFirst, _roundLast;
      decimal? _roundMinutes;
      bool? _roundTotal;
      bool? _takeOutLunch;

      string _timeZoneInfoId;
      TimeSpan overtimeAfter;
      PayType sundayPayType;
      TimeSpan overtimeBefore;
      PayType saturdayPayType;

      /// <summary>
      /// Builds all six collection fields; each nameof argument ties a collection to the property
      /// that exposes it, so renaming a property keeps the binding in step.
      /// </summary>
      protected override void InitCollections()
      {
         _defaultRates = new ObservableDocumentCollection<rate>(this, nameof(DefaultRates));
         _jobcodes = new ObservableDocumentCollection<jobcode>(this, nameof(Jobcodes));
         _salaries = new ObservableDocumentCollection<salary>(this, nameof(Salaries));
         _vacrates = new ObservableDocumentCollection<vacrate>(this, nameof(VacRates));
         _vacationToAccrue = new ObservableDocumentCollection<vacation>(this, nameof(VacationToAccrue));
         // The IsActive history is created through HistoryEX.NewHistory under the IsActive name
         // rather than through a collection constructor.
         _isActiveHistory = HistoryEX.NewHistory<bool>(this, nameof(IsActive));
      }

      public string Department
      {
         get => department;
         set => Set(ref department, value);
      }
      public string Classification
      {
         get => _class;
         set => Set(ref _class, value);
      }
      public string DefaultJobCodeId
      {
         get => _defaultJobCodeId;
         set => Set(ref _defaultJobCodeId, value);
      }
      public string TimeZoneInfoId
      {
         get => _timeZoneInfoId;
         set => Set(ref _timeZoneInfoId, value);
      }
      /// <summary>
      /// Collection setters go through SetCollection instead of Set, unlike the scalar properties.
      /// </summary>
      public ObservableDocumentCollection<rate> DefaultRates
      {
         get => _defaultRates;
         set => SetCollection(ref _defaultRates, value);
      }
      public string Email
      {
         get => _email;
         set => Set(ref _email, value);
      }
      public string CellPhone
      {
         get => _cell;
         set => Set(ref _cell, value);
      }
      public int? empNo
      {
         get => _empNo;
         set => Set(ref _empNo, value);
      }
      public string FirstName
      {
         get => _firstName;
         set => Set(ref _firstName, value);
      }
      public bool IsActive
      {
         get => _isActive;
         set => Set(ref _isActive, value);
      }
      public HistoryCollection<bool> IsActiveHistory
      {
         get => _isActiveHistory;
         set => SetCollection(ref _isActiveHistory, value);
      }
      public bool? RoundFirst
      {
         get => _roundFirst;
         set => Set(ref _roundFirst, value);
      }
      public bool? RoundLast
      {
         get => _roundLast;
         set => Set(ref _roundLast, value);
      }
      public decimal? RoundMinutes
      {
         get => _roundMinutes;
         set => Set(ref _roundMinutes, value);
      }
      public bool? RoundTotal
      {
         get => _roundTotal;
         set => Set(ref _roundTotal, value);
      }
      public decimal? OvertimeStarts
      {
         get => _overtimeStarts;
         set => Set(ref _overtimeStarts, value);
      }
      public decimal? decimaltimeStarts
      {
         get => _decimaltimeStarts;
         set => Set(ref _decimaltimeStarts, value);
      }
      public ObservableDocumentCollection<jobcode> Jobcodes
      {
         get => _jobcodes;
         set => SetCollection(ref _jobcodes, value);
      }
      public string LastName
      {
         get => _lastName;
         set => Set(ref _lastName, value);
      }
      public TimeSpan? LunchLength
      {
         get => _lunchlength;
         set => Set(ref _lunchlength, value);
      }
      public bool? TakeOutLunch
      {
         get => _takeOutLunch;
         set => Set(ref _takeOutLunch, value);
      }
      public TimeSpan? LunchTime
      {
         get => _lunchtime;
         set => Set(ref _lunchtime, value);
      }
      public ObservableDocumentCollection<salary> Salaries
      {
         get => _salaries;
         set => SetCollection(ref _salaries, value);
      }
      public ObservableDocumentCollection<vacrate> VacRates
      {
         get => _vacrates;
         set => SetCollection(ref _vacrates, value);
      }
      public string ssn
      {
         get => _ssn;
         set => Set(ref _ssn, value);
      }
      public string TemplateId
      {
         get => _templateId;
         set => Set(ref _templateId, value);
      }
      public DateTime VacationStart
      {
         get => _vacationStart;
         // Also raises a change for VacationAvailable so listeners re-read it; the stored
         // VacationAvailable value is not recalculated here.
         set { Set(ref _vacationStart, value); RaisePropertyChanged(nameof(VacationAvailable)); }
      }
      public decimal VacationStartHours
      {
         get => _vacationStartHours;
         // Same as VacationStart: the VacationAvailable notification is raised, but its value is
         // left unchanged.
         set { Set(ref _vacationStartHours, value); RaisePropertyChanged(nameof(VacationAvailable)); }
      }
      public TimeSpan OvertimeAfter
      {
         get => overtimeAfter;
         set => Set(ref overtimeAfter, value);
      }
      public PayType SundayPayType
      {
         get => sundayPayType;
         set => Set(ref sundayPayType, value);
      }
      public ObservableDocumentCollection<vacation> VacationToAccrue
      {
         get => _vacationToAccrue;
         set => SetCollection(ref _vacationToAccrue, value);
      }

      public TimeSpan OvertimeBefore
      {
         get => overtimeBefore;
         set => Set(ref overtimeBefore, value);
      }
      public PayType SaturdayPayType
      {
         get => saturdayPayType;
         set => Set(ref saturdayPayType, value);
      }
      [JsonIgnore]
      public string Name => FirstName + " " + LastName;
      [JsonIgnore]
      public bool Salaried => Salaries?.Any() == true;
      /// <summary>
      /// Equality uses only Id, so an employee and a template with the same Id compare equal;
      /// GetHashCode matches this.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (obj is employee e && e.Id == Id)
            return true;
         return false;
      }
      public override int GetHashCode() => Id.GetHashCode();
      /// <summary>
      /// Takes each distinct job code found in Salaries and resolves it through Salary for the
      /// given day, then drops codes with no effective entry or an amount of zero or less. For
      /// example, entries A day 1 500, A day 5 600 and B day 9 300, queried on day 6, yield only
      /// the A entry of 600, because B's entry is not yet effective.
      /// </summary>
      public IEnumerable<salary> GetSalaries(DateTime date)
      {
         DateTime dt = date;
         return Salaries.Select(t => t.JobCode).Distinct().Select((jc, i) => Salary(dt, jc)).Where(es => es != null && es.Amount > 0.0m);
      }
      /// <summary>
      /// The vacation figures are JsonIgnore, so they are not serialized and must be set from
      /// outside after loading.
      /// </summary>
      decimal? _vacUsed;
      [JsonIgnore]
      public decimal? VacationUsed
      {
         get => _vacUsed;
         set => Set(ref _vacUsed, value);
      }
      decimal? _vacationAvailable;
      [JsonIgnore]
      public decimal? VacationAvailable
      {
         get => _vacationAvailable;
         set => Set(ref _vacationAvailable, value);
      }

      /// <summary>
      /// Returns without notifying when Jobcodes is null; otherwise it raises the Jobcodes change
      /// even if the code was not in the list.
      /// </summary>
      public void RemoveCode(jobcode code)
      {
         if (Jobcodes == null)
            return;
         if (Jobcodes.Contains(code))
            Jobcodes.Remove(code);
         RaiseCodesChanged();
      }
      /// <summary>
      /// Returns the entry with the latest ChangedOn that is at or before the date and has an
      /// exactly matching job code, or null if none matches. Because LINQ ordering is stable,
      /// entries sharing a ChangedOn resolve to the first one in collection order.
      /// </summary>
      public salary Salary(DateTime date, string code)
      {
         if (code == null)
            return null;
         DateTime dt = date;
         string jc = code;

         salary ret = Salaries.Where(t => t.ChangedOn <= dt && t.JobCode == jc).OrderByDescending(t => t.ChangedOn).FirstOrDefault();
         if (ret != null)
            return ret;
         return null;
      }

      /// <summary>
      /// The argument order is code then date, the reverse of Salary. The amount is divided by 40
      /// and rounded to two places: an amount of 1234 gives 30.85, and a missing entry gives null.
      /// </summary>
      public decimal? SalaryRate(string code, DateTime date)
      {
         var s = Salary(date, code);
         if (s != null)
            return (s.Amount / 40.0m).RoundTo(2);
         return null;
      }

      /// <summary>
      /// Lets callers that change Jobcodes contents signal the change to listeners, as RemoveCode
      /// does.
      /// </summary>
      public void RaiseCodesChanged() => RaisePropertyChanged(nameof(Jobcodes));
   }
   /// <summary>
   /// A subdocument holding one set of pay rates, stamped with ChangedOn; employee keeps these in
   /// DefaultRates.
   /// </summary>
   public class rate : SubDocument
   {
      DateTime changedOn;
      decimal _dTRate, _foremanRate, _oTRate, _rate, _vacationRate, _nightRate;

      public DateTime ChangedOn { get => changedOn; set => Set(ref changedOn, value); }
      public decimal DT_Rate { get => _dTRate; set => Set(ref _dTRate, value); }
      public decimal NightRate { get => _nightRate; set => Set(ref _nightRate, value); }
      public decimal ForemanRate { get => _foremanRate; set => Set(ref _foremanRate, value); }
      public decimal OT_Rate { get => _oTRate; set => Set(ref _oTRate, value); }
      public decimal Rate { get => _rate; set => Set(ref _rate, value); }
      public decimal VacationRate { get => _vacationRate; set => Set(ref _vacationRate, value); }

   }
}
