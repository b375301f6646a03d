/*
 * ClockOperation is a document for one clock punch, with action, job code, audit fields and a
 * timestamp stored as local time plus an offset in hours. ClockOperationWeek keeps one employee's
 * operations for a week in TimeStamp order. OpWeekEx adds and removes operations by Id, keeping
 * that order and recording deletions. It also converts the stored stamp to and from NodaTime
 * values. The two converters write NodaTime offset times as extended ISO text and time zones as
 * Tzdb ids in JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using NodaTime;
using NodaTime.Text;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("ClockOperations", true)]
public class ClockOperation : TDocument, IClockOperation
{

    DateTime _timeStamp;
    string _code;
    string _job;
    bool _void;
    bool _manual;
    string _editedBy;
    string _createdBy;
    string _note;
    bool? _noLunch;
    bool? _lunch;
    string _name;
    DateTime _lastModifiedOn;
    ClockAction _action;
    BreakType? _breakType;
    int _weekEndingDate;
    bool _saved;
    string _deletedBy;
    string _userId;
    bool _tnM;

    public int WeekEndingDate {
        get => _weekEndingDate;
        set => Set(ref _weekEndingDate, value);
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ClockAction Action {
        get => _action;
        set => Set(ref _action, value);
    }

    /// <summary>
    /// Omitted from JSON when null, and written as the enum name rather than a number.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public BreakType? BreakType {
        get => _breakType;
        set => Set(ref _breakType, value);
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Code {
        get => _code;
        set => Set(ref _code, value);
    }

    public bool TnM {
        get => _tnM;
        set => Set(ref _tnM, value);
    }

    /// <summary>
    /// Unlike the other properties, this is a plain auto-property and does not go through Set.
    /// </summary>
    public string EmployeeId { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Job {
        get => _job;
        set => Set(ref _job, value);
    }

    [JsonIgnore]
    public DateTime LastModifiedOn {
        get => _lastModifiedOn;
        set => Set(ref _lastModifiedOn, value);
    }

    [JsonIgnore]
    public bool Saved {
        get => _saved;
        set => Set(ref _saved, value);
    }

    [JsonIgnore]
    public string Name {
        get => _name;
        set => Set(ref _name, value);
    }

    /// <summary>
    /// Derived from TimeStamp through ToLong each time it is read, and never serialized.
    /// </summary>
    [JsonIgnore]
    public int DateStamp => TimeStamp.ToLong();

    public DateTime TimeStamp {
        get => _timeStamp;
        set => Set(ref _timeStamp, value);
    }

    /// <summary>
    /// UTC offset in hours as written by SetStamp, for example -5 for UTC−05:00 or 5.5 for +05:30;
    /// GetStamp rebuilds the offset from it.
    /// </summary>
    public double TimeStampOffset { get; set; }
    public string TimeZone { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Lunch {
        get => _lunch;
        set => Set(ref _lunch, value);
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? NoLunch {
        get => _noLunch;
        set => Set(ref _noLunch, value);
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Note {
        get => _note;
        set => Set(ref _note, value);
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string UserId {
        get => _userId;
        set => Set(ref _userId, value);
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string DeletedBy {
        get => _deletedBy;
        set => Set(ref _deletedBy, value);
    }

    [JsonPropertyName("CreatedBy")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string CreatedBy {
        get => _createdBy;
        set => Set(ref _createdBy, value);
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string EditedBy {
        get => _editedBy;
        set => Set(ref _editedBy, value);
    }

    public bool Void {
        get => _void;
        set => Set(ref _void, value);
    }

    /// <summary>
    /// Computed as the inverse of Manual and has no setter.
    /// </summary>
    public bool Realtime => !Manual;

    public bool Manual {
        get => _manual;
        set => Set(ref _manual, value);
    }
}

public class ClockOperationWeek
{
    public ObservableCollection<ClockOperation> DeletedOperations { get; set; } = [];

    private readonly ObservableCollection<ClockOperation> operations;

    /// <summary>
    /// OrderBy is stable, so operations with equal timestamps keep their input order.
    /// </summary>
    public ClockOperationWeek(IEnumerable<ClockOperation> ops)
    {
        var orderedOps = ops.OrderBy(o => o.TimeStamp);
        operations = new(orderedOps);
    }

    public string EmployeeId { get; set; }
    public int WeekEndingDate { get; set; }
    public string CompanyId { get; set; }
    public ObservableCollection<ClockOperation> Operations => operations;
}

public static class OpWeekEx
{
    public static bool ContainsOp(this ClockOperationWeek week, ClockOperation op) => week.Operations.Any(o => o.Id == op.Id);

    /// <summary>
    /// Duplicates are detected by Id, not by reference. If an operation with the same Id already
    /// exists, the week is left unchanged and false is returned.
    /// </summary>
    public static bool SafeAdd(this ClockOperationWeek week, ClockOperation op)
    {
        if (!week.ContainsOp(op))
        {
            week.Operations.Add(op);
            // Sort order if needed:
            var ops = week.Operations.OrderBy(o => o.TimeStamp).ToList();
            // The whole collection is rewritten in timestamp order, so an operation earlier than
            // the existing ones still ends up in its sorted place.
            week.Operations.Clear();
            week.Operations.AddRange(ops);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true when the week holds an operation with op's Id. The operation is recorded in
    /// DeletedOperations at most once, and DeletedBy is only stamped on that first recording.
    /// </summary>
    public static bool SafeDelete(this ClockOperationWeek week, ClockOperation op, string deletedBy)
    {
        if (week.ContainsOp(op))
        {
            // Store it in DeletedOperations
            if (!week.DeletedOperations.Any(c => c.Id == op.Id))
            {
                op.DeletedBy = deletedBy;
                week.DeletedOperations.Add(op);

            }
            // Remove it from operations
            week.Operations.Remove(op);

            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Keeps the wall-clock time with unspecified kind, plus the offset in hours and the zone id.
    /// For example, 09:00 in a zone at −05:00 stores TimeStamp 09:00, TimeStampOffset -5 and that
    /// zone's id.
    /// </summary>
    public static void SetStamp(this ClockOperation op, ZonedDateTime zone)
    {
        op.TimeStamp = zone.ToDateTimeUnspecified();
        op.TimeStampOffset = zone.Offset.ToTimeSpan().TotalHours;
        op.TimeZone = zone.TimeZone();
    }
    public static string TimeZone(this ZonedDateTime z) => z.Zone.Id;

    /// <summary>
    /// Rebuilds the instant from TimeStamp and TimeStampOffset only. The result is in a
    /// fixed-offset zone: -5 becomes a zone fixed at −05:00, and the stored TimeZone id is not
    /// used.
    /// </summary>
    public static ZonedDateTime GetStamp(this ClockOperation op)
    {
        var ldt = LocalDateTime.FromDateTime(op.TimeStamp);

        var duration = Duration.FromTimeSpan(TimeSpan.FromHours(op.TimeStampOffset));
        var offset = Offset.FromTicks(duration.BclCompatibleTicks);
        var odt = new OffsetDateTime(ldt, offset);

        return odt.InFixedZone();
    }


}
public class NodaOffsetConverter : JsonConverter<OffsetDateTime>
{
    public override OffsetDateTime Read(ref Utf8JsonReader reader, Type typeToConvert,
        JsonSerializerOptions options)
    {
        var text = reader.GetString();

        if (text == null) throw new JsonException("Cannot deserialize null value to OffsetDateTime");

        // A null token throws JsonException above; a string that does not match the extended ISO
        // pattern throws from GetValueOrThrow.
        return OffsetDateTimePattern.ExtendedIso.Parse(text).GetValueOrThrow();
    }

    public override void Write(Utf8JsonWriter writer, OffsetDateTime value, JsonSerializerOptions options)
        => writer.WriteStringValue(OffsetDateTimePattern.ExtendedIso.Format(value));
}
public class NodaZoneConverter : JsonConverter<DateTimeZone>
{
    public override DateTimeZone Read(ref Utf8JsonReader reader, Type typeToConvert,
        JsonSerializerOptions options) {
        var id = reader.GetString();
        
        if (id == null) throw new JsonException("Cannot deserialize null value to DateTimeZone");

        // Ids not present in the Tzdb provider are rejected with JsonException before lookup.
        if (!(DateTimeZoneProviders.Tzdb.Ids.Contains(id))) throw new JsonException("Invalid timezone ID: " + id);

        return DateTimeZoneProviders.Tzdb[id];
    }

    public override void Write(Utf8JsonWriter writer, DateTimeZone value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.Id);
}
