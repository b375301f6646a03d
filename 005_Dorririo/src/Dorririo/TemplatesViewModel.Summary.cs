using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio
{
	public partial class TemplatesViewModel
	{
		/// <summary>
		/// The screen's own employee summary, listing templates as well as employees and without a
		/// week to pick; its selection and departments are mirrored through
		/// OnEmpSummaryPropertyChanged, and only the templates are loaded.
		/// </summary>
		private void InitEmployeeSummary()
		{
			_empSummary = Locator.Current.Resolve<EmployeeSummaryViewModel>(Guid.NewGuid().ToString());
			// The summary works in this screen's repository, so new and edited templates are the
			// ones Save writes.
			_empSummary.Repository = Repository;
			_empSummary.ShowTemplates = true;
			_empSummary.ShowDate = false;
			_empSummary.PropertyChanged += OnEmpSummaryPropertyChanged;
			Busy(_empSummary.LoadOnlyTemplates);
		}
	}
}
