/*
 * Holds a task document: its text, assignee, creation and completion details, parent and hierarchy
 * links, tags, steps, glue, attachments, importance, privacy, bucket and notes. The due time is
 * kept in three fields: DateDue, the raw flag DueTimeSetState, and DueTimeSetFor. The public
 * DueTimeSet reads these through TaskDue.Resolve, so a stored flag counts only while DueTimeSetFor
 * still equals DateDue. Both DateTime fields are written through SetDueInstant, so a change of
 * Kind alone is still recorded.
 */
using static Cards.Documents.SyncGroups;
using Calteto.Repository;
using System.Text.Json.Serialization;

namespace Cards.Documents;

[CardsAuth("Jobs")]
[SyncGroup(nameof(TaskItems), true)]
[ThreeWayMergeGroup(typeof(TaskDueMerge))]
public class TaskItem : TDocument, ITaskItem, IGlueable, IGlueTarget, IHaveAttachments, IHaveParent
{
	private string? _description;

	public string? Description
	{
		get => _description;
		set => Set(ref _description, value);
	}
	private Documents.UserLink? _assignedTo;

	public Documents.UserLink? AssignedTo
	{
		get => _assignedTo;
		set => Set(ref _assignedTo, value);
	}
	private DateTime _dateCreated;

	public DateTime DateCreated
	{
		get => _dateCreated;
		set => Set(ref _dateCreated, value);
	}
	private DateTime? _dateDue;

	public DateTime? DateDue
	{
		get => _dateDue;
		set => SetDueInstant(ref _dateDue, value);
	}

	private bool? _dueTimeSet;

	/// <summary>
	/// Serialized under the name DueTimeSet, so stored JSON carries the raw nullable flag, while
	/// the resolved DueTimeSet property is left out of serialization.
	/// </summary>
	[JsonPropertyName("DueTimeSet")]
	public bool? DueTimeSetState
	{
		get => _dueTimeSet;
		set => Set(ref _dueTimeSet, value, nameof(DueTimeSet), nameof(DueTimeSetState));
	}

	private DateTime? _dueTimeSetFor;

	/// <summary>
	/// States that <see cref="DueTimeSet"/> is about this date, not about
	/// whatever happens to be here later.
	/// </summary>
	public DateTime? DueTimeSetFor
	{
		get => _dueTimeSetFor;
		set => SetDueInstant(ref _dueTimeSetFor, value);
	}

	[JsonIgnore]
	public bool DueTimeSet
	{
		// With the flag true and DueTimeSetFor equal to DateDue, this gives true; once DateDue
		// moves and DueTimeSetFor does not, a due value at 09:30 gives true and one at midnight
		// gives false.
		get => TaskDue.Resolve(_dueTimeSet, _dueTimeSetFor, _dateDue);
		// Pins the flag to the current _dateDue, so DateDue must be assigned first; in the other
		// order the flag is tied to the old value and stops counting as soon as the date changes.
		set
		{
			DueTimeSetState = value;
			DueTimeSetFor = _dateDue;
		}
	}
	private bool completed;

	public bool Completed
	{
		get => completed; set => Set(ref completed, value); 
	}

	private DateTime? completedOn;

	public DateTime? CompletedOn
	{
		get => completedOn; set => Set(ref completedOn, value); 
	}

	private Documents.UserLink? completedBy;

	public Documents.UserLink? CompletedBy
	{
		get => completedBy; set => Set(ref completedBy, value); 
	}

	private string? _parentId;
	public string? parentId { get => _parentId; set => Set(ref _parentId, value); }

	private string? _pathname;
	public string? PathName { get => _pathname; set => Set(ref _pathname, value); }

	private string? _hierarchyId;
	public string? HierarchyId { get => _hierarchyId; set => Set(ref _hierarchyId, value); }

	private ObservableDocumentCollection<Cards.Documents.Attachment> _attachments = default!;

	public ObservableDocumentCollection<Cards.Documents.Attachment> Attachments
	{
		get => _attachments;
		set => SetCollection(ref _attachments, value);
	}

	private UserLink? _createdBy;

	public UserLink? CreatedBy
	{
		get => _createdBy;
		set => Set(ref _createdBy, value);
	}

	private ObservableDocumentCollection<SearchProperty> _tags = default!;

	public ObservableDocumentCollection<SearchProperty> Tags
	{
		get => _tags;
		set => Set(ref _tags, value);
	}

	private ObservableDocumentCollection<TaskStep> _steps = default!;

	public ObservableDocumentCollection<TaskStep> Steps
	{
		get => _steps;
		set => Set(ref _steps, value);
	}
	private double _importance;

	public double Importance
	{
		get => _importance;
		set => Set(ref _importance, value);
	}
	private bool _private;

	public bool Private
	{
		get => _private;
		set => Set(ref _private, value);
	}

	private ObservableDocumentCollection<Glue> _glue = default!;

	public ObservableDocumentCollection<Glue> Glue
	{
		get => _glue;
		set => Set(ref _glue, value);
	}

	private string? _bucket;

	public string? Bucket
	{
		get => _bucket;
		set => Set(ref _bucket, value);
	}

	private string? _notes;
	public string? Notes
	{
		get => _notes;
		set => Set(ref _notes, value);
	}


	public TaskItem()
	{
		_tags = new(this, "Tags");
		_steps = new(this, "Steps");
		_glue = new(this, "Glue");
		_attachments = new(this, "Attachments");
	}

	private void SetDueInstant(ref DateTime? field, DateTime? value, [System.Runtime.CompilerServices.CallerMemberName] string? property = null)
	{
		// DateTime equality compares ticks and ignores Kind, so replacing an Unspecified value
		// with a Utc one of the same ticks would look unchanged; this branch stores it anyway and
		// raises the notifications by hand.
		if (field is { } held && value is { } next && held == next && held.Kind != next.Kind)
		{
			var previous = field;
			RaisePropertyChanging(property);
			field = value;
			RaisePropertyChanged(property);
			RaisePropertyChanged(nameof(DueTimeSet));
			// While deserializing or mapping, only notifications are raised; the change is neither
			// recorded nor queued for saving.
			if (IsDeserializing is false && IsMapping is false)
			{
				ProcessChange(property, previous, value, DocumentChangeAction.Property, 0);
				RequestSave(property);
			}
			return;
		}
		// Ordinary changes go through Set, which also names the derived DueTimeSet, as the
		// DueTimeSetState setter does.
		Set(ref field, value, nameof(DueTimeSet), property);
	}
}
