using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// A submittal: a document we send to a reviewer for approval. Each revision has
/// its own number (<see cref="number"/>) and its own attachments.
/// </summary>
[SyncGroup("Jobs")]
[SyncGroup("JobInfo", "jobId")]
[CardsAuth("Jobs")]
public partial class jobSubmittal : TDocument, IHaveAttachments, IGlueTarget, Calteto.Repository.IHaveId, ISearchWords, IJobId
{
    private ObservableDocumentCollection<SubmittalNote> _noteLog;
    private ObservableDocumentCollection<SubmittalStatusChange> _statusHistory;
  string _jobId;
  string _number;
  string _phase;
  DateTime? _dateReceived;
  string _sentVia;
  string _documentLink;
  SubmittalType _submittalType;
  int _revision;
  string _supersedesId;
  string _supersedesNumber;
  string _reviewNumber;
  string _area;
  string _reviewerName;
  DateTime? _dateSentToReviewer;
  bool _sentConfirmed;
  ReviewResponse _reviewResponse;
  string _ballInCourt;
  bool _isInternalOnly;
  string _description;
  string _notes;
  string _jobNumber;
  string _attachmentNames;
  DateTime? _date;
  UserLink _sentBy;
  SubmittalStatus _status;

  /// <summary>
  /// Strings start empty rather than null so search words and display never see null; jobId and
  /// supersedesId stay null until set.
  /// </summary>
  public jobSubmittal()
  {
    _number         = string.Empty;
    _phase          = string.Empty;
    _sentVia        = string.Empty;
    _documentLink   = string.Empty;
    _supersedesNumber = string.Empty;
    _reviewNumber     = string.Empty;
    _area             = string.Empty;
    _reviewerName     = string.Empty;
    _ballInCourt      = string.Empty;
    _description    = string.Empty;
    _notes          = string.Empty;
    _jobNumber      = string.Empty;
    _attachmentNames = string.Empty;

    // Subscribed here because the Attachments setter is bypassed, and attachmentNames must follow
    // every add or remove.
    _attachments = new( this, "Attachments" );
    _attachments.CollectionChanged += OnAttachmentsChanged;
    _noteLog = new( this, "NoteLog" );
    _statusHistory = new( this, "StatusHistory" );
  }

  // --- references ---

  public string jobId
  {
    get => _jobId;
    set => Set( ref _jobId, value );
  }

  /// <summary>
  /// The interface view never returns null, giving empty text for a submittal with no job yet.
  /// </summary>
  string IJobId.jobId
  {
    get => _jobId ?? string.Empty;
    set => jobId = value;
  }

  public string number
  {
    get => _number;
    set => Set( ref _number, value );
  }

  public string phase
  {
    get => _phase;
    set => Set( ref _phase, value );
  }

  public DateTime? dateReceived
  {
    get => _dateReceived;
    set => Set( ref _dateReceived, value );
  }

  public string sentVia
  {
    get => _sentVia;
    set => Set( ref _sentVia, value );
  }

  /// <summary>Link to the submittal on SharePoint (PELSALOR puts these there).</summary>
  public string documentLink
  {
    get => _documentLink;
    set => Set( ref _documentLink, value );
  }

  // --- revision ---

  public int revision
  {
    get => _revision;
    set => Set( ref _revision, value );
  }

  public string supersedesId
  {
    get => _supersedesId;
    set => Set( ref _supersedesId, value );
  }

  public string supersedesNumber
  {
    get => _supersedesNumber;
    set => Set( ref _supersedesNumber, value );
  }

  // --- reviewer, which is not always PELSALOR, so each submittal carries its own ---

  public string reviewNumber
  {
    get => _reviewNumber;
    set => Set( ref _reviewNumber, value );
  }

  public string area
  {
    get => _area;
    set => Set( ref _area, value );
  }

  public string reviewerName
  {
    get => _reviewerName;
    set => Set( ref _reviewerName, value );
  }

  public DateTime? dateSentToReviewer
  {
    get => _dateSentToReviewer;
    set => Set( ref _dateSentToReviewer, value );
  }

  public bool sentConfirmed
  {
    get => _sentConfirmed;
    set => Set( ref _sentConfirmed, value );
  }

  /// <summary>The reviewer's answer.</summary>
  [JsonConverter( typeof( JsonStringEnumConverter<ReviewResponse> ) )]
  public ReviewResponse reviewResponse
  {
    get => _reviewResponse;
    set => Set( ref _reviewResponse, value );
  }

  /// <summary>
  /// Who we are waiting on right now, a short label (e.g. "Us", "Reviewer").
  /// </summary>
  public string ballInCourt
  {
    get => _ballInCourt;
    set => Set( ref _ballInCourt, value );
  }

  /// <summary>
  /// Only used if we are to send it to customer. By default it is false, meaning we need to send it to customer
  /// </summary>
  public bool isInternalOnly
  {
    get => _isInternalOnly;
    set => Set( ref _isInternalOnly, value );
  }

  /// <summary>What kind of submittal this is.</summary>
  [JsonConverter( typeof( JsonStringEnumConverter<SubmittalType> ) )]
  public SubmittalType submittalType
  {
    get => _submittalType;
    set => Set( ref _submittalType, value );
  }

  // --- notes and status-change history ---

  public ObservableDocumentCollection<SubmittalNote> NoteLog
  {
    get => _noteLog;
    set => SetCollection( ref _noteLog, value );
  }

  public ObservableDocumentCollection<SubmittalStatusChange> StatusHistory
  {
    get => _statusHistory;
    set => SetCollection( ref _statusHistory, value );
  }

  /// <summary>Search keywords.</summary>
  public string[] SearchWords => this.GetSearchWords( number, description, jobNumber, phase, sentVia, reviewNumber, area, reviewerName, supersedesNumber );


  public DateTime? date
  {
    get => _date;
    set => Set( ref _date, value );
  }

  public UserLink sentBy
  {
    get => _sentBy;
    set => Set( ref _sentBy, value );
  }

  /// <summary>What this submittal is for, in words, e.g. "Shop drawings steel frame".</summary>
  public string description
  {
    get => _description;
    set => Set( ref _description, value );
  }



  [JsonConverter( typeof( JsonStringEnumConverter<SubmittalStatus> ) )]
  public SubmittalStatus status
  {
    get => _status;
    set => Set( ref _status, value );
  }

  /// <summary>
  /// Sets the status and records the change in <see cref="StatusHistory"/>.
  /// Returns false if already in that state.
  /// </summary>
  public bool ChangeStatus( SubmittalStatus next, UserLink by, DateTime? when = null )
  {
    // A no-op change writes no history entry, so StatusHistory only holds real transitions.
    if ( next == _status )
      return false;

    // The entry records the old status before the field is overwritten below; when omitted, the
    // time is UTC now.
    var change = new SubmittalStatusChange { from = _status, to = next, on = when ?? DateTime.UtcNow, by = by };
    // Marked new so the sub-document is stored as an added entry.
    change.SetAsNew();
    StatusHistory.Add( change );

    // Set through the property so change notification fires after the history entry exists.
    status = next;
    return true;
  }

  public SubmittalNote AddNote( string text, UserLink by, DateTime? when = null )
  {
    // Notes are only appended, never edited; time defaults to UTC now.
    var note = new SubmittalNote { text = text, on = when ?? DateTime.UtcNow, by = by };
    note.SetAsNew();
    NoteLog.Add( note );
    return note;
  }


  public string notes
  {
    get => _notes;
    set => Set( ref _notes, value );
  }

  /// <summary>
  /// Denormalized for search and report display. See jobTask.jobNumber.
  /// </summary>
  public string jobNumber
  {
    get => _jobNumber;
    set => Set( ref _jobNumber, value );
  }

  /// <summary>Searchable snapshot of the attachment descriptions. IAttachment.Description is the attachment's own name, not jobSubmittal.description, which is separate and untouched.</summary>
  public string attachmentNames
  {
    get => _attachmentNames;
    set => Set( ref _attachmentNames, value );
  }

  public ObservableDocumentCollection<Attachment> Attachments
  {
    get => _attachments;
    set
    {
      // Unhook the old collection first so a replaced list no longer refreshes this submittal.
      if ( _attachments != null )
        _attachments.CollectionChanged -= OnAttachmentsChanged;

      SetCollection( ref _attachments, value );
      // A null assignment is replaced with an empty collection so the handler and the names below
      // always have a target.
      _attachments ??= new( this );
      _attachments.CollectionChanged += OnAttachmentsChanged;
      // Names are rebuilt at once since the new collection may already hold attachments.
      RefreshAttachmentNames();
    }
  }

  public void AddAttachment( Attachment a )
  {
    // Null attachments are ignored silently.
    if ( a == null )
      return;

    Attachments ??= new( this, "Attachments" );
    Attachments.Add( a );
  }

  /// <summary>
  /// Joins non-blank attachment descriptions with single spaces, e.g. "plan.pdf" and "calc.pdf"
  /// give "plan.pdf calc.pdf"; no attachments gives empty text.
  /// </summary>
  public void RefreshAttachmentNames() => attachmentNames = string.Join( ' ', Attachments?.Select( a => a.Description ).Where( name => !string.IsNullOrWhiteSpace( name ) ) ?? Enumerable.Empty<string>() );

  private void OnAttachmentsChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e ) => RefreshAttachmentNames();
}
