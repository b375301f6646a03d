/*
 * Exposes an employee document to the view layer by delegation: every property reads or writes the
 * same-named member of the wrapped doc, and every method passes its arguments straight to the
 * document's method and returns its result. The doc field comes from the MainDocumentVM<employee>
 * base. The first constructor is handed an existing employee, and the locator-only constructor
 * leaves everything to the base. Nothing here validates, caches or converts a value, so this class
 * adds no checks of its own on top of the employee document.
 */
using System;
using System.Collections.Generic;
using Calteto.Repository;
using Microsoft.Extensions.DependencyInjection;


namespace Cards.Documents
{
	/// <summary>
	/// Implements IEmployeeVM purely through the inherited doc field; a member added here should
	/// read and write through doc so the document stays the only place the values live.
	/// </summary>
	public class employeeVM : MainDocumentVM<employee>, IEmployeeVM
	{
		/// <summary>
		/// Wraps an employee the caller already has; both the document and the locator go to the
		/// base constructor.
		/// </summary>
		public employeeVM(employee doc, ILocator loc) : base(doc, loc)
		{

		}
		/// <summary>
		/// ActivatorUtilitiesConstructor marks this locator-only overload as the one
		/// ActivatorUtilities chooses when it creates the view model, so the container never has to
		/// supply an employee.
		/// </summary>
		[ActivatorUtilitiesConstructor]
		public employeeVM(ILocator loc) : base(loc)
		{

		}

		#region IEmployee Members
		public string CellPhone
		{
			get
			{
				return doc.CellPhone;
			}
			set
			{
				doc.CellPhone = value;
			}
		}

		public string Classification
		{
			get
			{
				return doc.Classification;
			}
			set
			{
				doc.Classification = value;
			}
		}

		public decimal? decimaltimeStarts
		{
			get
			{
				return doc.decimaltimeStarts;
			}
			set
			{
				doc.decimaltimeStarts = value;
			}
		}

		public string DefaultJobCodeId
		{
			get
			{
				return doc.DefaultJobCodeId;
			}
			set
			{
				doc.DefaultJobCodeId = value;
			}
		}

		/// <summary>
		/// Collections have no setter here, so callers cannot swap the collection object through
		/// this view model; IsActiveHistory, Jobcodes, Salaries, VacationToAccrue and VacRates
		/// follow the same rule.
		/// </summary>
		public ObservableDocumentCollection<rate> DefaultRates
		{
			get { return doc.DefaultRates; }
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

		public string Email
		{
			get
			{
				return doc.Email;
			}
			set
			{
				doc.Email = value;
			}
		}

		public int? empNo
		{
			get
			{
				return doc.empNo;
			}
			set
			{
				doc.empNo = value;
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

		public bool IsActive
		{
			get
			{
				return doc.IsActive;
			}
			set
			{
				doc.IsActive = value;
			}
		}

		public HistoryCollection<bool> IsActiveHistory
		{
			get { return doc.IsActiveHistory; }
		}

		public ObservableDocumentCollection<jobcode> Jobcodes
		{
			get { return doc.Jobcodes; }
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

		public TimeSpan? LunchLength
		{
			get
			{
				return doc.LunchLength;
			}
			set
			{
				doc.LunchLength = value;
			}
		}

		public TimeSpan? LunchTime
		{
			get
			{
				return doc.LunchTime;
			}
			set
			{
				doc.LunchTime = value;
			}
		}

		/// <summary>
		/// Read-only, like Salaried below; whatever the document holds or computes for it is
		/// returned as is.
		/// </summary>
		public string Name
		{
			get { return doc.Name; }
		}

		public TimeSpan OvertimeAfter
		{
			get
			{
				return doc.OvertimeAfter;
			}
			set
			{
				doc.OvertimeAfter = value;
			}
		}

		public TimeSpan OvertimeBefore
		{
			get
			{
				return doc.OvertimeBefore;
			}
			set
			{
				doc.OvertimeBefore = value;
			}
		}

		public decimal? OvertimeStarts
		{
			get
			{
				return doc.OvertimeStarts;
			}
			set
			{
				doc.OvertimeStarts = value;
			}
		}

		public bool? RoundFirst
		{
			get
			{
				return doc.RoundFirst;
			}
			set
			{
				doc.RoundFirst = value;
			}
		}

		public bool? RoundLast
		{
			get
			{
				return doc.RoundLast;
			}
			set
			{
				doc.RoundLast = value;
			}
		}

		public decimal? RoundMinutes
		{
			get
			{
				return doc.RoundMinutes;
			}
			set
			{
				doc.RoundMinutes = value;
			}
		}

		public bool? RoundTotal
		{
			get
			{
				return doc.RoundTotal;
			}
			set
			{
				doc.RoundTotal = value;
			}
		}

		public bool Salaried
		{
			get { return doc.Salaried; }
		}

		public ObservableDocumentCollection<salary> Salaries
		{
			get { return doc.Salaries; }
		}

		public PayType SaturdayPayType
		{
			get
			{
				return doc.SaturdayPayType;
			}
			set
			{
				doc.SaturdayPayType = value;
			}
		}

		public string ssn
		{
			get
			{
				return doc.ssn;
			}
			set
			{
				doc.ssn = value;
			}
		}

		public PayType SundayPayType
		{
			get
			{
				return doc.SundayPayType;
			}
			set
			{
				doc.SundayPayType = value;
			}
		}

		public bool? TakeOutLunch
		{
			get
			{
				return doc.TakeOutLunch;
			}
			set
			{
				doc.TakeOutLunch = value;
			}
		}

		public string TemplateId
		{
			get
			{
				return doc.TemplateId;
			}
			set
			{
				doc.TemplateId = value;
			}
		}

		public string TimeZoneInfoId
		{
			get
			{
				return doc.TimeZoneInfoId;
			}
			set
			{
				doc.TimeZoneInfoId = value;
			}
		}

		public decimal? VacationAvailable
		{
			get
			{
				return doc.VacationAvailable;
			}
			set
			{
				doc.VacationAvailable = value;
			}
		}

		public DateTime VacationStart
		{
			get
			{
				return doc.VacationStart;
			}
			set
			{
				doc.VacationStart = value;
			}
		}

		public decimal VacationStartHours
		{
			get
			{
				return doc.VacationStartHours;
			}
			set
			{
				doc.VacationStartHours = value;
			}
		}

		public ObservableDocumentCollection<vacation> VacationToAccrue
		{
			get { return doc.VacationToAccrue; }
		}

		public decimal? VacationUsed
		{
			get
			{
				return doc.VacationUsed;
			}
			set
			{
				doc.VacationUsed = value;
			}
		}

		public ObservableDocumentCollection<vacrate> VacRates
		{
			get { return doc.VacRates; }
		}

		/// <summary>
		/// GetSalaries, Salary and SalaryRate all forward to the document. Salary takes (date,
		/// code) while SalaryRate takes (code, date), and each keeps its own order when passed on.
		/// </summary>
		public IEnumerable<salary> GetSalaries(DateTime date)
		{
			return doc.GetSalaries(date);
		}

		/// <summary>
		/// Only forwards the call; this view model raises nothing itself, so any notification comes
		/// from the document's RaiseCodesChanged.
		/// </summary>
		public void RaiseCodesChanged()
		{
			doc.RaiseCodesChanged();
		}

		public void RemoveCode(jobcode code)
		{
			doc.RemoveCode(code);
		}

		public salary Salary(DateTime date, string code)
		{
			return doc.Salary(date, code);
		}

		public decimal? SalaryRate(string code, DateTime date)
		{
			return doc.SalaryRate(code, date);
		}
		#endregion
	}
}
