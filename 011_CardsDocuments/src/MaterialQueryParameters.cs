/*
 * Filter for material searches, built on the QueryParameters base. Each filter property is stored
 * through the base Set call. Execute reports whether any filter is active, ClearParameters
 * restores the defaults, and FilterString turns the current values into readable text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

public class MaterialQueryParameters : QueryParameters
{
    private string? _type; // So we can get the property changed event
    private string? _size;
    private string? _grade;
    private string? _job;
    private DateRange? _receiveddate;
    private DateRange? _cutdate;
    private bool _cut;

	/// <summary>
	/// Starts as true, so Execute is true on a fresh instance even with every other field empty,
	/// and ClearParameters restores true as well.
	/// </summary>
	private bool _pinned = true;
    private string? _heat;
    private string? _ponum;
    private string? _cutFromId;
    private string? _mainId;

    private IEnumerable<string>? _numbers;
    public string? MaterialType
    {
        get => _type; set => Set(ref _type, value);
    }
    public string? MaterialSize
    {
        get => _size;
        set => Set(ref _size, value);
    }
    public string? MaterialGrade
    {
        get => _grade;
        set => Set(ref _grade, value);
    }

    public string? Job
    {
        get => _job;
        set => Set(ref _job, value);
    }

    public string? HeatNumber
    {
        get => _heat;
        set => Set(ref _heat, value);
    }

    public string? Number
    {
        get => _ponum;
        set => Set(ref _ponum, value);
    }

    public string? CutFromId
    {
        get => _cutFromId;
        set => Set(ref _cutFromId, value);
    }

    public string? MainId
    {
        get => _mainId;
        set => Set(ref _mainId, value);
    }
    public IEnumerable<string>? Numbers
    {
        get => _numbers;
        set => Set(ref _numbers, value);
    }
    public DateRange? Date
    {
        get => _receiveddate; set => Set(ref _receiveddate, value);
    }
    public DateRange? CutDate
    {
        get => _cutdate; set => Set(ref _cutdate, value);
    }

    public string? DocType { get; set; }
    public bool Cut
    {
        get => _cut; set => Set(ref _cut, value);
    }

    public bool Pinned
    {
        get => _pinned; set => Set(ref _pinned, value);
    }

    /// <summary>
    /// Pinned and Cut count as filters by value alone; Numbers and DocType are not checked, so
    /// setting only those leaves the result unchanged.
    /// </summary>
    [JsonIgnore]
    public override bool Execute => Cut || 
        MaterialType.NotEmpty() || 
        MaterialSize.NotEmpty() || 
        MaterialGrade.NotEmpty() || 
        Job.NotEmpty() || 
        CutDate.NotEmpty() ||
        Date.NotEmpty() ||
        HeatNumber.NotEmpty()  ||
        Number.NotEmpty() ||
        CutFromId.NotEmpty() ||
        MainId.NotEmpty() || 
        Pinned;

    /// <summary>
    /// DocType and Numbers are left as they are. The two date ranges are cleared in place rather
    /// than set to null, so the existing DateRange objects are kept.
    /// </summary>
    public void ClearParameters()
    {
        MaterialType = null;
        MaterialSize = null;
        MaterialGrade = null;
        Job = null;
        CutDate?.Clear();
        Date?.Clear();
        HeatNumber = null;
        Number = null;        
        CutFromId = null;
        MainId = null;        
        Cut = false;
        Pinned= true;
    }

    public string FilterString()
    {
        FilterString filter = new();
        filter.AddBool(Cut, $"Cut");
        filter.Add(MaterialType, "type");
        filter.Add(MaterialSize, "size");
        filter.Add(MaterialGrade, "grade");
        filter.Add(Job, "Job");
        filter.Add(HeatNumber, "Heat #");
        // The label borrows DocType, so DocType "PO" gives "PO #", and a null DocType leaves just
        // " #".
        filter.Add(Number, $"{DocType} #");
        filter.AddDate(CutDate, "Cut Date");
        filter.AddDate(Date, "Date");
        filter.AddBool(Pinned, "Pinned");

        // CutFromId, MainId and Numbers do not appear in the text, even when they are set.
        return filter.ToString();
    }
}
