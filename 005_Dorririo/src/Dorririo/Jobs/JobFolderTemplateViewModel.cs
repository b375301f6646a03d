/*
 * View model over the current company's job folder template. It loads the company once from the
 * constructor and stores it through the repository, then runs folder edits by handing the tree
 * logic to JobFolderTree, which works on the company's template collection. Successful structural
 * edits update Status and the selection and then call NotifyTree. NotifyTree re-raises Folders and
 * every Can* flag, because those flags are computed and have no notification of their own.
 * Changing the selection re-raises only the Can* flags. Rejected drops, renames and picks show up
 * as Status text.
 */
using Cards.Documents;
using Calteto.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DorriRio.Jobs
{
	/// <summary>
	/// Drives the company job folder template tree: explicit add/subfolder/
	/// rename/move/remove commands, drag-and-drop restructuring, and seeding
	/// from an existing template folder on disk.
	/// </summary>
	public class JobFolderTemplateViewModel : CardsViewModelBase
	{
		private Company _company;
		private JobFolderNode _selectedFolder;
		private string _status;

		public JobFolderTemplateViewModel(ILocator loc)
			: base(loc)
		{
			// Loading starts here through Busy. Until it completes, CurrentCompany is null, every
			// command returns early, and Folders yields an empty collection.
			Busy(LoadAsync);
			SetDisplayName("Job Folders");
		}

		public Company CurrentCompany
		{
			get => _company;
			private set
			{
				// The tree and command flags are re-raised only when Set reports that the company
				// actually changed.
				if (Set(ref _company, value))
					NotifyTree();
			}
		}

		/// <summary>Top-level folders of the template, or empty until the company loads.</summary>
		public System.Collections.Generic.IEnumerable<JobFolderNode> Folders => CurrentCompany?.JobFolderTemplate
			?? new ObservableDocumentCollection<JobFolderNode>();

		/// <summary>Last folder action result: a status note or a validation message.</summary>
		public string Status
		{
			get => _status;
			private set => Set(ref _status, value);
		}

		public JobFolderNode SelectedFolder
		{
			get => _selectedFolder;
			set
			{
				if (Set(ref _selectedFolder, value))
					NotifyCommands();
			}
		}

		public bool CanAddFolder => CurrentCompany != null;
		public bool CanAddSubfolder => CurrentCompany != null && SelectedFolder != null;
		public bool CanRemoveFolder => CurrentCompany != null && SelectedFolder != null;
		public bool CanMoveUp => CanMove(-1);
		public bool CanMoveDown => CanMove(1);
		public bool CanLoadFromTemplate => CurrentCompany != null;

		public void AddFolder()
		{
			if (CurrentCompany == null)
				return;
			SelectedFolder = JobFolderTree.AddFolder(CurrentCompany.JobFolderTemplate, SelectedFolder);
			Status = null;
			NotifyTree();
		}

		public void AddSubfolder()
		{
			if (CurrentCompany == null || SelectedFolder == null)
				return;
			SelectedFolder = JobFolderTree.AddSubfolder(SelectedFolder);
			Status = null;
			NotifyTree();
		}

		public void RenameFolder(JobFolderNode node, string previousName)
		{
			if (CurrentCompany == null)
				return;
			// The edit control has already written the typed name into node.Name. The old name is
			// put back so JobFolderTree.Rename sees the prior state and decides on the new one.
			// For example, typing "Plans" over "Drawings" restores "Drawings" and then calls
			// Rename(node, "Plans").
			var newName = node.Name;
			if (!string.Equals(newName, previousName, StringComparison.Ordinal))
				node.Name = previousName;
			var result = JobFolderTree.Rename(node, newName);
			// An accepted rename shows its warning, which may be null, and a rejected one shows
			// its error.
			Status = result.Accepted ? result.Warning : result.Error;
		}

		public void RemoveFolder()
		{
			if (CurrentCompany == null || SelectedFolder == null)
				return;
			// When Delete reports false, the selection, status and tree notifications are all left
			// untouched.
			if (!JobFolderTree.Delete(CurrentCompany.JobFolderTemplate, SelectedFolder))
				return;
			SelectedFolder = null;
			Status = null;
			NotifyTree();
		}

		public void MoveUp() => Move(-1);

		public void MoveDown() => Move(1);

		/// <summary>
		/// Applies a tree drag-drop: moves <paramref name="source"/> relative to
		/// <paramref name="target"/>; a null target drops it at the root.
		/// </summary>
		public void ApplyDrop(JobFolderNode source, JobFolderNode target, FolderDropZone zone)
		{
			if (CurrentCompany == null)
				return;
			if (!JobFolderTree.ApplyDrop(CurrentCompany.JobFolderTemplate, source, target, zone))
			{
				Status = "That folder can't be moved there.";
				return;
			}
			Status = null;
			// Only after a successful drop does the moved folder become the selection.
			SelectedFolder = source;
			NotifyTree();
		}

		/// <summary>
		/// Replaces the template with a folder chosen on disk: each immediate
		/// subfolder name becomes a template folder.
		/// </summary>
		public void LoadFromTemplate()
		{
			if (CurrentCompany == null)
				return;
			var path = PickTemplateFolder();
			if (string.IsNullOrWhiteSpace(path))
				return;
			var result = JobFolderTree.ApplyPickedFolder(CurrentCompany.JobFolderTemplate, path);
			if (!result.Applied)
			{
				// A failed pick with no message keeps the earlier Status text, while a successful
				// pick always replaces it.
				if (!string.IsNullOrWhiteSpace(result.Message))
					Status = result.Message;
				return;
			}
			Status = result.Message;
			// The selection is cleared because the template has just been rebuilt from the picked
			// folder.
			SelectedFolder = null;
			NotifyTree();
		}

		/// <summary>
		/// Prompts for the folder whose subfolders should become the template.
		/// </summary>
		private static string PickTemplateFolder()
		{
			using var dialog = new FolderBrowserDialog
			{
				Description = "Choose the folder whose subfolders should become the template",
				UseDescriptionForTitle = true,
				ShowNewFolderButton = false
			};
			// Cancelling returns null, which LoadFromTemplate treats as no action.
			return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
		}

		private async Task LoadAsync()
		{
			var company = await Company();
			// The template is prepared before the company is stored and published, so bindings and
			// commands read it only after this step.
			company.EnsureJobFolderTemplate();
			CurrentCompany = Repository.StoreItem(company);
		}

		private void Move(int delta)
		{
			if (CurrentCompany == null || SelectedFolder == null)
				return;
			if (!JobFolderTree.Move(CurrentCompany.JobFolderTemplate, SelectedFolder, delta))
				return;
			// The selection is unchanged, and NotifyTree refreshes CanMoveUp and CanMoveDown for
			// the folder's new position.
			Status = null;
			NotifyTree();
		}

		private bool CanMove(int delta)
		{
			if (CurrentCompany == null || SelectedFolder == null)
				return false;
			var list = JobFolderTree.ParentList(CurrentCompany.JobFolderTemplate, SelectedFolder);
			// The position is checked within the folder's own sibling list. At index 0 of 3, delta
			// -1 gives -1, which is false, and delta 1 gives 1, which is true. A null list or an
			// index of -1 gives false.
			return list != null && list.IndexOf(SelectedFolder) is var index
				&& index >= 0 && index + delta >= 0 && index + delta < list.Count;
		}

		private void NotifyTree()
		{
			RaisePropertyChanged(nameof(Folders));
			NotifyCommands();
		}

		private void NotifyCommands()
		{
			// All six flags are raised because any of them can depend on the company or on the
			// selection.
			RaisePropertyChanged(nameof(CanAddFolder));
			RaisePropertyChanged(nameof(CanAddSubfolder));
			RaisePropertyChanged(nameof(CanRemoveFolder));
			RaisePropertyChanged(nameof(CanMoveUp));
			RaisePropertyChanged(nameof(CanMoveDown));
			RaisePropertyChanged(nameof(CanLoadFromTemplate));
		}
	}
}
