/*
 * View model for editing templates: the selection comes from the employee summary into
 * CurrentItem, and CurrentItemChanged turns it into CurrentTemplate. The CurrentTemplate setter
 * raises change notifications for every property that depends on it and clears CurrentJobCode. The
 * Add and Remove methods edit the current template's rate, vacation, salary and job code
 * collections. Removals act on the items selected in the grids.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio
{
	public partial class TemplatesViewModel : CardsViewModelBase
	{
		private templateVM _currentTemplate;

		private jobcode _currentJobCode;

		private bool _viewInactiveEmployees;
		private CodeCopyService codeService;
		private ObservableCollection<templateVM> _templates;
		/// <summary>
		/// True only while the CurrentTemplate setter raises its notifications. The department and
		/// default job code setters ignore writes while it is set, so a bound control refreshing
		/// during the switch cannot write its value into the newly selected template.
		/// </summary>
		private bool EmployeeChanging;
		private ObservableCollection<jobcode> _codes;

		public override bool ReleasesCacheOnClose => true;
		public override bool DropsRepositoryOnClose => false;

		public TemplatesViewModel(CodeCopyService copyCodes, Calteto.Repository.ILocator loc) : base(loc)
		{
			codeService = copyCodes;
			InitEmployeeSummary();
		}
		public ObservableCollection<templateVM> EmployeeTemplates
		{
			get
			{
				return _templates ?? (_templates = new ObservableCollection<templateVM>());
			}
			private set
			{
				Set(ref _templates, value);
			}
		}

		public ObservableCollection<jobcode> CurrentAllCodes
		{
			get
			{
				// LoadCodes replaces _codes with a new collection on every read, so raising
				// CurrentAllCodes makes bindings get the current template's codes again.
				LoadCodes();
				return _codes ?? (_codes = new ObservableCollection<jobcode>());
			}
		}
		private void LoadCodes()
		{
			_codes = new ObservableCollection<jobcode>();
			if (CurrentTemplate != null)
			{
				var codes = CurrentTemplate.AllCodes(Locator);
				_codes.AddRange(codes);
			}
		}

		public override string DisplayName => "EMPLOYEE TEMPLATES";
		private EmployeeSummaryViewModel _empSummary;
		public EmployeeSummaryViewModel empSummary => _empSummary;

		public IEnumerable<CompanyDepartment> CompanyDepartments
		{
			// Either argument can be null, for example when no template is selected.
			get => CompanyDepartment.ForSelection(_empSummary?.CompanyDepartments, CurrentTemplate?.Department);
		}

		public string CurrentTemplateDepartment
		{
			get
			{
				var dept = CurrentTemplate?.Department;
				// A null or empty department is returned unchanged, without a lookup.
				if (string.IsNullOrEmpty(dept))
				{
					return dept;
				}
				// Shows the spelling used in the company department list; when no canonical name
				// is found, the stored value is shown as it is.
				return CompanyDepartment.CanonicalName(_empSummary?.CompanyDepartments, dept) ?? dept;
			}
			set
			{
				if (EmployeeChanging || CurrentTemplate == null)
				{
					return;
				}
				CurrentTemplate.Department = value;
			}
		}

		public bool AllowedToEditEmployee => CurrentTemplate != null && this.IsSelfAuthorized("Employees", CurrentTemplate.Id);


		public bool CanAddEditUser => IsAdministrator();

		public templateVM CurrentTemplate
		{
			get => _currentTemplate;
			set
			{
				// Set before any notification, so setters that bindings call back during the
				// switch are ignored.
				EmployeeChanging = true;
				this._currentTemplate = value;
				RaisePropertyChanged("CurrentTemplate");
				RaisePropertyChanged("CompanyDepartments");
				RaisePropertyChanged("CurrentTemplateDepartment");
				// Cleared so that a job code of the previous template does not stay selected.
				CurrentJobCode = null;
				RaisePropertyChanged("AllowedToEditEmployee");
				RaisePropertyChanged("DefaultJobCodeId");
				RaisePropertyChanged(nameof(EditEnabled));
				RaisePropertyChanged("CurrentAllCodes");
				EmployeeChanging = false;


			}
		}


		public jobcode CurrentJobCode
		{
			get => _currentJobCode;
			set
			{
				_currentJobCode = value;
				RaisePropertyChanged("CurrentJobCode");
			}
		}

		public string DefaultJobCodeId
		{
			get => CurrentTemplate?.DefaultJobCodeId;
			set
			{
				if (EmployeeChanging == true || CurrentTemplate == null)
				{
					return;
				}
				// A cleared selection is stored as an empty string, not null.
				CurrentTemplate.DefaultJobCodeId = value ?? string.Empty;
				RaisePropertyChanged("DefaultJobCodeId");
			}
		}

		public bool EditEnabled => (CurrentTemplate != null) && IsAuthorized("Employees");

		public bool ViewInactiveEmployees
		{
			get => _viewInactiveEmployees;
			set
			{
				// Acts only on a real change, loading or unloading inactive employees in the
				// summary.
				if (value != _viewInactiveEmployees)
				{
					_viewInactiveEmployees = value;
					if (_viewInactiveEmployees)
					{
						empSummary.LoadInActiveEmployees();
					}
					else
					{
						_empSummary?.UnLoadInActiveEmployees();
					}
					RaisePropertyChanged("ViewInactiveEmployees");
				}
			}
		}

		public void AddDefaultRate()
		{
			if (CurrentTemplate != null)
			{
				var rate = new rate();
				CurrentTemplate.DefaultRates.Add(rate);
			}
		}
		public void AddNewVacation()
		{
			if (CurrentTemplate != null)
			{
				var vac = new vacation();
				vac.StartedOn = DateTime.Today;
				vac.HoursToAccrue = 40.0M;
				CurrentTemplate.VacationToAccrue.Add(vac);
			}

		}
		public void AddHourlyVacation()
		{
			if (CurrentTemplate != null)
			{
				var vac = new vacrate();
				vac.Date = DateTime.Today.ToLong();
				vac.Rate = 0.0M;
				CurrentTemplate.VacRates.Add(vac);
			}

		}

		public void AddEditUser()
		{

		}


		public void AddJobcodeRate()
		{
			var code = CurrentJobCode;
			if (code is not null)
			{
				var rate = new rate();
				code.AddRate(rate);
			}
		}

		public void AddNewTemplate()
		{
			var item = new template();
			// The id is set before the template is added to the summary; the resolved templateVM
			// is then selected through the summary rather than by setting CurrentTemplate
			// directly.
			item.SetNewId();
			this._empSummary.Add(item);
			var newItem = Locator.ResolveVM<templateVM>(item);

			_empSummary.CurrentItem = newItem;

		}

		/// <summary>The selected template leaves the list; Save deletes it.</summary>
		public void RemoveTemplate()
		{
			if (CurrentTemplate is { } t)
			{
				Repository.Delete((object)t.Document);
				_empSummary.Templates.Remove(t);
				// Rebuilds the summary's groups from its templates.
				_empSummary.ShowTemplates = true;
				// Clearing the summary selection leaves no template current.
				_empSummary.CurrentItem = null;
			}
		}

		/// <summary>Shows the vacation the selected template has available this year.</summary>
		public void ViewVacation()
		{
			if (CurrentTemplate is { } t)
				Busy(async () => Shell.DialogService.Alert($"Vacation available: {await t.VacationAvailableToUse(Locator):0.##} hours", t.Name));
		}

		public void AddNewJobCode()
		{
			if (CurrentTemplate is not null)
			{
				var code = new jobcode();
				CurrentTemplate.AddCode(code);
			}
		}

		public void AddNewSalary()
		{
			if (CurrentTemplate is not null)
			{
				var rate = new salary();
				CurrentTemplate.Salaries.Add(rate);
			}
		}

		public void CopyCodes()
		{
			var codes = GetSelected<jobcode>();
			// The codes are held by codeService until PasteCodes adds them to whichever template
			// is current.
			codeService.CopyCodes(codes);
		}

		public void PasteCodes()
		{
			// Does nothing when codeService or its paste result is null, or when no template is
			// selected.
			var codes = codeService?.PasteCodes()?.ToList();
			if (CurrentTemplate is not null && codes is not null)
			{
				foreach (var code in codes)
				{
					CurrentTemplate.AddCode(code);
				}
			}
		}




		public void RemoveDefaultRates()
		{
			var collection = GetSelected<rate>();
			if (CurrentTemplate is not null)
			{
				// The selection is copied first, so the loop does not enumerate a sequence that
				// the removals may change.
				foreach (var item in collection.ToList())
				{

					CurrentTemplate.DefaultRates.Remove(item);
				}
			}
		}


		public void RemoveVacation()
		{
			// The grid name chooses which grid's selection is read.
			var collection = GetSelected<vacation>("vacationGrid");
			if (CurrentTemplate is not null)
			{
				foreach (var item in collection.ToList())
				{

					CurrentTemplate.VacationToAccrue.Remove(item);
				}
			}
		}

		public void RemoveHourlyVacation()
		{
			var collection = GetSelected<vacrate>("hourlyVacationGrid");
			if (CurrentTemplate is not null)
			{
				foreach (var item in collection.ToList())
				{

					CurrentTemplate.VacRates.Remove(item);
				}
			}
		}


		public void RemoveSalaries()
		{
			var collection = GetSelected<salary>();
			if (CurrentTemplate is not null)
			{
				foreach (var item in collection.ToList())
				{

					CurrentTemplate.Salaries.Remove(item);
				}
			}
		}
		public void RemoveSelectedCodes()
		{
			var collection = GetSelected<jobcode>();
			RemoveCodes(collection);

		}

		protected override void CurrentItemChanged()
		{
			// Any other current item, null included, clears the template.
			if (CurrentItem is templateVM cm)
			{
				CurrentTemplate = cm;
			}
			else
			{
				CurrentTemplate = null;
			}
		}

		public void AddJobcodeRate(object code)
		{
			// Unlike the parameterless overload, this one needs no current template; an argument
			// that is not a jobcode is ignored.
			if (code is jobcode cc)
			{
				var rate = new rate();
				cc.AddRate(rate);
			}
		}


		public void RemoveCodeRate(object code, IEnumerable<object> rates)
		{
			if (CurrentTemplate is not null)
			{
				if (code is jobcode cc)
				{
					// OfType skips items that are not rates, and nulls as well.
					foreach (var item in rates.OfType<rate>())
					{
						cc.Rates.SafeRemove(item);
					}
				}
			}
		}

		private void RemoveCodes(IEnumerable<jobcode> items)
		{
			// A null selection is tolerated; the list copy below protects the loop from removals.
			if (items == null)
			{
				return;
			}
			if (CurrentTemplate is not null)
			{
				items = items.ToList();
				foreach (var item in items)
				{
					CurrentTemplate.RemoveCode(item);
				}
			}
		}
		private void UpdateItems<K>(ObservableCollection<K> master, IEnumerable<employee> updates, Func<employee, object> group, Func<object, string> key)
		{
		}
		private void OnEmpSummaryPropertyChanged(object s, PropertyChangedEventArgs p)
		{
			if (p.PropertyName == "CurrentItem")
			{
				// Mirrors the summary's selection into CurrentItem, which sets CurrentTemplate
				// through CurrentItemChanged.
				CurrentItem = _empSummary.CurrentItem;
				return;
			}
			if (p.PropertyName == "CompanyDepartments")
			{
				// Re-raised so that bindings read CompanyDepartments again with the summary's new
				// list.
				RaisePropertyChanged("CompanyDepartments");
			}
		}
	}
}
