/*
 * Defines a takeoff part on a job. It holds quantity, mark, cost and status fields, and gets its
 * material figures from an attached partdef that is not serialized with it. Weight and square feet
 * are computed as the def's per-piece value times quan, and they are renotified whenever the def,
 * length or quantity changes. The change handlers return early while the document is deserializing
 * or mapping, so that loading data does not rebuild defs or recalculate totals. Mark and quantity
 * changes pass an ILocator on to partEX, which resolves defs and assemblies.
 */
using System;
using Calteto.Documents;
using System.Threading.Tasks;
using Cards.Documents.Tools;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Calteto.Tools;
using Calteto.Repository;
using System.Text.Json.Serialization;

namespace Cards.Documents;


[SyncGroup("JobTakeoff", "jobId", true)]
public partial class part : TDocument,
            IAssemblyPart
{
    private ObservableDocumentCollection<CutStatus> _cutStatus;
    private HistoryCollection<TakeoffStatus> _statusHistory;
    /// <summary>
    /// Ties the status history to the takeoffStatus property and makes this part the owner of the
    /// cut-status collection.
    /// </summary>
    public part()
    {
        Processing = new BusyTasks();
        _statusHistory = HistoryEX.NewHistory<TakeoffStatus>(this, "takeoffStatus");
        _cutStatus = new(this);
    }

    bool _calccost;
    [JsonIgnore]
    public bool CalcCost
    {
        get => _calccost;
        set => _calccost = value;
    }

    /// <summary>
    /// Regex anchored at the start: one or more digits followed by one or more non-digits, so "12B"
    /// matches and "B12" does not.
    /// </summary>
    public const string assemblyMark = @"^\d+\D+";


    #region Part Properties

    /// <summary>
    /// Captured by OnmarkChanging as the def that was in place before a mark change.
    /// </summary>
    partdef _oldDef;

    [JsonIgnore]
    public string Description => materialEX.Description(this);

    [JsonIgnore]
    public string SortMark => mark;

    public bool NeedsValidation
    {
        get => needsValidation;
        set => Set(ref needsValidation, value);
    }

    public string HierarchyId
    {
        get => hierarchyId;
        set => Set(ref hierarchyId, value);
    }

    public ObservableDocumentCollection<CutStatus> CutStatus
    {
        get => _cutStatus;
        set => Set(ref _cutStatus, value);
    }

    public Task SetQuan(int q, ILocator loc)
    {
        try
        {
            // Passes the quan name explicitly so the notification names the public property.
            // QuanChanged runs only when the value actually differs.
            var changed = Set(ref _quan, q, nameof(quan));
            if (changed)
            {
                QuanChanged(loc);
            }
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
        return Task.CompletedTask;
    }

    public void OnMarkChanged(ILocator loc)
    {
        // While loading or mapping, the def is not rebuilt and no event is raised.
        if (IsDeserializing || IsMapping)
        {
            return;
        }
        // The def is conjured before the event fires, so MarkHasChanged handlers see the def for
        // the new mark.
        partEX.ConjurePartDef(this, loc);
        RaiseMarkHasChanged();

    }

    public double sortNumber
    {
        get => _sortNumber;
        set => Set(ref _sortNumber, value);
    }

    [JsonIgnore]
    public virtual decimal weight
    {
        // The def's per-piece weight times quan, with 0 when there is no def. For example, 12.5 ×
        // 4 gives 50. The setter discards its value.
        get => def?.weight * quan ?? 0.0m;
        set
        {
        }
    }

    [JsonIgnore]
    public decimal shipweight => weight;

    [JsonIgnore]
    public decimal? squarefeet
    {
        // A missing def or a null def square footage counts as 0, so this getter never returns
        // null even though its type allows it. For example, 2.5 × 4 gives 10.
        get => (def?.squarefeet ?? 0.0m) * quan;
        set
        {
        }
    }

    [JsonIgnore]
    public int TotalLength => quan * length;

    public string notes
    {
        get => _notes;
        set
        {
            // OnNotesChanged runs only when the text actually changes.
            if (Set(ref _notes, value))
            {
                OnNotesChanged();
            }
        }
    }

    #endregion
    #region Implicit Props
    string _notes;
    public int quan
    {
        get => _quan;
        // Plain set with no recalculation. Use SetQuan to update weight, square feet and the
        // assembly.
        set => Set(ref _quan, value);
    }

    public bool fob
    {
        get => _fob;
        set => Set(ref _fob, value);
    }

    internal void QuanChanged(ILocator loc)
    {
        if (!IsDeserializing && !IsMapping)
        {
            UpdateWeightSFCost(loc);
        }
    }

    public int quanPer
    {
        get => _quanPer;               
        set => Set(ref _quanPer, value);                
    }

    public void QuanPerChanged(ILocator loc)
    {
        if (!IsDeserializing && !IsMapping)
        {
            var oldvalue = _quanPer;
            // Passes the current _quanPer to partEX.UpdateQuan, which adjusts the quantity.
            // Skipped during load or mapping.
            partEX.UpdateQuan(this, oldvalue, loc);
        }
    }

    public bool shipLoose
    {
        get => _shipLoose;        
        set => Set(ref _shipLoose, value);                
    }

    public bool superseded
    {
        get => _superseded;        
        set => Set(ref _superseded, value);                
    }

    [JsonIgnore]
    public string revisionMark => superseded ? "Superseded" : string.Empty;

    public TakeoffStatus? takeoffStatus
    {
        get => _status;
        // Null is stored as the enum's default value, so the getter never returns null.
        set => Set(ref _status, value.GetValueOrDefault());        
    }

    public HistoryCollection<TakeoffStatus> takeoffStatusHistory
    {
        get => _statusHistory;                
        set => SetCollection(ref _statusHistory, value);                
    }


    public string defId
    {
        get => _defId;        
        set
        { 
            // Only a real change notifies the def-derived properties.
            if (Set(ref _defId, value))
            {
                DefChanged();
            }
        }
    }

    public costdesig costdesig
    {
        get => _costdesig;
        set => Set(ref _costdesig, value);        
    }

    public decimal costper
    {
        get => _costper;
        set => Set(ref _costper, value);
    }

    #endregion

    #region ExplicitProps

    bool _shipLoose;
    bool _superseded;
    string _defId;  // The def id, not to be confused with part.Id, which is about this part in the job.

    TakeoffStatus _status;

    [JsonIgnore]
    public new partdef def { get; set; }

    [JsonIgnore]
    public Nestable Nestable
    {
        // Falls back to EA when there is no def. Writes are ignored without a def and while
        // loading or mapping, because the value lives on the def.
        get => def?.Nestable ?? Nestable.EA;
        set
        {
            if (def is not null && !IsDeserializing && !IsMapping)
            {
                def.Nestable = value;
                RaisePropertyChanged();
            }
        }
    }


    string _finish;
    public string finish
    {
        get => _finish;
        set => Set(ref _finish, value);
    }

    bool _galvLoose;
    public bool galvLoose
    {
        get => _galvLoose;
        set => Set(ref _galvLoose, value);
    }

    string _heatnumber;
    public string heatnumber
    {
        get => _heatnumber;
        set => Set(ref _heatnumber, value);
    }

    string _jobId;
    public string jobId
    {
        get => _jobId;
        set => Set(ref _jobId, value);
    }

    int _cutQuan;
    public int cutQuan
    {
        get => _cutQuan;
        set => Set(ref _cutQuan, value);
    }

    string _assemblyId;
    [JsonIgnore]    
    public string parentId
    {
        get => _assemblyId;
        // Writes through assemblyId, so both names are notified and the two always share one
        // field.
        set => assemblyId = value;
    }

    public string assemblyId
    {
        get => _assemblyId;

        // Raises parentId as well as assemblyId, because both read _assemblyId.
        set => Set(ref _assemblyId, value, nameof(parentId), nameof(assemblyId));
    }


    double _sortNumber;
    int _quan;
    int _quanPer;

    string _mark;
    [JsonIgnore]
    public string PathName => mark;

    public string mark
    {
        get => _mark;
        // Also notifies SortMark, which returns mark.
        set => Set(ref _mark, value, nameof(SortMark), nameof(mark));
    }

    bool _fob;
    costdesig _costdesig;

    decimal _costper;
    decimal _totalcost;

    public decimal totalcost
    {
        get => _totalcost;
        set => Set(ref _totalcost, value);
    }

    /// <summary>
    /// Stored on the def through SetManualWeight. With no def, the getter returns false and the
    /// write is dropped.
    /// </summary>
    public bool manualWeight { get => def?.manualWeight ?? false; set => def?.SetManualWeight(value); }
    /// <summary>
    /// Read-only views of def values. Their setters discard input so serializers can assign them
    /// without effect.
    /// </summary>
    public decimal weightPer { get => def?.weightPer ?? 0.0m; set { } }
    public string mtypeId { get => def?.mtypeId ?? string.Empty; set { } }
    public string msizeId { get => def?.msizeId ?? string.Empty; set { } }

    DocumentSet<IJobItem> _takeoff;

    string hierarchyId;
    bool needsValidation;
    bool isAncillary;
    decimal _fieldHours;
    decimal _hours;

    public bool IsAncillary
    {
        get => isAncillary;
        set => Set(ref isAncillary, value);
    }

    [JsonIgnore]
    public BusyTasks Processing { get; }

    /// <summary>
    /// Always false for a part. The setters accept a value and ignore it.
    /// </summary>
    public bool IsFieldLabor { get => false; set { } }
    public bool IsShopLabor { get => false; set { } }

    public decimal fieldhours
    {
        get => _fieldHours;
        // Assigned directly, without Set, so no change notification is raised for hours.
        set => _fieldHours = value;
    }

    public decimal hours
    {
        get => _hours;
        set => _hours = value;
    }
    #endregion

    void DefChanged()
    {
        // Every property below reads from def, so all of them must be renotified when defId
        // changes.
        RaisePropertyChanged(nameof(type));
        RaisePropertyChanged(nameof(size));
        RaisePropertyChanged(nameof(grade));
        RaisePropertyChanged(nameof(length));
        RaisePropertyChanged(nameof(def));
        RaiseWeightSquareFeetChanged();
    }

    internal void UpdateValidationErrors()
    {
        // With no def or no def errors, the part's errors are simply cleared.
        if (def is null || def.Errors.Count == 0)
        {
            Errors.Clear();
            return;
        }
        // Replaces the part's errors with a copy of the def's errors instead of merging them.
        Errors.Clear();
        foreach (var error in def.Errors)
        {
            ((ICollection<KeyValuePair<string, string>>)Errors).Add(error);
        }
    }

    void OnmarkChanging(string value)
    {
        _oldDef = def;
    }

    void RaiseMarkHasChanged()
    {
        MarkHasChanged?.Invoke(this);
    }

    void OnNotesChanged()
    {
        // Nothing syncs while loading or mapping, or when there is no def.
        if (IsDeserializing || IsMapping || def is null)
        {
            return;
        }
        // Typing "+" replaces the part's notes with the def's notes. The assignment goes back
        // through the setter and so re-enters this method with the new text.
        if (_notes == "+")
        {
            notes = def.notes;
            return;
        }
        // Otherwise, the part's notes seed the def only when the def has no notes, so existing def
        // notes are not overwritten.
        if (string.IsNullOrWhiteSpace(def.notes))
        {
            def.notes = notes;
        }
    }

    void RaiseMarkChanged()
    {
        RaisePropertyChanged(nameof(mark));
    }

    void RaiseSquareFeetChanged()
    {
        RaisePropertyChanged(nameof(squarefeet));
    }

    void RaiseWeightChanged()
    {
        RaisePropertyChanged(nameof(weight));
    }

    void RaiseWeightSquareFeetChanged()
    {
        RaiseWeightChanged();
        RaiseSquareFeetChanged();
    }

    /// <summary>
    /// Unlike the type and size properties, these methods dereference def without a null check, so
    /// a def must be attached first.
    /// </summary>
    public void SetSize(string sizeAlias)
    {
        def.SetSize(sizeAlias);
    }

    public void SetType(string typeAlias)
    {
        def.SetType(typeAlias);
    }

    public void SetGrade(string grade)
    {
        def.SetGrade(grade);
    }

    public void SetTotalCost(decimal value)
    {
        // Sets the value with change tracking and notification for totalcost.
        Set(ref _totalcost, value, nameof(totalcost));
    }

    public void SetCostPer(decimal value)
    {
        Set(ref _costper, value, nameof(costper));
    }

    public void SetCostDesig(costdesig desig)
    {
        // Writes the field directly and always raises the notification, even when the value is
        // unchanged.
        _costdesig = desig;
        RaisePropertyChanged(nameof(costdesig));
    }
}
