/*
 * View model for editing one standard job requirements document for the company. The constructor
 * starts loading under Busy; the loaded document is given the company id, has its item list
 * ensured, and the copy kept is the one the repository stores. Add, remove and move do nothing
 * unless the user is an administrator and a document is loaded, and each change raises
 * notifications for Requirements and every Can flag. Save refuses non-administrators and lists
 * with duplicates before calling the base save. Registration joins the "Jobs" sync group with the
 * company id, and that group is remembered so it can be left later.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using DorriRio.Shell;
using Calteto.Repository;

namespace DorriRio.Jobs
{
	public class StandardJobRequirementsViewModel : CardsSyncViewModelBase
	{
		private readonly StandardJobRequirementsService _service;
		private StandardJobRequirements _document;
		private StandardJobRequirement _selected;
		private GroupSync _jobsSync;

		public StandardJobRequirementsViewModel(
			StandardJobRequirementsService service,
			ILocator loc) : base(loc)
		{
			_service = service;

			Busy(LoadAsync);
			SetDisplayName("Standard Job Requirements");
		}

		public IEnumerable<StandardJobRequirement> Requirements
		{
			// Until loading finishes, each read returns a new empty collection.
			get { return _document?.Items ?? new ObservableDocumentCollection<StandardJobRequirement>(); }
		}

		public StandardJobRequirement SelectedRequirement
		{
			get
			{
				return _selected;
			}
			set
			{
				if (Set(ref _selected, value))
				{
					NotifyCommands();
				}
			}
		}

		public bool CanEdit
		{
			get
			{
				// Evaluated on every read from the current user, and false when there is no user.
				user model = User();
				return model != null && userEX.IsAdministrator(model);
			}
		}

		public bool IsReadOnly
		{
			get { return !CanEdit; }
		}

		public bool CanRemove
		{
			get { return CanEdit && SelectedRequirement != null; }
		}

		public bool CanMoveUp
		{
			get { return CanMove(-1); }
		}

		public bool CanMoveDown
		{
			get { return CanMove(1); }
		}

		public void AddRequirement()
		{
			if (_document == null || !CanEdit)
			{
				return;
			}

			// The blank item returned by AddBlank becomes the selection, so it can be edited
			// straight away.
			SelectedRequirement = StandardJobRequirementList.AddBlank(_document.Items);
			NotifyRequirements();
		}

		public void RemoveRequirement()
		{
			if (_document == null || !CanEdit || SelectedRequirement == null)
			{
				return;
			}

			// When Remove reports failure, the selection and notifications are left unchanged.
			if (!StandardJobRequirementList.Remove(_document.Items, SelectedRequirement))
			{
				return;
			}

			SelectedRequirement = null;
			NotifyRequirements();
		}

		public void MoveUp()
		{
			Move(-1);
		}

		public void MoveDown()
		{
			Move(1);
		}

		public override async Task Save()
		{
			// Checked before anything reaches the base save, and the user is told why nothing was
			// saved.
			if (!CanEdit)
			{
				DialogService.Alert("You are not authorized to change standard job requirements.", "Standard Job Requirements");
				return;
			}

			if (_document != null && StandardJobRequirementList.HasDuplicates(_document.Items))
			{
				DialogService.Alert("This list has duplicate requirements. Remove the duplicate type and description before saving.", "Standard Job Requirements");
				return;
			}

			await base.Save();
		}

		protected override async Task DeleteRegistrations()
		{
			// Null when RegisterForUpdates never ran, in which case there is no group to leave.
			if (_jobsSync != null)
			{
				await LeaveGroup(_jobsSync);
			}
		}

		protected override async Task RegisterForUpdates()
		{
			// Stored in the field so that DeleteRegistrations can leave the same group.
			_jobsSync = new GroupSync()
			{
				GroupName = "Jobs",
				IncludeCompanyId = true
			};
			await JoinGroup(_jobsSync);
		}

		private async Task LoadAsync()
		{
			StandardJobRequirements document = await _service.Load();
			document.UseCompanyId(CompanyId());
			document.EnsureItems();
			_document = Repository.StoreItem(document);

			// Any selection from earlier is dropped because it points into the document that was
			// replaced.
			SelectedRequirement = null;
			NotifyRequirements();
		}

		private void Move(int delta)
		{
			if (_document == null || !CanEdit || SelectedRequirement == null)
			{
				return;
			}

			if (!StandardJobRequirementList.Move(_document.Items, SelectedRequirement, delta))
			{
				return;
			}

			NotifyRequirements();
		}

		private bool CanMove(int delta)
		{
			if (_document == null || !CanEdit || SelectedRequirement == null)
			{
				return false;
			}

			// For example, with 3 items and the last one selected, moving down gives index 2,
			// target 3, and 3 is not less than 3, so the result is false. A selection that is not
			// in the list gives index -1, which also returns false.
			int index = _document.Items.IndexOf(SelectedRequirement);
			int target = index + delta;
			return index >= 0 && target >= 0 && target < _document.Items.Count;
		}

		private void NotifyRequirements()
		{
			RaisePropertyChanged(nameof(Requirements));
			NotifyCommands();
		}

		private void NotifyCommands()
		{
			// CanEdit and IsReadOnly are raised here too because they depend on the current user
			// rather than on stored state.
			RaisePropertyChanged(nameof(CanEdit));
			RaisePropertyChanged(nameof(IsReadOnly));
			RaisePropertyChanged(nameof(CanRemove));
			RaisePropertyChanged(nameof(CanMoveUp));
			RaisePropertyChanged(nameof(CanMoveDown));
		}
	}
}
