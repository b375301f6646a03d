/*
 * Loads employees for a list page and saves edits through the shared repository. LoadAsync asks
 * EmployeeService for employees, stores them in the locator's repository and reads template items
 * back from that same repository; SaveAsync hands the whole repository to ManagerSaveLogic. Both
 * run inside the busy service's While and turn exceptions into error snackbars, and OnChange is
 * raised on data changes and on busy changes until Dispose.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using System.Linq;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class EmployeesViewModel : IDisposable
{
	private readonly EmployeeService _employeeService;
	private readonly BusyService _busy;
	private readonly ISnackbar _snackbar;
	private readonly ILocator _locator;

	public event Action? OnChange;

	private List<employee> _employees = new();
	private List<template> _templates = new();

	public EmployeesViewModel(
		EmployeeService employeeService,
		BusyService busy,
		ISnackbar snackbar,
		ILocator locator)
	{
		_employeeService = employeeService;
		_busy = busy;
		_snackbar = snackbar;
		_locator = locator;
		_busy.OnChange += Notify;
	}

	public ILocator Locator => _locator;
	public bool IsBusy => _busy.IsBusy;
	public string Title => "Employees";
	public IReadOnlyList<employee> Employees => _employees;
	public IReadOnlyList<template> EmployeeTemplates => _templates;
	public employee? SelectedEmployee { get; set; }
	public bool ViewInactiveEmployees { get; set; }

	public async Task LoadAsync()
	{
		await _busy.While(async () =>
		{
			try
			{
				// The flag is inverted before the call: with ViewInactiveEmployees false the
				// argument is true. If the service call throws, both lists keep their previous
				// contents.
				_employees = (await _employeeService.ActiveEmployees(!ViewInactiveEmployees)).ToList();
				// This puts the loaded employees in the same repository that SaveAsync passes to
				// ManagerSaveLogic.
				_locator.Repository().StoreItems(_employees);
				_templates = _locator.Repository().Items<template>().ToList();
				// Notify is raised here only on success; the catch branch raises none itself.
				Notify();
			}
			catch (Exception ex)
			{
				_snackbar.Add("Error loading employees: " + ex.Message, Severity.Error);
			}
		});
	}

	public async Task SaveAsync()
	{
		await _busy.While(async () =>
		{
			try
			{
				await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
				_snackbar.Add("Saved.", Severity.Success);
			}
			catch (Exception ex)
			{
				_snackbar.Add("Save failed: " + ex.Message, Severity.Error);
			}
		});
		// Raised after the busy wrapper so the page redraws whether the save succeeded or failed.
		Notify();
	}

	private void Notify() => OnChange?.Invoke();
	public void Dispose() => _busy.OnChange -= Notify;
}
