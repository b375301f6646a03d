/*
 * Exposes a clock operation record through a view-model. Each property forwards to the wrapped
 * record held in doc, so reads and writes reach that record directly and no second copy of the
 * values is kept here. DateStamp and Realtime only read; every other forwarded field can also be
 * set. AllCodes is the one member that does more than forward: it resolves the record's employee
 * through the locator and asks that employee for its codes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Cards.Documents.Extensions;
using Calteto.Repository;

namespace Cards.Documents;

public class ClockOperationVM : MainDocumentVM<ClockOperation>, IClockOperationVM
{
    /// <summary>
    /// ActivatorUtilitiesConstructor makes ActivatorUtilities pick this locator-only constructor
    /// when it builds the view-model.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public ClockOperationVM(ILocator loc) : base(loc) { }

    /// <summary>
    /// Wraps a record the caller already has, instead of the one the base class supplies in the
    /// locator-only constructor.
    /// </summary>
    public ClockOperationVM(ClockOperation doc, ILocator loc) : base(doc, loc) { }

    public int WeekEndingDate
    {
        get => doc.WeekEndingDate;
        set => doc.WeekEndingDate = value;
    }

    public ClockAction Action
    {
        get => doc.Action;
        set => doc.Action = value;
    }

    public BreakType? BreakType
    {
        get => doc.BreakType;
        set => doc.BreakType = value;
    }

    public string? Code
    {
        get => doc.Code;
        set => doc.Code = value;
    }

    public bool TnM
    {
        get => doc.TnM;
        set => doc.TnM = value;
    }

    public string Job
    {
        get => doc.Job;
        set => doc.Job = value;
    }

    public DateTime LastModifiedOn
    {
        get => doc.LastModifiedOn;
        set => doc.LastModifiedOn = value;
    }

    public bool Saved
    {
        get => doc.Saved;
        set => doc.Saved = value;
    }

    public string Name
    {
        get => doc.Name;
        set => doc.Name = value;
    }

    /// <summary>
    /// No setter: the date stamp can be read through the view-model but not changed.
    /// </summary>
    public int DateStamp => doc.DateStamp;

    public DateTime TimeStamp
    {
        get => doc.TimeStamp;
        set => doc.TimeStamp = value;
    }

    public double TimeStampOffset
    {
        get => doc.TimeStampOffset;
        set => doc.TimeStampOffset = value;
    }

    public string TimeZone
    {
        get => doc.TimeZone;
        set => doc.TimeZone = value;
    }

    public bool? Lunch
    {
        get => doc.Lunch;
        set => doc.Lunch = value;
    }

    public bool? NoLunch
    {
        get => doc.NoLunch;
        set => doc.NoLunch = value;
    }

    public string? Note
    {
        get => doc.Note;
        set => doc.Note = value;
    }

    public string UserId
    {
        get => doc.UserId;
        set => doc.UserId = value;
    }

    public string? DeletedBy
    {
        get => doc.DeletedBy;
        set => doc.DeletedBy = value;
    }

    public string? CreatedBy
    {
        get => doc.CreatedBy;
        set => doc.CreatedBy = value;
    }

    public string? EditedBy
    {
        get => doc.EditedBy;
        set => doc.EditedBy = value;
    }

    public bool Void
    {
        get => doc.Void;
        set => doc.Void = value;
    }

    /// <summary>
    /// Read-only like DateStamp; the view-model gives no way to change this flag.
    /// </summary>
    public bool Realtime => doc.Realtime;

    public bool Manual
    {
        get => doc.Manual;
        set => doc.Manual = value;
    }

    /// <summary>
    /// Not cached: every read resolves the employee through Locator and asks it for the code list
    /// again, so enumerating this repeatedly repeats that work.
    /// </summary>
    public IEnumerable<jobcode> AllCodes
        => doc.Employee(Locator).AllCodes(Locator);
}
